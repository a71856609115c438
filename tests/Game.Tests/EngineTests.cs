using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class EngineTests : EngineTest
{
    [Fact]
    public void PngPuzzleFromResourcesBecomesTheGridTopRowFirst()
    {
        TableauClass tableau = new TableauClass();
        tableau.ConvertImageToPicross(Resources.Load<Texture2D>("PicrossPNG/Car_10x5"));

        Assert.Equal(new Vector2Int(10, 5), tableau.GetDimensions());
        Assert.Equal("0011111000" + "0100100100" + "1111111111" + "1111111111" + "0110000110", tableau.ContentString());
    }

    [Fact]
    public void InstantiatedCoinSleepsItsOwnBodyAfterTimeBeforeSleep()
    {
        GameObject prefab = SceneKit.Prefab("Coin", typeof(Rigidbody2D), typeof(Coin));
        Coin prefabCoin = prefab.GetComponent<Coin>();
        SceneKit.Set(prefabCoin, "rb", prefab.GetComponent<Rigidbody2D>());
        SceneKit.Set(prefabCoin, "rectTransform", prefab.transform);
        SceneKit.Set(prefabCoin, "timeBeforeSleep", 0.5f);

        Coin coin = Object.Instantiate(prefabCoin);
        Rigidbody2D body = coin.GetComponent<Rigidbody2D>();
        Assert.Same(coin.transform, coin.GetRectTransform());
        coin.StartSleepCountdown();

        Engine.Advance(0.4f);
        Assert.True(body.IsAwake());
        Engine.Advance(0.2f);
        Assert.True(body.IsSleeping());
        Assert.True(prefab.GetComponent<Rigidbody2D>().IsAwake());
    }

    [Fact]
    public void DestroyedImageIsNullOnlyOnceTheFrameEnds()
    {
        GameObject node = SceneKit.Obj("Node", null, typeof(Button), typeof(Image), typeof(MapNodeButton));
        Image image = node.GetComponent<Image>();

        node.GetComponent<MapNodeButton>().DestroyImage();
        Assert.True(image != null);
        Assert.NotNull(node.GetComponent<Image>());

        Engine.Step();
        Assert.True(image == null);
        Assert.Null(node.GetComponent<Image>());
    }

    [Fact]
    public void DefeatScreenStepsWaitScaledSeconds()
    {
        DefeatScreenManager defeat = SceneKit.Obj<DefeatScreenManager>("DefeatScreen", null);
        Animator man = SceneKit.Obj<Animator>("Man", defeat.transform);
        Animator text = SceneKit.Obj<Animator>("Text", defeat.transform);
        SceneKit.Set(defeat, "manAnimator", man);
        SceneKit.Set(defeat, "textAnimator", text);
        Time.timeScale = 0.5f;

        defeat.StartDefeatScreen();
        Engine.Advance(1.9f);
        Assert.False(man.GetBool("NextStep"));
        Engine.Advance(0.2f);
        Assert.True(man.GetBool("NextStep"));
        Assert.False(text.GetBool("NextStep"));
        Engine.Advance(2f);
        Assert.True(text.GetBool("NextStep"));
    }

    [Fact]
    public void ActivatingObjectsRunsTheirAwakeAndOnEnable()
    {
        SceneKit.Obj<EventSystem>("EventSystem", null);
        ManageOnlyController.SetPlayerInput(SceneKit.Obj<PlayerInput>("PlayerInput", null));
        GameObject hint = SceneKit.Obj("GamepadHint", null);
        GameObject icon = SceneKit.Obj("Icon", null, typeof(Image));
        hint.SetActive(false);
        icon.SetActive(false);
        SceneKit.Add<SetActiveOnControllerOnly>(hint);
        ControllerImageSwap swap = SceneKit.Add<ControllerImageSwap>(icon);
        Sprite mouseSprite = Resources.Load<Sprite>("PicrossPNG/Arrow_5x5");
        SceneKit.Set(swap, "baseSprite", mouseSprite);
        Engine.Step();
        Assert.Null(icon.GetComponent<Image>().sprite);

        hint.SetActive(true);
        icon.SetActive(true);
        Engine.Step();
        Assert.False(hint.activeSelf);
        Assert.Same(mouseSprite, icon.GetComponent<Image>().sprite);
    }
}
