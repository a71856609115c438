/*
 * Plays whole runs and what follows them, through the menu or a directly loaded Main scene. The
 * tests check the defeat screen texts, the class and global stats saved as JSON, unlock conditions
 * and popups, Steam stats and achievements, and which clips are playing. Start writes any seeded
 * GlobalStats.json before Shell.Start so the game loads it, and StartMain adds the scene load. The
 * toMap, solve and giveUp command arrays are chained to reach the map, clear the first puzzle and
 * abandon the run. Reflection reaches private state: ClearSteam empties the Steam stores, and
 * GiveClips adds clips to the sound manager's list.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Issue 17, the end of a run and progress: defeat screen, lifetime stats and unlocks, Steam, sound.
/// With seed 1 the first node Puzzle0_0_0 is a 5x5 whose solution rows are
/// ".###.", "##.##", "#####", "..#..", ".###."; a run given up from the pause menu ends as at zero HP.
/// </summary>
public class ProgressTests : EngineTest
{
    /// <summary>
    /// Collects what the shell writes; each Start hands it to a new Shell.
    /// </summary>
    private readonly StringWriter output = new StringWriter();

    /// <summary>
    /// The menu path to the map. With no games played the tutorial is on, so the toggle click turns
    /// it off before Start.
    /// </summary>
    private static readonly string[] toMap = { "click PlayButton", "wait 2", "click TutorialToggle", "click StartButton", "wait 10" };

    /// <summary>
    /// Fills the first puzzle row by row. Row 0 ".###." is the drag from 1,0 to 3,0, and row 1
    /// "##.##" is four clicks that skip 2,1. Row 2 is the full drag, row 3 the lone 2,3 and row 4
    /// the drag from 1,4 to 3,4. The first two entries open the puzzle, so Skip(2) reuses the rest
    /// on a grid that is already open.
    /// </summary>
    private static readonly string[] solve =
    {
        "click Puzzle0_0_0", "wait 2", "drag cell:1,0 cell:3,0", "click cell:0,1", "click cell:1,1", "click cell:3,1", "click cell:4,1",
        "drag cell:0,2 cell:4,2", "click cell:2,3", "drag cell:1,4 cell:3,4", "wait 2",
    };

    /// <summary>
    /// Pause, home, then confirm: the third click is what ends the run.
    /// </summary>
    private static readonly string[] giveUp = { "click PauseButton", "click HomeButton", "click HomeValidationButton" };

    private void Start(string stats = null)
    {
        if (stats != null)
        {
            // Written before Shell.Start so that the seeded counters are the ones the game loads.
            File.WriteAllText(Path.Combine(saveFolder, "GlobalStats.json"), stats);
        }
        Shell.Start(saveFolder);
        // The new Shell replaces the inherited one and writes into output.
        shell = new Shell(output);
    }

    private string Saved(string file)
    {
        return File.ReadAllText(Path.Combine(saveFolder, file + ".json"));
    }

    private void SaveClass(string json)
    {
        File.WriteAllText(Path.Combine(saveFolder, "Soldier.json"), json);
    }

    /// <summary>The game scene without the menu: the default class (Soldier), difficulty 0, no tutorial.</summary>
    private void StartMain(string stats = null)
    {
        // This skips the menu, so no class or tutorial choice is made. The one second lets the
        // scene's objects be found.
        Start(stats);
        SceneManager.LoadScene("Main");
        Engine.Advance(1);
    }

    private static bool OnScreen(Transform root)
    {
        return Find<SceneTransition>().IsTransformRootFocus(root);
    }

    /// <summary>Steam keeps its stats between sessions; each test starts from an empty account.</summary>
    private static void ClearSteam()
    {
        foreach (string field in new[] { "stats", "achievements" })
        {
            // Reaches the private static stores of SteamUserStats and calls their Clear by name,
            // so values left by an earlier test cannot satisfy this test's checks.
            object store = typeof(SteamUserStats).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            store.GetType().GetMethod("Clear").Invoke(store, null);
        }
    }

    private static int SteamStat(string name)
    {
        SteamUserStats.GetStat(name, out int value);
        return value;
    }

    private static bool Achieved(string name)
    {
        SteamUserStats.GetAchievement(name, out bool achieved);
        return achieved;
    }

    /// <summary>Clips are art: the test gives the sound manager one-second clips under these names, as its inspector list would.</summary>
    private static void GiveClips(params string[] names)
    {
        // Sound is a private nested type, so it is created with Activator, filled through its name
        // and clips fields and added to the private sounds list.
        Type soundType = typeof(SoundManager).GetNestedType("Sound", BindingFlags.NonPublic);
        IList sounds = (IList)SceneKit.Get(SoundManager.Instance, "sounds");
        foreach (string name in names)
        {
            object sound = Activator.CreateInstance(soundType);
            soundType.GetField("name").SetValue(sound, name);
            soundType.GetField("clips").SetValue(sound, new[] { new AudioClip { name = name, length = 1f } });
            sounds.Add(sound);
        }
    }

    private static AudioSource[] Playing(string clip)
    {
        // Lists the sound manager's own AudioSources that are playing that clip; Single on the
        // result shows that a sound did not stack.
        return SoundManager.Instance.GetComponents<AudioSource>().Where(s => s.isPlaying && s.clip.name == clip).ToArray();
    }

    // Defeat

    [Fact]
    public void GivingUpShowsTheXPAndTheRunSummaryThenTheMenuButtonGoesBackWithTheSavesWritten()
    {
        Start();
        Run(toMap);
        Run(solve);
        Run(giveUp);
        // The 13 s let the defeat sequence reach the XP screen, and the further 3 s reach the
        // summary.
        Run("wait 13");
        Assert.True(OnScreen(Find<SceneTransition>().xpScreenRoot));
        Assert.Contains("subLevelText: 62/1000", Shell.Screen());

        Run("wait 3");
        string screen = Shell.Screen();
        Assert.Contains("classText: Class : <color=#ffa057>Soldier</color>", screen);
        // Level 1 with 62 XP gained stays under 1000, so the text shows no level-up arrow.
        Assert.Contains("classXPText: Lvl<color=#c68c76>1</color> (+<color=#c68c76>62</color> XP)", screen);
        Assert.Contains("difficultyText: Difficulty <color=#c68c76>2</color> : <color=#e93f59>Failure</color>", screen);
        Assert.Contains("floorText: Completed floors : <color=#c68c76>0</color>/4", screen);
        Assert.Matches("durationText: Game duration : <color=#c68c76>0'[0-9]+\"</color>", screen);
        Assert.Contains("CompletedCount: 1x", screen);
        // The class save already holds the XP and the game count while the summary shows. The
        // global stats are checked after leaving to the menu.
        Assert.Contains("\"xpAmount\":62", Saved("Soldier"));
        Assert.Contains("\"gamePlayedCount\":1", Saved("Soldier"));

        Run("click MenuButton", "wait 2");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        string stats = Saved("GlobalStats");
        Assert.Contains("\"gamePlayedCount\":1", stats);
        Assert.Contains("\"failedGameCount\":1", stats);
        Assert.Contains("\"completedPuzzleCount\":1", stats);
    }

    [Fact]
    public void ZeroHPEndsTheRunAndXPPastAThousandGivesTheNextLevelWithItsRewardAndABetterFloorIsSaved()
    {
        // 950 saved XP plus the 100 given makes 1050: one level up to 2 with 50 carried over, as
        // the level text and the save show.
        SaveClass("{\"level\":1,\"xpAmount\":950}");
        StartMain();
        Find<Main>().AddXPToGive(100);
        // One floor change puts the run on floor 2, which later raises the saved best floor from
        // 1.
        Find<FloorDock>().ChangeFloor();
        Find<HPDock>().AddHP(-1000);
        // A single step is enough for zero HP to register as the end of the game.
        Engine.Step();
        Assert.True(Find<Main>().IsGameEnd());

        Engine.Advance(12.7f);
        string screen = Shell.Screen();
        Assert.Contains("levelText: Level 2", screen);
        Assert.Contains("subLevelText: 50/1000", screen);
        // The ring mask's fill is compared to four decimal places.
        Assert.Equal(0.07f + 1.05f * 0.0475f, ((UnityEngine.UI.Image)SceneKit.Get(Find<ClassLevel>(), "progressMask")).fillAmount, 4);
        // The level 2 reward (+5 HP) is reached; level 3's (+30 s) stays dimmed.
        Transform level2 = Shell.Find("RewardPos_Lvl2").transform;
        Assert.Equal("+ 5 HP", level2.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(Color.white, level2.GetComponentInChildren<TMP_Text>().color);
        Assert.NotEqual(Color.white, Shell.Find("RewardPos_Lvl3").GetComponentInChildren<TMP_Text>().color);
        Assert.Contains("\"xpAmount\":50,\"level\":2", Saved("Soldier"));

        Engine.Advance(3);
        Assert.Contains("classXPText: Lvl<color=#c68c76>1</color> -> Lvl<color=#c68c76>2</color> (+<color=#c68c76>100</color> XP)", Shell.Screen());
        // The run reached floor 2: the best floor rises from 1.
        Assert.Contains("\"maxFloorReach\":2", Saved("GlobalStats"));
    }

    [Fact]
    public void ClassXPRollsOverEachThousandAndStopsAtLevelTwenty()
    {
        Start();
        ClassSO soldier = Resources.Load<ClassSO>("ClassSO/Soldier");
        soldier.LoadJSON();
        // 800 then 1500 makes 2300 XP: two thousands roll over, taking level 1 to 3 and leaving
        // 300.
        soldier.AddXP(800);
        soldier.AddXP(1500);
        Assert.Equal(3, soldier.GetLevel());
        Assert.Equal(300, soldier.GetXP());

        // 30000 more would pass level twenty, but the level stops there and IsXPMax reports the
        // cap.
        soldier.AddXP(30000);
        Assert.Equal(20, soldier.GetLevel());
        Assert.True(soldier.IsXPMax());
    }

    [Fact]
    public void ClassAtLevelTwentySkipsTheXPRingAndAWonRunCountsASuccess()
    {
        SaveClass("{\"level\":20}");
        // A best floor of 3 is seeded so that a run ending on floor 1 shows the best floor is
        // kept.
        StartMain("{\"maxFloorReach\":3}");
        // The run is marked as a success before zero HP ends it, so the summary says Success and
        // successGameCount becomes 1.
        Find<DifficultyManager>().SetSuccess();
        Find<HPDock>().AddHP(-1000);
        bool xpShown = false;
        // Sixteen one-second steps cover the whole end sequence, and the XP screen must not take
        // focus in any of them.
        for (int i = 0; i < 16; i++)
        {
            Engine.Advance(1);
            xpShown |= OnScreen(Find<SceneTransition>().xpScreenRoot);
        }
        Assert.False(xpShown);
        // The level rewards hold no artifact that the demo locks.
        Assert.Equal(6, Find<ArtifactManager>().GetArtifactObtainedList().Count);
        Assert.All(Find<ArtifactManager>().GetArtifactObtainedList(), a => Assert.True(a.GetArtifactSO().CanUnlock(Find<Main>().globalStatsSO)));
        Assert.Contains("classXPText: Lvl<color=#c68c76>20</color> (Max)", Shell.Screen());
        Assert.Contains("difficultyText: Difficulty <color=#c68c76>0</color> : <color=#4b7c52>Success</color>", Shell.Screen());
        Assert.Contains("\"gamePlayedCount\":1", Saved("Soldier"));
        // The run ended on floor 1: the best floor stays 3.
        Assert.Contains("\"maxFloorReach\":3", Saved("GlobalStats"));
        Assert.Equal(1, Find<Main>().globalStatsSO.stats.successGameCount);
        // The single success recorded is enough for the Miser class to unlock.
        Assert.True(Resources.Load<ClassSO>("ClassSO/Miser").CanUnlock(Find<Main>().globalStatsSO));
    }

    [Fact]
    public void SolvedPuzzlesAreCountedInOneRowPerDifficulty()
    {
        StartMain();
        DefeatStats defeatStats = Find<DefeatStats>();
        NodeMap nodeMap = Find<NodeMap>();
        // Difficulties 2, 0, 2 give one row each for difficulties 0 to 2: "1x" for 0, empty for 1
        // with no puzzle, and "2x" for 2.
        foreach (int difficulty in new[] { 2, 0, 2 })
        {
            defeatStats.AddDefeatPuzzleWithTime(nodeMap.GetPuzzleMNSOWithDifficulty(difficulty));
        }
        Find<HPDock>().AddHP(-1000);
        Engine.Advance(15);
        // GetComponentsInChildren returns the texts in hierarchy order, which is the difficulty
        // order.
        Transform container = (Transform)SceneKit.Get(Find<DefeatStats>(), "puzzleCompletedContainer");
        string[] rows = container.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        Assert.Equal(new[] { "1x", "", "2x" }, rows);
    }

    // Progress

    [Fact]
    public void AMistakeUnlocksAnArtifactWithAPopupAndTheNextStartLoadsTheCountedStats()
    {
        // Two games played: the tutorial is off by default.
        Start("{\"gamePlayedCount\":2,\"loseHPCount\":97}");
        // There is no tutorial toggle click here, since two saved games leave the tutorial off.
        // The first start raises the Shield's first-discovery popup.
        Run("click PlayButton", "wait 2", "click StartButton", "wait 2");
        Assert.Contains("PopupTitle: First discovery", Shell.Screen());
        Assert.Contains("PopupDescription: Shield", Shell.Screen());

        // Cell 0,0 is empty in row 0 ".###.", so this click is a mistake. It takes loseHPCount
        // from the saved 97 to 101, past Scepter of Blood's 100.
        Run("wait 8", "click Puzzle0_0_0", "wait 2", "click cell:0,0");
        Run(solve.Skip(2).ToArray());
        Assert.Contains("PopupTitle: Unlocked : Scepter of Blood", Shell.Screen());
        Assert.Contains("PopupDescription: Lose 100 HP. 101/100 (101%)", Shell.Screen());
        Run(giveUp);
        Run("wait 16", "click MenuButton", "wait 2");

        // A second Start reloads from disk, so the counters below come from the saved file: three
        // games, 101 HP lost and one puzzle.
        Start();
        Run("click CollectionButton", "wait 1");
        Assert.Contains("FoundCount: 1/56 found", Shell.Screen());
        Run("click CollectionBackButton", "wait 1", "click PlayButton", "wait 1", "click NextClassButton");
        // With three games played the Archer can be chosen and shows no requirement.
        Assert.Contains("ClassName: Archer", Shell.Screen());
        Assert.DoesNotContain("RequirementText", Shell.Screen());
        GlobalStatsSO stats = Resources.Load<GlobalStatsSO>("GlobalStatsSO/GlobalStats");
        Assert.Equal(3, stats.stats.gamePlayedCount);
        Assert.Equal(101, stats.stats.loseHPCount);
        Assert.Equal(1, stats.stats.completedPuzzleCount);
        Assert.True(stats.GetArtifactCE_Entry(Resources.Load<ArtifactSO>("ArtifactSO/Finished/ScepterOfBlood")).isNewInCollection);
    }

    [Fact]
    public void AMetConditionUnlocksEachAssetNamingItOnceAndTheirPopupsShowOneAtATime()
    {
        StartMain();
        GlobalStatsSO stats = Find<Main>().globalStatsSO;
        // This build is the demo: the full game's artifact is not unlocked at the start.
        Assert.False(stats.GetArtifactCE_Entry(Resources.Load<ArtifactSO>("ArtifactSO/Finished/CrossSword"))?.isUnlocked ?? false);

        // Spending 300 gold unlocks the Merchant Book and the Mystery Box; spending more unlocks nothing again.
        Find<InventoryDock>().AddMoney(-300);
        // The extra 10 spent must not raise another pair of popups, so the count of unlock popups
        // stays 2.
        Find<InventoryDock>().AddMoney(-10);
        Assert.True(stats.GetArtifactCE_Entry(Resources.Load<ArtifactSO>("ArtifactSO/Finished/MerchantBook")).isNewInCollection);
        Assert.True(stats.GetItemCE_Entry(Resources.Load<ItemSO>("ItemSO/Finished/MysteryBox")).isNewInCollection);
        Assert.Equal(2, UnityEngine.Object.FindObjectsByType<UnlockPopup>(FindObjectsSortMode.None).Count(p => p.GetComponentInChildren<TMP_Text>().text.StartsWith("Unlocked")));

        // The shield's first-discovery popup is shown first; the others wait their turn, in order.
        Engine.Advance(4.5f);
        // The two unlock popups wait at x 14 and 17. After another 5 s the Mystery Box has moved
        // to 14, the place the Merchant Book held.
        Assert.Equal(14f, PopupX("Unlocked : Merchant Book"));
        Assert.Equal(17f, PopupX("Unlocked : Mystery Box"));
        Engine.Advance(5);
        Assert.Equal(14f, PopupX("Unlocked : Mystery Box"));
    }

    [Fact]
    public void APopupClosedByHandAndReusedDoesNotKeepItsOldTimer()
    {
        StartMain();
        UnlockPopupManager popups = Find<UnlockPopupManager>();
        // A null icon and an empty description are enough for a popup whose title the test can
        // match.
        popups.CreatePopup(null, "First", "");
        UnlockPopup first = UnityEngine.Object.FindObjectsByType<UnlockPopup>(FindObjectsSortMode.None).Single(p => p.GetComponentInChildren<TMP_Text>().text == "First");
        // Waits until the popup reports that it is showing, then lets its auto-close timer run for
        // half a second before closing it by hand.
        while (!(bool)SceneKit.Get(first, "isShowing"))
        {
            Engine.Advance(0.1f);
        }
        Engine.Advance(0.5f);
        first.ClosePopup();
        Engine.Advance(0.6f);
        // Keeps creating popups until the pool hands the closed one back with a new title. The
        // reused popup's fill must start again from 0, not from where its old timer stopped.
        while (((TMP_Text)SceneKit.Get(first, "titleText")).text == "First")
        {
            popups.CreatePopup(null, "Again", "");
        }
        Engine.Step();
        Assert.Equal(0f, ((UnityEngine.UI.Image)SceneKit.Get(first, "autoCloseFill")).fillAmount);
    }

    private static float PopupX(string title)
    {
        // Single throws unless exactly one popup has this title, so duplicate popups fail the
        // lookup.
        UnlockPopup popup = UnityEngine.Object.FindObjectsByType<UnlockPopup>(FindObjectsSortMode.None).Single(p => p.GetComponentInChildren<TMP_Text>().text == title);
        return ((RectTransform)popup.transform).anchoredPosition.x;
    }

    [Fact]
    public void EachConditionKindIsMetWhenItsCounterReachesTheRequirementAndShowsItsProgress()
    {
        GlobalStatsSO stats = Resources.Load<GlobalStatsSO>("GlobalStatsSO/GlobalStats");
        (string asset, string counter, int required, int offset)[] kinds =
        {
            ("CollectGoldCells10", "collectedGoldCellCount", 10, 0), ("CompleteDifficulty1", "maxDifficultyCompleted", 1, 0),
            ("CompleteFloor3", "maxFloorReach", 3, 1), ("CompleteFloors5", "completedFloorCount", 5, 0),
            ("CompletePuzzles10", "completedPuzzleCount", 10, 0), ("FillCells500", "completedCellCount", 500, 0),
            ("GainGold500", "goldGained", 500, 0), ("LoseHP100", "loseHPCount", 100, 0), ("PerfectPuzzles5", "perfectPuzzleCount", 5, 0),
            ("PlayGames3", "gamePlayedCount", 3, 0), ("SpendGold300", "loseGoldCount", 300, 0), ("ThrowItems5", "thrownInTrashItemCount", 5, 0),
            ("UseItems10", "usedItemCount", 10, 0), ("WinGame1", "successGameCount", 1, 0),
        };
        // Each tuple names a condition asset, the GlobalStatsData field it reads, its target, and
        // an offset added to the counter.
        foreach ((string asset, string counter, int required, int offset) in kinds)
        {
            UnlockCondition condition = Resources.Load<UnlockCondition>("UnlockCondition/" + asset);
            FieldInfo field = typeof(GlobalStatsData).GetField(counter);
            // The stats are fresh on each pass, so only the counter under test is set.
            stats.stats = new GlobalStatsData();
            // Convert.ChangeType fits the number to the field's type, since the counters are not
            // all int (loseGoldCount is long).
            field.SetValue(stats.stats, Convert.ChangeType(required - 1 + offset, field.FieldType));
            Assert.False(condition.IsMet(stats), asset);
            Assert.True(condition.GetFillAmount() < 1f, asset);
            // The progress shown is the counter minus the offset. For CompleteFloor3 the counter
            // is 3 and shows "2/3 (67%)", RoundToInt of 66.67. LoseHP100 at 99 shows "99/100
            // (99%)".
            Assert.Contains((required - 1) + "/" + required + " (" + Mathf.RoundToInt((required - 1) * 100f / required) + "%)", condition.GetDescription());

            // At required plus offset the condition holds and the fill is exactly 1.
            field.SetValue(stats.stats, Convert.ChangeType(required + offset, field.FieldType));
            Assert.True(condition.IsMet(stats), asset);
            Assert.Equal(1f, condition.GetFillAmount());
        }
    }

    [Fact]
    public void StatsWithoutASaveStartFreshAndOnlyAFirstDiscoveryCountsAsNew()
    {
        GlobalStatsSO stats = Resources.Load<GlobalStatsSO>("GlobalStatsSO/GlobalStats");
        // With no save the load starts from defaults and writes the file, which the next
        // assertions read back.
        stats.LoadJSON();
        Assert.Equal(1, stats.stats.maxFloorReach);
        Assert.Equal(-1, stats.stats.maxDifficultyCompleted);
        Assert.Contains("\"maxFloorReach\":1", Saved("GlobalStats"));

        ArtifactSO banner = Resources.Load<ArtifactSO>("ArtifactSO/Finished/Banner");
        // IncrementArtifactCE returns true only for a first discovery: the second call counts to 2
        // but returns false.
        Assert.True(stats.IncrementArtifactCE(banner));
        Assert.False(stats.IncrementArtifactCE(banner));
        CountSOEntry entry = stats.GetArtifactCE_Entry(banner);
        Assert.Equal(2, entry.count);
        Assert.True(entry.isUnlocked);
        Assert.False(entry.isNewInCollection);

        // Found before its condition is met: counted, but locked until the condition holds.
        ArtifactSO scepter = Resources.Load<ArtifactSO>("ArtifactSO/Finished/ScepterOfBlood");
        Assert.True(stats.IncrementArtifactCE(scepter));
        Assert.False(stats.GetArtifactCE_Entry(scepter).isUnlocked);
        // Reaching 100 HP lost and rechecking the conditions unlocks the scepter and marks it new.
        stats.stats.loseHPCount = 100;
        stats.CheckAllUnlockConditions(false);
        Assert.True(stats.GetArtifactCE_Entry(scepter).isUnlocked);
        Assert.True(stats.GetArtifactCE_Entry(scepter).isNewInCollection);
    }

    // Steam

    [Fact]
    public void TheMenuSendsTheAchievementsOfTheUnlockedClassesToSteam()
    {
        ClearSteam();
        // Three games played unlock the Archer but not the Vampire, and opening the class choice
        // sends the achievements.
        Start("{\"gamePlayedCount\":3}");
        Run("click PlayButton", "wait 1");
        Assert.True(Achieved("ACH_UnlockSoldierClass"));
        Assert.True(Achieved("ACH_UnlockArcherClass"));
        Assert.False(Achieved("ACH_UnlockVampireClass"));
    }

    [Fact]
    public void SteamCountsAddUpAndABestFloorIsNotLoweredByALaterRun()
    {
        ClearSteam();
        StartMain();
        // Gains of 20 and 5 add up to 25 on GOLD_GAINED, and the two floor changes set the best
        // floor to 2.
        Find<InventoryDock>().AddMoney(20, false);
        Find<InventoryDock>().AddMoney(5, false);
        Find<FloorDock>().ChangeFloor();
        Find<FloorDock>().ChangeFloor();
        Assert.Equal(25, SteamStat("GOLD_GAINED"));
        Assert.Equal(2, SteamStat("BEST_FLOOR_COMPLETED"));

        // A new run makes one floor change, giving 1. That is lower than the stored 2, which
        // stays.
        StartMain();
        Find<FloorDock>().ChangeFloor();
        Assert.Equal(2, SteamStat("BEST_FLOOR_COMPLETED"));
    }

    // Sound

    [Fact]
    public void SoundsPlayByNameWithoutStackingAndAnUnknownNamePlaysNothing()
    {
        Start();
        Run(toMap);
        // The map asked for its music, "Map", which has no clip.
        Assert.DoesNotContain(SoundManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying);

        GiveClips("Puzzle", "Hurt");
        Run("click Puzzle0_0_0", "wait 2");
        Assert.Single(Playing("Puzzle"));
        // Both cells are empty in row 0, so both clicks are mistakes, yet only one Hurt source
        // plays.
        Run("click cell:0,0", "click cell:4,0");
        Assert.Single(Playing("Hurt"));
        // The game's sounds go out through the mixer groups whose volumes the settings set, as the menu's do.
        Assert.Equal("SFX", Playing("Hurt")[0].outputAudioMixerGroup.name);
        Assert.Equal("Music", Playing("Puzzle")[0].outputAudioMixerGroup.name);
        // The music and one hurt sound: the other sounds the clicks asked for have no clip.
        Assert.Equal(2, SoundManager.Instance.GetComponents<AudioSource>().Length);
    }

    [Fact]
    public void TheLowHPAlertStopsAfterFourSecondsUnlessContinuousStopsWhenHealedAndComesBack()
    {
        StartMain();
        GiveClips("HP_Alert");
        // 10 HP is inside the low HP zone, and two steps start the alert.
        Find<HPDock>().SetHP(10, true);
        Engine.Step(2);
        Assert.Single(Playing("HP_Alert"));
        // Healed out of the zone and back within the 4 s: the new entry gets 4 s of its own.
        Find<HPDock>().AddHP(30);
        Engine.Advance(1);
        // The second entry comes 1 s after the first. 3.5 s later the first entry's 4 s have
        // passed, yet the alert still plays. After 1 s more the new entry's 4 s are over and it
        // stops.
        Find<HPDock>().SetHP(10, true);
        Engine.Advance(3.5f);
        Assert.Single(Playing("HP_Alert"));
        Engine.Advance(1);
        Assert.Empty(Playing("HP_Alert"));

        // Setting continousLowSound in the cloud settings, which the next StartMain reads, keeps
        // the alert going past 4 s.
        File.WriteAllText(Path.Combine(saveFolder, "Settings_Cloud.json"), "{\"sfxVolume\":100,\"musicVolume\":100,\"continousLowSound\":true,\"localeCode\":\"\"}");
        StartMain();
        GiveClips("HP_Alert");
        Find<HPDock>().SetHP(10, true);
        Engine.Advance(5);
        Assert.Single(Playing("HP_Alert"));
        Find<HPDock>().AddHP(30);
        Engine.Advance(1);
        // Healing to 40 HP stops even the continuous alert.
        Assert.Empty(Playing("HP_Alert"));
        // Falling to a quarter again starts the alert again.
        Find<HPDock>().SetHP(9, true);
        Engine.Advance(1);
        Assert.Single(Playing("HP_Alert"));
    }
}
