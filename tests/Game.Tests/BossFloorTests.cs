/*
 * Plays boss fights, floor changes, the tutorial and the pause menu through typed shell commands.
 * Results are read from the screen dump, from scene objects and from fields read by name through
 * SceneKit. ToMap goes through the menu to a generated map, and PlayFloor and Solve play it from
 * the solution Main holds. Fight and StartFightFromMap reach a chosen boss on a chosen floor, and
 * TakeRewards leaves the rewards screen. Timed boss rules are traced from the moment Fight
 * returns, 1.5 s into the first grid.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EasyTextEffects;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 16: the boss, the floors, the tutorial and the pause menu, played with the typed commands.
/// The boss rules are fought on "Main" loaded straight away (default class Soldier, difficulty 0,
/// tutorial off), the boss forced by BossDock's own override and the fight started as a click on
/// the boss node starts it (NodeMap.SelectNode).
/// </summary>
public class BossFloorTests : EngineTest
{
    private void ToMap(bool tutorial = false)
    {
        // The tutorial is on when the run setup opens, so the toggle is clicked only to play
        // without it; 15 s after Start the map is up.
        Shell.Start(saveFolder);
        Run("click PlayButton", "wait 2");
        if (!tutorial)
        {
            Run("click TutorialToggle");
        }
        Run("click StartButton", "wait 15");
    }

    /// <summary>Fills the grid on screen run by run, as its solution says.</summary>
    private void Solve()
    {
        TableauClass solution = Find<Main>().GetSolutionTableau();
        Vector2Int size = solution.GetDimensions();
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                if (solution.GetCase(x, y))
                {
                    // Each run of filled cells becomes one command: a lone cell is a click, a
                    // longer run a drag from its first to its last cell, so row .###. gives drag
                    // cell:1,y cell:3,y. x is left on the run's last cell, so the loop resumes
                    // past it.
                    int start = x;
                    while (x + 1 < size.x && solution.GetCase(x + 1, y))
                    {
                        x++;
                    }
                    Run(start == x ? $"click cell:{x},{y}" : $"drag cell:{start},{y} cell:{x},{y}");
                }
            }
        }
        Run("wait 2");
    }

    /// <summary>The cells of the grid on screen that the solution fills (or leaves empty), in reading order.</summary>
    private static IEnumerable<Vector2Int> SolutionCells(bool filled)
    {
        TableauClass solution = Find<Main>().GetSolutionTableau();
        Vector2Int size = solution.GetDimensions();
        // Cell i sits at (i mod width, i div width), row by row from the left; with width 5, index
        // 7 is (2,1).
        return Enumerable.Range(0, size.x * size.y).Select(i => new Vector2Int(i % size.x, i / size.x))
            .Where(c => solution.GetCase(c.x, c.y) == filled);
    }

    private static Vector2Int SolutionCell(bool filled, int n = 0)
    {
        // Counts from 0; ElementAt throws when there are fewer such cells.
        return SolutionCells(filled).ElementAt(n);
    }

    private static string Cell(Vector2Int c)
    {
        return "cell:" + c.x + "," + c.y;
    }

    private static char Shown(Vector2Int c)
    {
        TilePicross tile = GridView.Cell(c.x, c.y).GetComponent<TilePicross>();
        // A block wins over a cross when both are active; neither gives '.'.
        return tile.block.activeSelf ? '#' : tile.cross.activeSelf ? 'x' : '.';
    }

    private static int BossHP()
    {
        // Read by field name through SceneKit; x is the current HP, the first number of hpText.
        return ((Vector2Int)SceneKit.Get(Find<BossDock>(), "bossHP")).x;
    }

    private static int PlayerHP()
    {
        return Find<HPDock>().GetHP().x;
    }

    private void TakeRewards()
    {
        Run("click Lever", "wait 6", "click RewardsSkipButton", "wait 2");
    }

    /// <summary>The floor from its first row to its top, typed: places skipped, puzzles solved and their rewards taken.</summary>
    private void PlayFloor()
    {
        for (int row = 0; row < Find<NodeMap>().GetDimensions().x; row++)
        {
            // Each pass lists NodeMap's children, drops those marked not interactable, and keeps
            // the name after the last slash, such as Puzzle0_0_0 or Campfire_0_2.
            string[] open = Shell.List("NodeMap/").Split('\n', System.StringSplitOptions.RemoveEmptyEntries)
                .Where(n => !n.EndsWith("(not interactable)")).Select(n => n.Substring(n.LastIndexOf('/') + 1)).ToArray();
            // A place is taken before any puzzle; among puzzles, the first in sorted name order is
            // taken.
            string node = open.FirstOrDefault(n => !n.StartsWith("Puzzle")) ?? open.OrderBy(n => n).First();
            Run("click " + node, "wait 2");
            if (node.StartsWith("Puzzle"))
            {
                Solve();
                TakeRewards();
            }
            else
            {
                // A place is left by its skip button, named after the part of the node name before
                // the first underscore: Campfire_0_2 gives CampfireSkipButton.
                Run("click " + node.Split('_')[0] + "SkipButton", "wait 2");
            }
        }
    }

    /// <summary>
    /// "Main" without the menu, its boss node given the boss as the map gives one (ChooseNewBossNode,
    /// under BossDock's override), on the given floor; returns 1.5 s into the fight's first grid, from
    /// which the boss's timed rules count.
    /// </summary>
    private void Fight(string boss, int floor = 1)
    {
        StartMainScene();
        BossDock bossDock = Find<BossDock>();
        // The MapNodeSO is found by file name under MapNodeSO/Boss, such as Gobelin or Rempart.
        SceneKit.Set(bossDock, "debugOverrideBossNode", Resources.Load<MapNodeSO>("MapNodeSO/Boss/" + boss));
        ((MapNode)SceneKit.Get(Find<NodeMap>(), "bossNode")).mapNodeSO = bossDock.ChooseNewBossNode();
        StartFightFromMap(floor);
    }

    /// <summary>Once the map is generated, FloorDock's own ChangeFloor up to the floor, then the boss node selected.</summary>
    private void StartFightFromMap(int floor = 1)
    {
        NodeMap map = Find<NodeMap>();
        while (!(bool)SceneKit.Get(map, "isGenerationEnd"))
        {
            // The map is built over frames, so the engine runs a quarter second at a time until
            // NodeMap flags the end of generation, before bossNode is read.
            Engine.Advance(0.25f);
        }
        // ChangeFloor runs once per floor from the current one to the target: twice to reach floor
        // 3 from floor 1.
        for (int i = Find<FloorDock>().GetFloor(); i < floor; i++)
        {
            Find<FloorDock>().ChangeFloor();
        }
        map.SelectNode((MapNode)SceneKit.Get(map, "bossNode"));
        Run("wait 9");
    }

    private static bool OnScreen(Transform root)
    {
        return Find<SceneTransition>().IsTransformRootFocus(root);
    }

    // Boss

    [Fact]
    public void TheBossAtopTheFloorIsFoughtOverChainedPuzzlesAndLeavesXPStatsAndItsRewards()
    {
        ToMap();
        PlayFloor();
        Run("wait 8", "click Dragon", "wait 9");
        string screen = Shell.Screen();
        Assert.Contains("bossNameText: Dragon", screen);
        Assert.Contains("hpText: 100/100 HP", screen);
        Assert.Contains("descriptionText: Each mistake burns the whole row and column of the wrong cell.", screen);
        Assert.True(OnScreen(Find<SceneTransition>().picrossRoot));

        // A full solve takes twice Main.TotalCasesNumber() off the boss's 100. The next grid
        // follows at once, with all its cells still to fill.
        int cells = Find<Main>().TotalCasesNumber();
        Solve();
        Run("wait 1");
        Assert.Equal(100 - 2 * cells, BossHP());
        Assert.Contains($"hpText: {100 - 2 * cells}/100 HP", Shell.Screen());
        Assert.True(Find<Main>().IsInPuzzle());
        Assert.Equal(Find<Main>().TotalCasesNumber(), Find<Main>().CasesToFillNumber());

        GlobalStatsSO stats = Find<Main>().globalStatsSO;
        long bosses = stats.stats.defeatedBossCount;
        BossDock boss = Find<BossDock>();
        int xp = 0;
        // xp keeps the value read before the grid that felled the boss, so the assert after the
        // loop adds only what the boss gives.
        while (!boss.IsDefeated())
        {
            xp = Find<Main>().GetXPToGive();
            Solve();
            Run("wait 1");
        }
        Run("wait 3");
        // The boss falls mid-puzzle: its XP alone, 90 on floor 1 at difficulty 2's 125 % (112.5, rounded to even).
        Assert.Equal(xp + 112, Find<Main>().GetXPToGive());
        Assert.Equal(bosses + 1, stats.stats.defeatedBossCount);
        Assert.True(OnScreen(Find<SceneTransition>().rewardsRoot));
        screen = Shell.Screen();
        Assert.Contains("nodeNameText: Dragon", screen);
        Assert.Contains("artifactChooseText: 0/<color=#FFA157>2</color> selected", screen);
    }

    [Fact]
    public void ADragHeldAsTheBossFallsIsDroppedWithTheFight()
    {
        Fight("Dragon");
        // The press lands on the first filled cell and the hover on the second, as a drag in
        // progress. The boss is then brought to 0 HP while the button is still held.
        Run("down " + Cell(SolutionCell(true)), "hover " + Cell(SolutionCell(true, 1)));
        Find<BossDock>().AddHP(-BossHP());
        // The release comes 3 s after the fight ended, and Main must be left with no first
        // selected cell.
        Run("wait 3", "up", "frames 2");
        Assert.True(Find<BossDock>().IsDefeated());
        Assert.Null(Find<Main>().firstSelected);
    }

    [Fact]
    public void TheBossHPGrowsBy65PercentAFloorPastTheFirst()
    {
        // Compounded: 100 × 1.65 × 1.65 = 272.25 on floor 3, shown as 272.
        Fight("Dragon", 3);
        Assert.Contains("hpText: 272/272 HP", Shell.Screen());
    }

    [Fact]
    public void TheGolemHasHalfAsMuchHPAgain()
    {
        // Half again on floor 1: 100 × 1.5 = 150.
        Fight("Golem");
        Assert.Contains("hpText: 150/150 HP", Shell.Screen());
    }

    [Fact]
    public void UnderTheDragonAMistakeBurnsItsRowAndColumnAndABurntCellRefilledDoesNotHitAgain()
    {
        Fight("Dragon");
        Vector2Int wrong = SolutionCell(false);
        // inRow shares the wrong cell's row, inColumn its column, and elsewhere neither. None of
        // them can be the wrong cell, which the solution leaves empty.
        Vector2Int inRow = SolutionCells(true).First(c => c.y == wrong.y);
        Vector2Int inColumn = SolutionCells(true).First(c => c.x == wrong.x);
        Vector2Int elsewhere = SolutionCells(true).First(c => c.x != wrong.x && c.y != wrong.y);
        Run("click " + Cell(inRow), "click " + Cell(inColumn), "click " + Cell(elsewhere), "wait 1");
        // A filled cell hits the boss for 1.
        Assert.Equal(97, BossHP());
        int hp = PlayerHP();

        // The mistake clears its whole row and column, leaving no cross on the wrong cell, while
        // elsewhere keeps its block.
        Run("click " + Cell(wrong), "wait 3");
        Assert.Equal('.', Shown(inRow));
        Assert.Equal('.', Shown(inColumn));
        Assert.Equal('.', Shown(wrong));
        Assert.Equal('#', Shown(elsewhere));
        Assert.True(PlayerHP() < hp);

        // Refilling the cleared inRow shows a block again but leaves the boss at 97.
        Run("click " + Cell(inRow), "wait 1");
        Assert.Equal('#', Shown(inRow));
        Assert.Equal(97, BossHP());
    }

    [Fact]
    public void ChainedGridsKeepOnlyTheirOwnRowsAndEveryGridsCellsHitTheBoss()
    {
        // Past the 225 tiles of the pool, each new grid is made of tiles that earlier grids used.
        Fight("Dragon", 5);
        // used adds up each grid's width × height, and the loop stops once 225 is reached, so the
        // grid after it is built from reused tiles. At the 65 % rule, floor 5's Dragon has about
        // 741 HP to last through it.
        int used = 0;
        while (used < 225)
        {
            used += Find<Main>().GetDimensions().x * Find<Main>().GetDimensions().y;
            Solve();
        }
        // The manager holds one child per row of the current grid, none left from earlier grids.
        Assert.Equal(Find<Main>().GetDimensions().y, Find<TableauUIManager>().transform.childCount);
        int hp = BossHP();
        int cells = Find<Main>().TotalCasesNumber();
        Solve();
        Run("wait 1");
        Assert.Equal(hp - 2 * cells, BossHP());
    }

    [Fact]
    public void UnderTheGoblinNoCrossCanBePlaced()
    {
        Fight("Gobelin");
        Vector2Int empty = SolutionCell(false);
        Vector2Int other = SolutionCell(false, 1);
        int hp = PlayerHP();
        // The right click on an empty cell leaves no cross. The left click on another empty cell
        // is a mistake that costs HP and leaves that cell unmarked as well.
        Run("click " + Cell(empty) + " right", "click " + Cell(other), "wait 1");
        Assert.Equal('.', Shown(empty));
        Assert.Equal('.', Shown(other));
        Assert.True(PlayerHP() < hp);
    }

    [Fact]
    public void UnderTheCrowAMistakeStealsAQuarterOfTheGoldOnTopOfTheHP()
    {
        Fight("Crow");
        // Gold as a reward gives it.
        Find<InventoryDock>().AddMoney(40, false, true);
        int hp = PlayerHP();
        Run("click " + Cell(SolutionCell(false)), "wait 1.5");
        // A quarter of 40 is taken, leaving 30.
        Assert.Equal(30, Find<InventoryDock>().GetMoney());
        Assert.Contains("moneyText: 30", Shell.Screen());
        Assert.True(PlayerHP() < hp);
    }

    [Fact]
    public void UnderTheBalanceAMistakeCostsHPTwice()
    {
        Fight("Balance");
        Run("click " + Cell(SolutionCell(false)), "wait 1.5");
        // 3 a mistake at difficulty 0 (the shield's 20 % floors back to 3), twice.
        Assert.Equal(44, PlayerHP());
    }

    [Fact]
    public void UnderTheLeechEachHPLostHealsItThreePercent()
    {
        Fight("Leech");
        Run(Enumerable.Range(0, 10).Select(i => "click " + Cell(SolutionCell(true, i))).Append("wait 1").ToArray());
        // Ten filled cells hit for 1 each: 100 to 90.
        Assert.Equal(90, BossHP());
        int hp = PlayerHP();
        // A 3 HP mistake, as at difficulty 0 under the Shield, gives 90 + 9 = 99.
        Run("click " + Cell(SolutionCell(false)), "wait 1.5");
        // 3 % of its 100 HP for each HP lost.
        Assert.Equal(90 + 3 * (hp - PlayerHP()), BossHP());
    }

    [Fact]
    public void TheTorchBurnsOneBlockOrCrossEveryFiveSeconds()
    {
        Fight("Torch");
        Vector2Int[] cells = { SolutionCell(true), SolutionCell(true, 1), SolutionCell(false) };
        // Marks land 1.5 s in and are seen at 2 s. At 6 s, one has burnt at 5 s and two remain; at
        // 11 s, past the 10 s burn, one is left.
        Run("click " + Cell(cells[0]), "click " + Cell(cells[1]), "click " + Cell(cells[2]) + " right", "wait 0.5");
        Assert.Equal(3, cells.Count(c => Shown(c) != '.'));
        Run("wait 4");
        Assert.Equal(2, cells.Count(c => Shown(c) != '.'));
        Run("wait 5");
        Assert.Equal(1, cells.Count(c => Shown(c) != '.'));
    }

    [Fact]
    public void TheDummyHealsOneHPEveryTenSeconds()
    {
        Fight("Dummy");
        Run("click " + Cell(SolutionCell(true)), "click " + Cell(SolutionCell(true, 1)), "wait 1");
        Assert.Equal(98, BossHP());
        // Two hits take 100 to 98 at 1.5 s; by 11.5 s the heal at 10 s has given 99, and only that
        // one.
        Run("wait 9");
        Assert.Equal(99, BossHP());
    }

    private static int HiddenClues(string listField)
    {
        List<IndicesContainer> containers = (List<IndicesContainer>)SceneKit.Get(Find<TableauUIManager>(), listField);
        // A clue counts as hidden when its child named Hide is active.
        return containers.SelectMany(c => c.GetComponentsInChildren<Indice>()).Count(i => i.transform.Find("Hide").gameObject.activeSelf);
    }

    private static int Clues(string listField)
    {
        List<IndicesContainer> containers = (List<IndicesContainer>)SceneKit.Get(Find<TableauUIManager>(), listField);
        return containers.SelectMany(c => c.GetComponentsInChildren<Indice>()).Count();
    }

    [Fact]
    public void TheHarpyHidesTheRowCluesThenTheColumnCluesInTurn()
    {
        Fight("Harpy");
        Assert.Equal(Clues("indiceRowList"), HiddenClues("indiceRowList"));
        Assert.Equal(0, HiddenClues("indiceColList"));
        // show prints a veiled clue as the screen shows it.
        Assert.Matches(@"^[.#xo]+  \?( \?)*$", GridView.Draw(Find<TableauUIManager>()).Split('\n')[0]);
        // At 7.5 s the veil has moved: no row clue is hidden and every column clue is.
        Run("wait 6");
        Assert.Equal(0, HiddenClues("indiceRowList"));
        Assert.Equal(Clues("indiceColList"), HiddenClues("indiceColList"));
        // Clues shown and hidden again within the second of their shrink stay hidden.
        Find<TableauUIManager>().UnhideAllIndices(false, true);
        Find<TableauUIManager>().HideAllIndices(false, true);
        Run("wait 1.5");
        Assert.Equal(Clues("indiceColList"), HiddenClues("indiceColList"));
    }

    [Fact]
    public void TheShadowVeilsSomeClues()
    {
        Fight("Shadow");
        int hidden = HiddenClues("indiceRowList") + HiddenClues("indiceColList");
        // At least one clue is veiled and at least one left visible.
        Assert.InRange(hidden, 1, Clues("indiceRowList") + Clues("indiceColList") - 1);
    }

    [Fact]
    public void UnderTheAshTheCluesCountTheEmptyCells()
    {
        Fight("Ash");
        TableauClass solution = Find<Main>().GetSolutionTableau();
        Vector2Int size = solution.GetDimensions();
        for (int y = 0; y < size.y; y++)
        {
            string row = new string(Enumerable.Range(0, size.x).Select(x => solution.GetCase(x, y) ? '#' : '.').ToArray());
            // The row is split at each '#', keeping the empty runs: #..#. gives 2 1, and a full
            // row gives nothing, drawn as 0. The drawn line ends with two spaces and that clue.
            string empties = string.Join(" ", row.Split('#', System.StringSplitOptions.RemoveEmptyEntries).Select(r => r.Length));
            Assert.EndsWith("  " + (empties == "" ? "0" : empties), GridView.Draw(Find<TableauUIManager>()).Split('\n')[y]);
        }
    }

    [Fact]
    public void TheJesterSetsTheCluesDancing()
    {
        Fight("Jester");
        List<IndicesContainer> containers = (List<IndicesContainer>)SceneKit.Get(Find<TableauUIManager>(), "indiceRowList");
        // Every row clue's text effect must list a started manual global effect tagged
        // Indices_Jester.
        Assert.All(containers.SelectMany(c => c.GetComponentsInChildren<Indice>()), i =>
            Assert.Contains(i.GetTextEffect().QueryEffectStatuses(TextEffectType.Global, TextEffectEntry.TriggerWhen.Manual), s => s.Tag == "Indices_Jester" && s.Started));
    }

    [Fact]
    public void UnderTheSunsRedLightPlacingACellCostsTenHP()
    {
        Fight("Sun");
        int hp = PlayerHP();
        Run("click " + Cell(SolutionCell(true)), "wait 1");
        // A fill at 1.5 s costs nothing. The second fill lands at 8.5 s, inside the red window.
        Assert.Equal(hp, PlayerHP());
        // The light turns red 7 s into the grid, for 3 s.
        Run("wait 6", "click " + Cell(SolutionCell(true, 1)), "wait 1");
        // 10 HP, 8 through the Soldier's 20 % shield.
        Assert.Equal(hp - 8, PlayerHP());
        // Both fills still hit the boss, red light or not: 100 to 98.
        Assert.Equal(98, BossHP());
    }

    [Fact]
    public void TheBastionsShieldTakesNoDamageUntilTwoPuzzlesAreSolved()
    {
        Fight("Bastion");
        Solve();
        Run("wait 2");
        // Two solves leave the boss at 100 HP.
        Assert.Equal(100, BossHP());
        Solve();
        Run("wait 2");
        int hp = BossHP();
        Run("click " + Cell(SolutionCell(true)), "wait 1");
        Assert.Equal(hp - 1, BossHP());
    }

    [Fact]
    public void TheRampartRaisesItsShieldForThreeSecondsEveryFive()
    {
        Fight("Rempart");
        // The shield stands from 5 s to 8 s into the grid.
        Run("click " + Cell(SolutionCell(true)), "wait 4");
        // The first fill, at 1.5 s, hits (99). The second, at 5.5 s under the shield, does not.
        // The third, at 8.5 s after the shield drops, hits (98).
        Assert.Equal(99, BossHP());
        Run("click " + Cell(SolutionCell(true, 1)), "wait 1");
        Assert.Equal(99, BossHP());
        Run("wait 2", "click " + Cell(SolutionCell(true, 2)), "wait 1");
        Assert.Equal(98, BossHP());
    }

    [Fact]
    public void TheBlackCatTurnsTheScreenUpsideDownEveryFifteenSecondsUntilItFalls()
    {
        Fight("BlackCat");
        Transform camera = Camera.main.transform;
        // The z angle is compared to one decimal place. At 13.5 s the view is upright; at 16.5 s
        // it has flipped at the 15 s mark; it turns back once the boss is at 0 HP.
        Run("wait 12");
        Assert.Equal(0f, camera.rotation.eulerAngles.z, 1);
        Run("wait 3");
        Assert.Equal(180f, camera.rotation.eulerAngles.z, 1);
        Find<BossDock>().AddHP(-100);
        Run("wait 2");
        Assert.Equal(0f, camera.rotation.eulerAngles.z, 1);
    }

    private static int HuntCells()
    {
        // A trap is a tile whose IsHunt() is true.
        return Find<TableauUIManager>().casesList.Count(t => t.IsHunt());
    }

    [Fact]
    public void TheBlazeSetsTrapsOnATenthOfEachGrid()
    {
        Fight("Blaze");
        Vector2Int size = Find<Main>().GetDimensions();
        // The count runs from 1 up to a tenth of the cells, rounded: a 10x10 grid allows 1 to 10.
        // The grid that follows a solve gets its own traps.
        Assert.InRange(HuntCells(), 1, Mathf.RoundToInt(size.x * size.y * 0.1f));
        Solve();
        Run("wait 2");
        Assert.InRange(HuntCells(), 1, Mathf.RoundToInt(size.x * size.y * 0.1f));
    }

    [Fact]
    public void TheTrapperSetsOneToFiveTrapsEveryTenSeconds()
    {
        Fight("Trapper");
        HashSet<TilePicross> first = Find<TableauUIManager>().casesList.Where(t => t.IsHunt()).ToHashSet();
        Assert.InRange(first.Count, 1, 5);
        // 10 s later, at least one trapped cell lies outside the first set.
        Run("wait 10");
        Assert.Contains(Find<TableauUIManager>().casesList, t => t.IsHunt() && !first.Contains(t));
    }

    [Fact]
    public void TheSandglassSpeedsTimeUpByOneUntilItFalls()
    {
        Fight("Sandglass");
        // x1 plus one gives x2 while the Sandglass stands, and x1 returns once it falls.
        Assert.Contains("timeMultiplicatorText: x2.00", Shell.Screen());
        Find<BossDock>().AddHP(-100);
        Run("wait 2");
        Assert.Contains("timeMultiplicatorText: x1.00", Shell.Screen());
    }

    [Fact]
    public void TheButterflySpeedsTimeUpAQuarterEachPuzzleUntilItFalls()
    {
        Fight("Butterfly");
        // A quarter is added for the first puzzle, another after one solve (x1.50), and the
        // multiplier is back to x1 once the boss falls.
        Assert.Contains("timeMultiplicatorText: x1.25", Shell.Screen());
        Solve();
        Run("wait 2");
        Assert.Contains("timeMultiplicatorText: x1.50", Shell.Screen());
        Find<BossDock>().AddHP(-100);
        Run("wait 2");
        Assert.Contains("timeMultiplicatorText: x1.00", Shell.Screen());
    }

    // Floors

    private void BeatTheBoss()
    {
        // Solves grids until the boss is down, then waits 3 s and leaves the rewards.
        while (!Find<BossDock>().IsDefeated())
        {
            Solve();
            Run("wait 1");
        }
        Run("wait 3");
        TakeRewards();
    }

    /// <summary>The pad on, the focus on the artifact row's first artifact, one move down: the object focused then.</summary>
    private GameObject PadDownFromTheArtifactRow()
    {
        Run("gamepad");
        SelectIfController.StaticSelect(Find<ArtifactManager>().GetArtifactObtainedList()[0].GetComponent<UnityEngine.UI.Selectable>());
        Run("move down");
        return UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
    }

    [Fact]
    public void AfterTheBossTheNextFloorsMapComesWithItsTimeMultiplierAdded()
    {
        ToMap();
        StartFightFromMap();
        BeatTheBoss();
        Assert.True(OnScreen(Find<SceneTransition>().floorIncreaseRoot));
        string screen = Shell.Screen();
        Assert.Contains("titleText: You defeated Dragon", screen);
        Assert.Contains("You reached the end of floor 1.", screen);
        Assert.Contains("The flame goes on.", screen);
        Assert.Contains("timeMultiplicatorText: x1.10", screen);
        // Down from the artifact row stays on the screen (Continue is hidden); Submit there does not advance twice.
        Assert.True(PadDownFromTheArtifactRow().transform.IsChildOf(Find<SceneTransition>().floorIncreaseRoot));
        AssertNoPadMoveLeavesTheScreen();
        Run("action Submit");

        Run("wait 5");
        Assert.True(OnScreen(Find<SceneTransition>().nodeMapRoot));
        screen = Shell.Screen();
        Assert.Contains("floorText: Floor 2/4", screen);
        Assert.Contains("timeMultiplicatorText: x1.30", screen);
        Run("wait 12");
        string nodes = Shell.List("NodeMap/");
        // The new map has a node on row 0, and the beaten Dragon is neither on it nor the new
        // boss.
        Assert.Matches(@"NodeMap/\w+_\d+_0\n", nodes);
        Assert.DoesNotContain("NodeMap/Dragon", nodes);
        Assert.NotEqual("Dragon", Find<BossDock>().GetCurrentBossNode().name);
    }

    /// <summary>Difficulty 0 asks for 3 bosses: floor 3's boss, its HP cut short by BossDock's own AddHP, beaten by typed fills.</summary>
    private void BeatTheLastFloor()
    {
        Fight("Dragon", 3);
        // Floor 3's Dragon starts at 272 HP, and 270 off leaves 2, which the two filled clicks, 1
        // each, take away.
        Find<BossDock>().AddHP(-270, true);
        Run("click " + Cell(SolutionCell(true)), "click " + Cell(SolutionCell(true, 1)), "wait 4");
        Assert.True(Find<BossDock>().IsDefeated());
        TakeRewards();
    }

    [Fact]
    public void TheLastFloorCongratulatesRecordsTheSuccessAndContinueGoesOnEndless()
    {
        BeatTheLastFloor();
        string screen = Shell.Screen();
        Assert.Contains("titleText: You defeated Dragon", screen);
        Assert.Contains("You reached the end of floor 3.", screen);
        Assert.Contains("Congratulations! You completed difficulty 0 with the Soldier.", screen);
        Assert.True(Find<DifficultyManager>().IsSuccess());
        Assert.Contains("\"difficultyCompletedList\":[0]", File.ReadAllText(Path.Combine(saveFolder, "Soldier.json")));

        Run("wait 6");
        Assert.True(OnScreen(Find<SceneTransition>().floorIncreaseRoot));
        // Down from the artifact row leads to Continue, then to Quit, and no further.
        Assert.Equal("ContinueButton", PadDownFromTheArtifactRow().name);
        Run("move down", "move down");
        Assert.Equal("QuitButton", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
        // Up from Quit returns to Continue, and Submit there carries the run past the last of 3
        // floors, shown as Floor 4/3.
        Run("move up", "action Submit", "wait 2");
        Assert.True(OnScreen(Find<SceneTransition>().nodeMapRoot));
        Assert.Contains("floorText: Floor 4/3", Shell.Screen());
    }

    [Fact]
    public void QuittingAfterTheLastFloorEndsTheRunAsASuccess()
    {
        BeatTheLastFloor();
        // QuitButton ends the run; 20 s later the end screen reads Success with 3 of 3 floors.
        Run("click QuitButton", "wait 20");
        Assert.True(Find<Main>().IsGameEnd());
        string screen = Shell.Screen();
        Assert.Contains("Success", screen);
        Assert.Contains("Completed floors : <color=#c68c76>3</color>/3", screen);
    }

    // Tutorial

    private void TutorialLine(string text)
    {
        // The text may be just the start of the shown line; after it, TutorialSubmit and 1.5 s
        // move on to the next line.
        Assert.Contains("DialogueText: " + text, Shell.Screen());
        Run("action TutorialSubmit", "wait 1.5");
    }

    [Fact]
    public void WithNoMouseConnectedTheTutorialGoesOnWithItsSubmitAction()
    {
        ToMap(true);
        // Mouse.current is set to null through reflection, as with no mouse plugged in; the line
        // must still advance on TutorialSubmit.
        typeof(UnityEngine.InputSystem.Mouse).GetProperty("current").SetValue(null, null);
        TutorialLine("Welcome, traveller!");
        Assert.DoesNotContain("Welcome, traveller!", Shell.Screen());
    }

    [Fact]
    public void TheTutorialGuidesThroughItsSmallFloorAndDummyThenTheRunStartsAfreshWithTheClassGear()
    {
        // A Soldier of level 4: the Shield, 5 HP, 30 s and a Health Potion.
        File.WriteAllText(Path.Combine(saveFolder, "Soldier.json"), "{\"xpAmount\":0,\"level\":4,\"gamePlayedCount\":1,\"maxDifficultyUnlocked\":2,\"isLastDifficultyNew\":false,\"difficultyCompletedList\":[]}");
        Shell.Start(saveFolder);
        Run("click PlayButton", "wait 1");
        Assert.Contains("TutorialToggle: on", Shell.Screen());
        Run("click StartButton", "wait 11");
        Assert.Contains("floorText: Tutorial", Shell.Screen());
        Assert.Equal(new Vector2Int(4, 2), Find<NodeMap>().GetDimensions());
        TutorialLine("Welcome, traveller!");

        Run("click Puzzle0_0_0", "wait 1.5");
        Assert.Equal("FirstPuzzle", Find<Main>().GetPicrossPNG().name);
        TutorialLine("The numbers beside each row");
        TutorialLine("<sprite name=\"Controls_Mouse_LeftClick\"> the cells to fill the fourth column.");
        Run("drag cell:3,0 cell:3,4", "wait 1.5");
        TutorialLine("Well done!");
        TutorialLine("Now <sprite name=\"Controls_Mouse_RightClick\"> the empty cells of the bottom row");
        Run("click cell:0,4 right", "click cell:1,4 right", "click cell:2,4 right", "click cell:4,4 right", "wait 1.5");
        TutorialLine("Crosses mark");
        TutorialLine("Finish the last column.");
        Run("drag cell:4,0 cell:4,1", "click cell:4,3", "wait 1.5");
        TutorialLine("Fill the fourth row.");
        Run("drag cell:0,3 cell:2,3", "wait 1.5");
        TutorialLine("One cell left!");
        Run("click cell:1,2", "wait 3");
        TutorialLine("A solved puzzle gives rewards.");
        TakeRewards();

        Run("click Puzzle0_0_1", "wait 2");
        TutorialLine("Solve this one on your own.");
        Solve();
        Run("click Lever", "wait 6");
        TutorialLine("Drag the dropped item into your inventory");
        Run("click RewardsSkipButton", "wait 2");
        TutorialLine("The map holds places too");
        // The tutorial map's place, Campfire_0_2, is skipped before the next puzzle, Puzzle0_0_3.
        Run("click Campfire_0_2", "wait 2", "click CampfireSkipButton", "wait 2", "click Puzzle0_0_3", "wait 2");
        Solve();
        TakeRewards();
        TutorialLine("At the top of the map waits the boss.");

        Run("wait 8", "click Dummy", "wait 9");
        Assert.Contains("bossNameText: Training Dummy", Shell.Screen());
        Assert.Contains("hpText: 30/30 HP", Shell.Screen());
        TutorialLine("Each cell you fill hits the boss.");
        Solve();
        Run("wait 2");
        Assert.True(Find<BossDock>().IsDefeated());
        TutorialLine("The boss leaves rewards behind.");
        Assert.True(Find<InventoryDock>().GetMoney() > 0);
        TakeRewards();
        string screen = Shell.Screen();
        Assert.Contains("titleText: You defeated Training Dummy", screen);
        Assert.Contains("descriptionText: Well done, the tutorial is over!", screen);

        // After the tutorial the run restarts fresh. The tutorial's gold is gone, HP and clock
        // carry the level-4 bonuses, and the dock holds only the Shield.
        Run("wait 5");
        screen = Shell.Screen();
        Assert.Contains("floorText: Floor 1/4", screen);
        Assert.Contains("timeMultiplicatorText: x1.10", screen);
        Assert.Contains("HP_CurrentNumber: 55", screen);
        Assert.Contains("Minutes: 4\nSeconds: 30\n", screen);
        Assert.Contains("moneyText: 0", screen);
        Assert.Equal(new[] { "Shield" }, Shell.List("ArtifactGrid/").Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(a => a.Substring(a.LastIndexOf('/') + 1)).ToArray());
        Assert.Equal("HealthPotion", Find<InventoryDock>().GetCasesList()[0].GetInventoryItem()?.GetItemSO().name);
    }

    [Fact]
    public void TheTutorialsEmptyArtifactDockShowsNoArrowsNorAfterItsFirstArtifact()
    {
        ToMap(true);
        Assert.Equal("", Shell.List("Arrow"));
        Artifact artifact = Object.Instantiate(MainPrefabs.Artifact).GetComponent<Artifact>();
        artifact.SetArtifactSO(Resources.Load<ArtifactSO>("ArtifactSO/Finished/Apple"));
        artifact.AddArtifactToDock(true);
        Run("wait 1");
        // Even with one artifact, the tutorial's dock shows no paging arrow.
        Assert.Equal("", Shell.List("Arrow"));
    }

    [Fact]
    public void AGuidedStepTakesInputOnlyOnTheLineItNames()
    {
        ToMap(true);
        Run("action TutorialSubmit", "click Puzzle0_0_0", "wait 1.5", "action TutorialSubmit", "wait 1.5", "action TutorialSubmit");
        // Three submits reach the step asking for the fourth column. (0,3) and the right click on
        // (4,4) lie outside it and change nothing, with no mistake counted, while (3,3) is filled.
        // Each drawn line is the cells, two spaces, then the row clue.
        Run("click cell:0,3", "click cell:4,4 right", "wait 1");
        Assert.Equal(".....  5", GridView.Draw(Find<TableauUIManager>()).Split('\n')[3]);
        Assert.Equal(".....  1", GridView.Draw(Find<TableauUIManager>()).Split('\n')[4]);
        Assert.Equal(0, Find<Main>().GetMistakeCount());
        Run("click cell:3,3", "wait 1");
        Assert.Equal("...#.  5", GridView.Draw(Find<TableauUIManager>()).Split('\n')[3]);
    }

    [Fact]
    public void AGuideLineIsTypedOutAndOnlyAPressAfterItsEndAdvances()
    {
        ToMap(true);
        // At 0.4 s the line is still being typed and ends in .... A TutorialSubmit then completes
        // it instead of moving on, and only the click on the box after that shows the next line.
        Run("action TutorialSubmit", "click Puzzle0_0_0", "wait 0.4");
        Assert.Matches(@"DialogueText: The numbers [^\n]*\.\.\.\n", Shell.Screen());
        Run("action TutorialSubmit", "wait 1");
        Assert.Contains("DialogueText: The numbers beside each row and column tell how many cells are filled there, in runs.", Shell.Screen());
        Run("click DialogueBox", "wait 1.5");
        Assert.Contains("DialogueText: <sprite name=\"Controls_Mouse_LeftClick\"> the cells to fill the fourth column.", Shell.Screen());
    }

    // Pause

    [Fact]
    public void PausingStopsTheClockResumingRestartsItAndHomeEndsTheRunOnceConfirmed()
    {
        ToMap();
        Run("click Puzzle0_0_0", "wait 2", "click PauseButton", "wait 5");
        // After 2 s of puzzle the clock reads 3:58 and stays there through the 5 s paused at
        // timeScale 0; 3 s after resuming it reads 3:55.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("Minutes: 3\nSeconds: 58\n", Shell.Screen());
        Assert.Contains("Canvas/Pause/PauseDock/ResumeButton", Shell.List("Pause"));

        Run("click ResumeButton", "wait 3");
        Assert.Contains("Minutes: 3\nSeconds: 55\n", Shell.Screen());
        Assert.DoesNotContain("ResumeButton", Shell.List("Pause"));

        Run("click PauseButton", "click HomeButton", "wait 1");
        // HomeButton alone only asks for confirmation. HomeValidationButton ends the run as a
        // Failure and puts timeScale back to 1.
        Assert.False(Find<Main>().IsGameEnd());
        Run("click HomeValidationButton", "wait 20");
        Assert.True(Find<Main>().IsGameEnd());
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("Failure", Shell.Screen());
    }

    [Fact]
    public void TheStartActionTogglesThePauseAndReopeningHidesAPendingHomeConfirmation()
    {
        ToMap();
        Run("action Start", "click HomeButton");
        // Start opens the pause and HomeButton shows the confirmation. Start then closes the
        // pause, and Start again reopens it without that confirmation.
        Assert.Contains("HomeValidationButton", Shell.List("Pause"));
        Run("action Start", "wait 1.5");
        Assert.Equal(1f, Time.timeScale);
        Run("action Start");
        Assert.Equal(0f, Time.timeScale);
        Assert.DoesNotContain("HomeValidationButton", Shell.List("Pause"));

        // Back to the pad after the mouse cleared the selection: the pause still puts the focus on Resume.
        Run("action Start", "wait 1.5", "gamepad", "mouse", "gamepad", "action Start");
        Assert.Equal(Find<PauseManager>().transform.Find("PauseDock/ResumeButton").gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void AClickRightAfterResumingDoesNotReachTheGrid()
    {
        ToMap();
        Run("click Puzzle0_0_0", "wait 2", "click PauseButton", "click ResumeButton", "click cell:2,0", "wait 0.5");
        // The click sent straight after ResumeButton leaves row 0 empty; one second later, the
        // same click fills (2,0).
        Assert.StartsWith(".....", GridView.Draw(Find<TableauUIManager>()));
        Run("wait 1", "click cell:2,0", "wait 0.5");
        Assert.StartsWith("..#..", GridView.Draw(Find<TableauUIManager>()));
    }
}
