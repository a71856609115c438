/*
 * Plays the rewards screen that follows a solved puzzle. SolveFirstPuzzle loads the Main scene
 * with a seed, opens the first node and clicks every cell its solution table marks. The tests then
 * pull the lever, pick from the offers, drag dropped items and skip back to the map. Assertions
 * read the docks, the screen text and private fields of the reward parts through SceneKit.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 14, the rewards screen after a solved puzzle, played with the typed commands. With seed 1
/// the first node Puzzle0_0_0 (difficulty 0: one artifact to take) pays 25 gold and 30 s, its
/// wheel drops a Gold Pouch and the lever's first pull offers a Crystal Orb.
/// </summary>
public class RewardsTests : EngineTest
{
    private static bool OnScreen(Transform root)
    {
        return Find<SceneTransition>().IsTransformRootFocus(root);
    }

    private static bool HasArtifact(string name)
    {
        // Matches on the artifact's display name, spaces included.
        return Find<ArtifactManager>().GetArtifactObtainedList().Any(a => a.name == name);
    }

    /// <summary>Clicks each cell of the first puzzle's solution; the rewards screen is moving in.</summary>
    private void SolveFirstPuzzle(int seed = 1)
    {
        StartMainScene(seed);
        Run("click Puzzle0_0_0", "wait 2");
        Main main = Find<Main>();
        // The cells come from the solution table, so the same steps solve the first puzzle of any
        // seed.
        Vector2Int size = main.GetDimensions();
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                if (main.GetSolutionTableau().GetCase(x, y))
                {
                    Run("click cell:" + x + "," + y);
                }
            }
        }
        Run("wait 1.5");
    }

    [Fact]
    public void SolvedPuzzleRewardsAreAddedTakenAndContinueGoesBackToTheMap()
    {
        SolveFirstPuzzle();
        TimeDock timeDock = Find<TimeDock>();
        int time = timeDock.GetTimeRemaining();
        // The 6 s let the gold and time rewards land: 30 s more on the clock and 25 gold.
        Run("wait 6");
        Assert.Equal(time + 30, timeDock.GetTimeRemaining());
        Assert.Contains("moneyText: 25\n", Shell.Screen());
        Assert.Contains("RewardsRoot/RewardCase0/Gold Pouch", Shell.List("RewardCase"));

        Run("click Lever", "wait 4", "click Roulette1/Slot/CrystalOrb", "drag RewardCase0/GoldPouch Case0", "wait 1");
        string screen = Shell.Screen();
        Assert.Contains("artifactChooseText: 1/<color=#FFA157>1</color> selected", screen);
        Assert.Contains("RewardsSkipButtonText: Continue", screen);
        Assert.True(HasArtifact("Crystal Orb"));
        Assert.Equal("Gold Pouch", Find<InventoryDock>().GetCasesList()[0].GetInventoryItem().name);

        Run("click RewardsSkipButton", "wait 3");
        Assert.True(OnScreen(Find<SceneTransition>().nodeMapRoot));
        Assert.False(OnScreen(Find<SceneTransition>().rewardsRoot));
    }

    [Fact]
    public void AResetSlotLineStopsItsMoveAtTheFirstSlot()
    {
        StartMainScene();
        SelectedSlotVerticalLine line = (SelectedSlotVerticalLine)SceneKit.Get(Find<RewardsManager>(), "maxSelectedSlotVerticalLine");
        // The line is sent toward index 3 and reset mid-move after half a second. 4 s later it
        // must rest at y 0 rather than finish the old move.
        line.MoveToIndex(3);
        Run("wait 0.5");
        line.ResetIndex();
        Run("wait 4");
        Assert.Equal(0f, ((RectTransform)line.transform).anchoredPosition.y);
    }

    [Fact]
    public void AnInvertedTimeFillPastItsCirclesPlaysTheLastCircleInTheDefaultColour()
    {
        StartMainScene();
        TimeReward reward = Find<TimeReward>();
        // invertOrder is private, so it is set through SceneKit before the fill.
        SceneKit.Set(reward, "invertOrder", true);
        // 150 s fill five circles of 30 s, one more than the four circles.
        reward.FillIn(150);
        Run("wait 3.5");
        Assert.Equal(Color.wheat, ((ParticleSystem)SceneKit.Get(reward, "circleParticleSystem")).startColor);
    }

    [Fact]
    public void SkipIsRefusedUntilTheLeverIsPulledThenLeavesTheRewardsBehind()
    {
        SolveFirstPuzzle();
        Run("wait 6", "click RewardsSkipButton", "wait 1");
        Assert.Contains("RewardsRoot/RewardsSkipButton (not interactable)", Shell.List("RewardsSkipButton"));
        Assert.True(OnScreen(Find<SceneTransition>().rewardsRoot));

        Run("click Lever", "wait 4");
        Assert.Contains("RewardsSkipButtonText: Skip", Shell.Screen());
        Run("click RewardsSkipButton", "wait 3");
        Assert.True(OnScreen(Find<SceneTransition>().nodeMapRoot));
        Assert.False(HasArtifact("Crystal Orb"));
        Assert.Equal(0, Find<InventoryDock>().GetCaseFilledAmount());
    }

    [Fact]
    public void TheWheelDropsAsManyItemsAsItsSliceShowsAndTheSlicesHoldTheItemLuck()
    {
        SolveFirstPuzzle();
        Run("wait 6");
        ItemRoulette wheel = Find<ItemRoulette>();
        int[] counts = ((int[])SceneKit.Get(wheel, "itemCountPerPart"));
        // The per-slice item counts must add up to the luck value that the wheel reports.
        Assert.Equal(wheel.GetItemLuck(9), counts.Sum());
        float angle = ((RectTransform)SceneKit.Get(wheel, "wheel")).eulerAngles.z;
        // Moving the wheel angle back 16° and wrapping it into 0 to 360 with the double modulo
        // picks one of eight 45° slices. For example, 10° gives -6, which wraps to 354 and falls
        // in slice 7.
        int slice = (int)((((angle - 16f) % 360f) + 360f) % 360f / 45f);
        // Counts how many of the three reward cases hold an item.
        int dropped = Enumerable.Range(0, 3).Count(i => Shell.Find("RewardCase" + i).GetComponent<InventoryCase>().hasItem());
        Assert.Equal(counts[slice], dropped);
        Assert.True(dropped > 0);
    }

    [Fact]
    public void OnlyTheAllowedNumberOfArtifactsCanBeTakenThenTheLeverCloses()
    {
        // Seed 9: the first pull offers a Gold Coin and a Sif Bow, one to take.
        SolveFirstPuzzle(9);
        Run("click Lever", "wait 4");
        Assert.Contains("artifactChooseText: 0/<color=#FFA157>1</color> selected", Shell.Screen());

        Run("click GoldCoin", "click SifBow", "wait 1");
        Assert.Contains("artifactChooseText: 1/<color=#FFA157>1</color> selected", Shell.Screen());
        Assert.True(HasArtifact("Gold Coin"));
        Assert.False(HasArtifact("Sif Bow"));
        Assert.Contains("RewardsRoot/Lever (not interactable)", Shell.List("Lever"));
    }

    [Fact]
    public void ARerollCostsAPriceThatDoublesAndIsRefusedWithoutTheGold()
    {
        SolveFirstPuzzle();
        Run("wait 6");
        InventoryDock inventory = Find<InventoryDock>();
        // The first pull is free: the gold stays at 60 and the next pull is priced at 30.
        inventory.SetMoney(60, true);
        Run("click Lever", "wait 4");
        Assert.Equal(60, inventory.GetMoney());
        Assert.Contains("LeverText: 30 <sprite", Shell.Screen());

        RouletteLoot roulette = Shell.Find("Roulette1").GetComponent<RouletteLoot>();
        GameObject offer = roulette.GetLootObject();
        Run("click Lever", "wait 4");
        // The paid pull takes 30 and doubles the price to 60. The earlier offer is destroyed,
        // which Unity's == null reports.
        Assert.Equal(30, inventory.GetMoney());
        Assert.Contains("LeverText: 60 <sprite", Shell.Screen());
        Assert.True(offer == null);

        offer = roulette.GetLootObject();
        // 30 gold cannot cover 60, so the pull is refused and the slot keeps the same offer
        // object.
        Run("click Lever", "wait 4");
        Assert.Equal(30, inventory.GetMoney());
        Assert.Contains("LeverText: 60 <sprite", Shell.Screen());
        Assert.True(offer != null && roulette.GetLootObject() == offer);
    }

    [Fact]
    public void TheLastClickedCellOfAPuzzleDoesNotStartADragInTheNextGrid()
    {
        SolveFirstPuzzle();
        Run("wait 6", "click Lever", "wait 4", "click RewardsSkipButton", "wait 3");
        // A 20x20 grid takes every tile of the pool, the last one clicked too.
        MapNode next = (MapNode)SceneKit.Get(Shell.Find("Puzzle1_0_1").GetComponent<MapNodeButton>(), "mapNode");
        next.mapNodeSO = Resources.Load<MapNodeSO>("MapNodeSO/Place/Puzzle5");
        Run("click Puzzle1_0_1", "wait 2", "click cell:3,3", "wait 1");
        // Only the one clicked cell may be marked; a drag carried over from the previous puzzle
        // would mark more.
        Assert.Equal(1, GridView.Draw(Find<TableauUIManager>()).Count(c => c == 'x' || c == '#'));
    }
}
