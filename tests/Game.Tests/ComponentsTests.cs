using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentsTests : EngineTest
{
    [Fact]
    public void DamageTextManagerReusesAReleasedText()
    {
        DamageTextManager manager = SceneKit.Obj<DamageTextManager>("DamageTexts", null);
        SceneKit.Set(manager, "damageTextPrefab", SceneKit.Prefab("DamageText", typeof(TextMeshProUGUI), typeof(DamageText)));

        manager.CreateDamageText(new Vector2(3, 4), "-5", Color.red, 8);
        Engine.Advance(0.1f);
        Assert.Equal(1, manager.transform.childCount);
        GameObject text = manager.transform.GetChild(0).gameObject;
        Assert.True(text.activeSelf);
        Engine.Advance(1.6f);
        Assert.False(text.activeSelf);

        manager.CreateDamageText(new Vector2(3, 4), "-7", Color.red, 8);
        Engine.Advance(0.1f);
        Assert.Equal(1, manager.transform.childCount);
        Assert.True(text.activeSelf);
        Assert.Equal("-7", text.GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void SelectableDockLinksItsMembersInAGrid()
    {
        SelectableDock dock = SceneKit.Obj<SelectableDock>("Dock", null);
        Button outside = SceneKit.Obj<Button>("Outside", null);
        Selectable dockSelectable = SceneKit.Add<Selectable>(dock.gameObject);
        dockSelectable.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = outside };
        SceneKit.Set(dock, "gridSize", new Vector2Int(2, 0));
        Button[] members = new Button[3];
        for (int i = 0; i < members.Length; i++)
        {
            members[i] = SceneKit.Obj<Button>("Member" + i, dock.transform);
            dock.AddSelectable(members[i]);
        }

        Assert.Same(members[1], members[0].navigation.selectOnRight);
        Assert.Same(members[2], members[0].navigation.selectOnDown);
        Assert.Same(members[0], members[1].navigation.selectOnLeft);
        Assert.Same(outside, members[1].navigation.selectOnRight);
        Assert.Same(members[0], members[2].navigation.selectOnUp);
        Assert.Null(members[1].navigation.selectOnDown);
        Assert.NotNull(members[2].GetComponent<SelectableDockNotifier>());
    }

    [Fact]
    public void ClickedMapNodeButtonMovesTheMapToItsNode()
    {
        Shell.Start(saveFolder);
        Shell.Click(Shell.Find("PlayButton"));
        Engine.Advance(1f);
        Shell.Click(Shell.Find("StartButton"));
        Engine.Advance(8f);
        NodeMap nodeMap = Object.FindFirstObjectByType<NodeMap>();
        Button[] nodes = nodeMap.GetComponentsInChildren<MapNodeButton>().Select(b => b.GetComponent<Button>()).ToArray();

        Shell.Click(nodes.First(b => !b.interactable).gameObject);
        Assert.Null(nodeMap.GetLastSelectedNode());

        Button chosen = nodes.First(b => b.interactable);
        Shell.Click(chosen.gameObject);
        Assert.Same(chosen.gameObject, nodeMap.GetLastSelectedNode().physicNode);
    }
}
