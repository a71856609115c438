/*
 * Plays a seeded game run through typed shell commands and checks the floor map, the puzzle grid,
 * the clock and HP from screen text and component state. The constructor starts a shell on the
 * save folder. Each test then reaches the map with ToMap or the first 5x5 puzzle with ToPuzzle,
 * and the waits in those scripts let each screen come up before the next command. Row reads one
 * line of the grid drawing, and solveSteps fills the seed-1 solution, so puzzle tests can pair
 * single clicks with a full solve.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 13, the jobs of a run (floor map, puzzle, clock, HP), played with the typed commands.
/// With seed 1 the first node Puzzle0_0_0 is a 5x5 whose solution rows are
/// ".###.", "##.##", "#####", "..#..", ".###.".
/// </summary>
public class RunTests : EngineTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test begins from its own freshly started
    /// shell.
    /// </summary>
    public RunTests()
    {
        Shell.Start(saveFolder);
    }

    /// <summary>
    /// Clicking TutorialToggle switches the tutorial off, so the click is skipped only when
    /// tutorial is true; TheTutorialMapIsTwoColumnsOfFourRows relies on the untouched toggle.
    /// </summary>
    private void ToMap(bool tutorial = false)
    {
        Run("click PlayButton", "wait 2");
        if (!tutorial)
        {
            Run("click TutorialToggle");
        }
        Run("click StartButton", "wait 15");
    }

    private void ToPuzzle()
    {
        ToMap();
        Run("click Puzzle0_0_0", "wait 2");
    }

    private static string Row(int y)
    {
        return GridView.Draw(Object.FindFirstObjectByType<TableauUIManager>()).Split('\n')[y];
    }

    private static bool OnScreen(Transform root)
    {
        return Find<SceneTransition>().IsTransformRootFocus(root);
    }

    /// <summary>
    /// The asset is loaded by name from ArtifactSO/Finished, so name must match an asset there.
    /// </summary>
    private static void GiveArtifact(string name)
    {
        Artifact artifact = Object.Instantiate(MainPrefabs.Artifact).GetComponent<Artifact>();
        artifact.SetArtifactSO(Resources.Load<ArtifactSO>("ArtifactSO/Finished/" + name));
        artifact.AddArtifactToDock(true);
    }

    /// <summary>
    /// Traced against the solution: row 0 ".###." is the drag from 1,0 to 3,0, row 1 "##.##" is the
    /// four clicks, row 2 is the full drag, row 3 is the click at 2,3 and row 4 is the drag from 1
    /// to 3. An address cell:x,y is column then row, and the last wait lets the solved puzzle reach
    /// the rewards.
    /// </summary>
    private static readonly string[] solveSteps =
    {
        "drag cell:1,0 cell:3,0", "click cell:0,1", "click cell:1,1", "click cell:3,1", "click cell:4,1",
        "drag cell:0,2 cell:4,2", "click cell:2,3", "drag cell:1,4 cell:3,4", "wait 2",
    };

    // Floor map

    [Fact]
    public void TheFloorMapOffersItsFirstRowAndAPickOpensOnlyTheLinkedNodesNext()
    {
        ToMap();
        string nodes = Shell.List("NodeMap");
        // An interactable node has no "(not interactable)" suffix, so its line ends right after
        // the name; names end in column_row, so Puzzle1_0_1 sits in column 0 of row 1.
        Assert.Contains("NodeMap/Puzzle0_0_0\n", nodes);
        Assert.Contains("NodeMap/Puzzle1_0_1 (not interactable)", nodes);
        Assert.Contains("NodeMap/Workshop_2_7 (not interactable)", nodes);

        Run("click Puzzle0_0_0", "wait 2");
        Assert.Contains("SizeText: 5x5", Shell.Screen());
        nodes = Shell.List("NodeMap");
        // After column 0 of row 0 is picked, its linked node in row 1 opens and the other row-0
        // nodes close.
        Assert.Contains("NodeMap/Puzzle1_0_1\n", nodes);
        Assert.Contains("NodeMap/Puzzle0_1_0 (not interactable)", nodes);
        Assert.Contains("NodeMap/Puzzle0_1_1 (not interactable)", nodes);
    }

    [Fact]
    public void EveryLinkOfTheFloorMapGoesToAnAdjacentColumn()
    {
        // With seed 18 a path once stepped from column 2 to column 0 between rows 1 and 2.
        StartMainScene(18);
        // The map is read from the NodeMap field named map, and each entry is one row of nodes.
        List<NodeMapRow> map = (List<NodeMapRow>)SceneKit.Get(Find<NodeMap>(), "map");
        foreach (MapNode node in map.SelectMany(r => r.row))
        {
            // Links whose target row is at or past map.Count lead outside the listed rows and are
            // left out of the check.
            foreach (MapNode next in node.nextNodes.Where(n => n.mapPos.y < map.Count))
            {
                // A link from column 2 to column 0 gives -2 and fails here.
                Assert.InRange(next.mapPos.x - node.mapPos.x, -1, 1);
            }
        }
    }

    [Fact]
    public void HoveringAPuzzleNodeShowsItsSizeGoldTimeArtifactsAndItemLuck()
    {
        ToMap();
        // The wait lets the hover panel fill in before the screen is read.
        Run("hover Puzzle0_0_0", "wait 1.5");
        string screen = Shell.Screen();
        Assert.Contains("nameText: Tiny Puzzle", screen);
        Assert.Contains("Size: 5x5 | Gold: 25", screen);
        Assert.Contains("Time: 0'30\" | Artifacts: 0-1 | Item luck: 2X", screen);
        // The panel clears once the shown node is gone.
        Object.Destroy(Shell.Find("Puzzle0_0_0"));
        Run("wait 1.5");
        Assert.DoesNotContain("Tiny Puzzle", Shell.Screen());
    }

    [Fact]
    public void ANodeOffTheFirstRowCannotBePickedFirst()
    {
        ToMap();
        // Row 1 stays shut until a row-0 node is picked, so the click leaves the map in focus and
        // opens no grid.
        Run("click Puzzle1_0_1", "wait 2");
        Assert.True(OnScreen(Find<SceneTransition>().nodeMapRoot));
        Assert.DoesNotContain("SizeText", Shell.Screen());
    }

    [Fact]
    public void TheTutorialMapIsTwoColumnsOfFourRows()
    {
        ToMap(true);
        // Group 1 is a node's column and group 2 is its row, and the word boundary keeps the row
        // number whole; a highest column of 1 and a highest row of 3 mean two columns of four
        // rows.
        MatchCollection nodes = Regex.Matches(Shell.List("NodeMap/"), @"_(\d+)_(\d+)\b");
        Assert.Equal(1, nodes.Max(m => int.Parse(m.Groups[1].Value)));
        Assert.Equal(3, nodes.Max(m => int.Parse(m.Groups[2].Value)));
    }

    // Puzzle

    [Fact]
    public void APuzzleGetsItsCluesAndSolvingItGivesXPCountsStatsAndOpensTheRewards()
    {
        ToPuzzle();
        // Solution row 0 ".###." gives clue 3 and row 1 "##.##" gives 2 2; column 1 reads #, #, #,
        // ., # down the rows, hence 3 1.
        Assert.Equal(".....  3", Row(0));
        Assert.Equal(".....  2 2", Row(1));
        Assert.Equal("col 1: 3 1", Row(6));
        Assert.Contains("leftText: Fill", Shell.Screen());
        GlobalStatsSO stats = Find<Main>().globalStatsSO;
        // Read before the solve so the check below sees exactly one more completed puzzle.
        long completed = stats.stats.completedPuzzleCount;

        Run(solveSteps);
        // Taken right after the solve, before the rewards add their time.
        int timeLeft = Find<TimeDock>().GetTimeRemaining();
        Assert.True(OnScreen(Find<SceneTransition>().rewardsRoot));
        string screen = Shell.Screen();
        Assert.Contains("nodeNameText: Tiny Puzzle", screen);
        Assert.Contains("mistakesText: Mistakes 0", screen);
        // 50 XP for a difficulty 0 puzzle, at the difficulty's 125 %.
        Assert.Equal(62, Find<Main>().GetXPToGive());
        Assert.Equal(completed + 1, stats.stats.completedPuzzleCount);

        // (clock) The rewards add their time.
        Run("wait 8");
        // Exactly 30 more after the 8-second wait shows that the clock did not run down on the
        // rewards screen.
        Assert.Equal(timeLeft + 30, Find<TimeDock>().GetTimeRemaining());
    }

    [Fact]
    public void ALeftClickOffTheSolutionCostsErrorDamageHPPutsACrossAndCountsTheMistake()
    {
        ToPuzzle();
        // Cell 0,0 is empty in the solution row ".###.", so a left click there is a mistake and
        // draws a cross.
        Run("click cell:0,0", "wait 1.5");
        Assert.StartsWith("x....", Row(0));
        // errorDamage 5 at this difficulty, less the Soldier's 20 % shield.
        Assert.Contains("HP_CurrentNumber: 46", Shell.Screen());
        // HP starts at 50, as the cancelled drag test shows, so 5 damage less 20 % is 4, and 50 -
        // 4 = 46.
        Assert.Equal(1, Find<Main>().GetMistakeCount());
    }

    [Fact]
    public void AMistakeJustBeforeThePuzzleEndsStillClearsTheErrorFlagOfItsTile()
    {
        ToPuzzle();
        // No wait follows the mistake, so the tile's error flag is still up when the solve
        // finishes the puzzle.
        Run("click cell:0,0");
        Animator tile = Find<TableauUIManager>().casesList[0].GetComponent<Animator>();
        Assert.True(AnimatorFlag(tile, "error"));
        Run(solveSteps);
        Run("wait 2");
        Assert.False(AnimatorFlag(tile, "error"));
    }

    [Fact]
    public void ARightClickCrossesAnEmptyCellAndOnASolutionCellIsAMistakeThatPutsTheBlock()
    {
        ToPuzzle();
        // Cell 4,0 is empty in the solution, so the right-click cross costs nothing.
        Run("click cell:4,0 right", "wait 0.5");
        Assert.StartsWith("....x", Row(0));
        Assert.Equal(0, Find<Main>().GetMistakeCount());

        // Cell 2,0 is filled in the solution, so crossing it is a mistake: the block is put
        // instead and HP falls from 50 to 46, as for a left-click mistake.
        Run("click cell:2,0 right", "wait 0.5");
        Assert.StartsWith("..#.x", Row(0));
        Assert.Equal(1, Find<Main>().GetMistakeCount());
        Assert.Equal(46, Find<HPDock>().GetHP().x);
    }

    [Fact]
    public void AMiddleClickMarksACellAndASecondOneUnmarksIt()
    {
        ToPuzzle();
        Run("click cell:2,3 middle", "wait 0.5");
        Assert.StartsWith("..o..", Row(3));
        Run("click cell:2,3 middle", "wait 0.5");
        Assert.StartsWith(".....", Row(3));
    }

    [Fact]
    public void ADragAlongARowFillsTheLine()
    {
        ToPuzzle();
        // Row 2's solution is "#####", and the untouched row 1 shows the drag stayed on its line.
        Run("drag cell:0,2 cell:4,2", "wait 1");
        Assert.StartsWith("#####", Row(2));
        Assert.StartsWith(".....", Row(1));
    }

    [Fact]
    public void AnotherButtonDuringADragCancelsIt()
    {
        ToPuzzle();
        // Left goes down at 0,2 and moves to 4,2, then right is pressed while left is still held.
        // Cell 4,2 is a solution cell, so the unchanged 50 HP also shows that the right press
        // counted no crossing mistake.
        Run("down cell:0,2", "hover cell:4,2", "down cell:4,2 right", "up right", "up", "wait 1");
        Assert.StartsWith(".....", Row(2));
        Assert.Equal(50, Find<HPDock>().GetHP().x);
    }

    [Fact]
    public void AFinishedLineGreysItsCluesAndTheCrossSwordCrossesItsRest()
    {
        ToPuzzle();
        // The artifact is given before the line is finished, so it acts on that line.
        GiveArtifact("CrossSword");
        Run("drag cell:1,0 cell:3,0", "wait 2");
        // Filling cells 1 to 3 completes row 0's clue 3, and the two empty ends get crossed,
        // giving x###x.
        Assert.Equal("x###x  3", Row(0));
        Assert.True(IsGrey("indiceRowList", 0));
        Assert.False(IsGrey("indiceRowList", 1));
        // Column 2 reads #, ., #, #, # in the solution (clues 1 3), and only its top cell is
        // filled, so it stays ungreyed.
        Assert.False(IsGrey("indiceColList", 2));
    }

    /// <summary>Whether a line's clues are all greyed (grey, or grey under the hover highlight).</summary>
    private static bool IsGrey(string listField, int index)
    {
        // The list is read from the TableauUIManager field named by listField, and index picks one
        // row or column.
        List<IndicesContainer> containers = (List<IndicesContainer>)SceneKit.Get(Find<TableauUIManager>(), listField);
        // All is true on an empty sequence, so a line with no Indice children counts as grey.
        return containers[index].GetComponentsInChildren<Indice>().All(i => i.GetTextMeshProUGUI().color == Color.grey
            || i.GetTextMeshProUGUI().color == Color.grey * Color.yellow);
    }

    [Fact]
    public void AGoldCellPaysWhenFilled()
    {
        ToPuzzle();
        // Cell 1,0 is filled in the solution, so the click below is a correct fill.
        TilePicross tile = GridView.Cell(1, 0).GetComponent<TilePicross>();
        tile.SetGoldTile(true);
        Run("click cell:1,0", "wait 2");
        // The fill uses up the gold flag.
        Assert.False(tile.IsGold());
        Assert.Contains("moneyText: 30", Shell.Screen());
    }

    // Clock

    [Fact]
    public void TheClockCountsDownByTheMultiplier()
    {
        ToPuzzle();
        Run("wait 10");
        string screen = Shell.Screen();
        Assert.Contains("timeMultiplicatorText: x1.10", screen);
        Assert.Contains("Minutes: 3\n", screen);
        Assert.Contains("Seconds: 47\n", screen);
        // A slowdown to zero pauses the clock, and the paused span is not caught up after it.
        Find<TimeDock>().AddTimeMultiplicatorModif(-2f, 5f);
        // Waits just past the 5-second span of the modifier.
        Run("wait 5.2");
        Assert.Contains("Seconds: 47\n", Shell.Screen());
    }

    [Fact]
    public void OnceTimeIsOutHPIsHitEverySecondsBeforeHitTicks()
    {
        ToMap();
        // The base time is set on the map, before the pick, so the puzzle opens with 3 seconds on
        // the clock.
        Find<TimeDock>().SetBaseTime(3);
        Run("click Puzzle0_0_0", "wait 3.2");
        HPDock hp = Find<HPDock>();
        // Time ran out within 3.2 seconds, and the first hit took 4 HP, from 50 to 46.
        Assert.Equal(46, hp.GetHP().x);
        Run("wait 2");
        // Two seconds later no second hit has come, while the clock shows negative time.
        Assert.Equal(46, hp.GetHP().x);
        Assert.Contains("Minutes: - 0", Shell.Screen());
        Run("wait 0.6");
        // The second hit lands between 5.2 and 5.8 seconds, again for 4 HP.
        Assert.Equal(42, hp.GetHP().x);
    }

    // HP

    [Fact]
    public void HitsShowTheirDamageAndAtZeroEndTheRunInDefeat()
    {
        ToPuzzle();
        HPDock hp = Find<HPDock>();
        // HP is set to 16, so the next mistake's 4 damage leaves 12.
        hp.SetHP(16, true);
        Run("click cell:0,0", "wait 1.5");
        string screen = Shell.Screen();
        Assert.Contains("HP_CurrentNumber: 12", screen);
        Assert.Contains("DamageText(Clone): -4 HP", screen);

        // With 4 HP left, the mistake at cell 4,0 (empty in the solution) brings HP to 0 and ends
        // the run.
        hp.SetHP(4, true);
        Run("click cell:4,0", "wait 3");
        SceneTransition transition = Find<SceneTransition>();
        Assert.True(Find<Main>().IsGameEnd());
        Assert.True(OnScreen(transition.defeatScreenRoot));
        Assert.False(OnScreen(transition.picrossRoot));
        Assert.DoesNotContain("HP_CurrentNumber", Shell.Screen());
    }
}
