using Host;
using Steamworks;
using UnityEngine;
using Xunit;

public class PackagesTests : EngineTest
{
    private static int FramesUntil(System.Func<bool> condition, int maxFrames)
    {
        for (int frame = 1; frame <= maxFrames; frame++)
        {
            Engine.Step();
            if (condition())
            {
                return frame;
            }
        }
        return -1;
    }

    [Fact]
    public void ArrowWiggleSwingsToOneEndThenTheOther()
    {
        ArrowWiggle arrow = SceneKit.Obj<ArrowWiggle>("Arrow", null);
        RectTransform rect = (RectTransform)arrow.transform;
        rect.anchoredPosition = new Vector2(10, 20);
        SceneKit.Set(arrow, "moveVector", new Vector2(5, 0));

        Engine.Step(3);
        Assert.InRange(rect.anchoredPosition.x, 10.01f, 14.99f);
        Assert.InRange(FramesUntil(() => Mathf.Abs(rect.anchoredPosition.x - 15f) < 0.01f, 20), 10, 20);
        Assert.InRange(FramesUntil(() => Mathf.Abs(rect.anchoredPosition.x - 5f) < 0.01f, 20), 10, 20);
        Assert.Equal(20f, rect.anchoredPosition.y);
    }

    [Fact]
    public void SteamStatsManagerAddStatRaisesTheHeldStat()
    {
        SceneKit.Obj<SteamStatsManager>("Steam", null);
        SteamUserStats.GetStat("GOLD_GAINED", out int before);

        SteamStatsManager.Instance.AddStat("GOLD_GAINED", 4);

        SteamUserStats.GetStat("GOLD_GAINED", out int after);
        Assert.Equal(before + 4, after);
    }
}
