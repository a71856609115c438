/*
 * Drives the menu scene through the shell's typed commands (click, hover, wait, frames) and checks
 * the resulting screen text, active scene, save files and engine values. Each test writes any
 * saves it needs into saveFolder before Shell.Start, so the menu loads them when it starts. A
 * later Shell.Start stands for a fresh launch that must read back what the earlier session saved.
 * Screen() and List() give text snapshots matched by substring, and an empty List result means the
 * named object is not shown.
 */
using System;
using System.Globalization;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu's jobs, played from the start program's typed commands.</summary>
public class MenuTests : EngineTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty buffer.
    /// </summary>
    private readonly StringWriter output = new StringWriter();

    public MenuTests()
    {
        // Points shell at this test's buffer rather than the console.
        shell = new Shell(output);
    }

    /// <summary>A global stats save left by earlier games.</summary>
    private void SaveStats(string json)
    {
        // Must be written before Shell.Start for the menu to read it on that start.
        File.WriteAllText(Path.Combine(saveFolder, "GlobalStats.json"), json);
    }

    [Fact]
    public void LockedClassShowsItsConditionAndLockedDifficultyDoesNotStart()
    {
        // With no saves, nothing counts as played: the second class shows its rule at 0 of 3 games
        // and offers no start button.
        Shell.Start(saveFolder);
        Run("click PlayButton", "wait 1", "click NextClassButton");
        Assert.Contains("ClassName: Archer", Shell.Screen());
        Assert.Contains("RequirementText: Play 3 games. 0/3 (0%)", Shell.Screen());
        Assert.Equal("", Shell.List("StartButton"));

        // Going back to the unlocked class leaves the locked difficulty as the only thing that can
        // refuse the start, so the message appears and the scene stays Menu.
        Run("click PreviousClassButton", "click NextDifficultyButton", "click StartButton", "frames 3");
        Assert.Contains("Complete difficulty 2 to unlock.", Shell.Screen());
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartedRunTakesTheChosenClassDifficultyAndTutorial()
    {
        // Three played games meet the requirement shown in the previous test, so the second class
        // can start.
        SaveStats("{\"gamePlayedCount\":3}");
        Shell.Start(saveFolder);
        Run("click PlayButton", "wait 1", "click NextClassButton", "wait 1");
        Assert.Contains("BaseHPText: HP: 40/40", Shell.Screen());
        Assert.Contains("BaseTimeText: Time: 4 min 30s", Shell.Screen());
        Assert.Contains("StartingArtifacts/Sif Bow", Shell.List("StartingArtifacts"));

        // The difficulty ends at index 1 after this click, as checked below; "frames 3" gives the
        // scene load time before the active scene is read.
        Run("click PreviousDifficultyButton", "click TutorialToggle", "click StartButton", "frames 3");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Main main = UnityEngine.Object.FindFirstObjectByType<Main>();
        Assert.Equal("Archer", main.GetClassSO().name);
        Assert.Equal(1, UnityEngine.Object.FindFirstObjectByType<DifficultyManager>().GetDifficultyIndex());
        Assert.True(main.GetTutorialBool());
    }

    [Fact]
    public void CollectionBrowsesPagesAndCategories()
    {
        Shell.Start(saveFolder);
        // One page turn slides the grid to x = -156, the width of one page; switching category
        // below puts it back at 0.
        Run("click CollectionButton", "wait 1", "click NextPageButton", "wait 1");
        Assert.Equal(-156, ((RectTransform)Shell.Find("GridMask/Grid").transform).anchoredPosition.x);

        // Quotes keep a name with a space as one argument to hover; with no saves the item shows a
        // placeholder name and the category counts 0 found.
        Run("click NextCategoryButton", "wait 1", "hover \"Blood Octopus\"", "wait 1");
        Assert.Contains("CategoryText: Items", Shell.Screen());
        Assert.Contains("FoundCount: 0/20 found", Shell.Screen());
        Assert.Contains("InfoName: Not found yet", Shell.Screen());
        Assert.Equal(0, ((RectTransform)Shell.Find("GridMask/Grid").transform).anchoredPosition.x);
    }

    [Fact]
    public void CollectionCountsFoundEntriesAndShowsUnlockProgress()
    {
        // One artifact seen and four items used: the found count becomes 1, and the Rusty
        // Pickaxe's 10-use rule reads 4/10, so its lock fill is 4 / 10 = 0.4.
        SaveStats("{\"usedItemCount\":4,\"artifactsCE\":[{\"itemID\":\"Apple\",\"count\":1}]}");
        Shell.Start(saveFolder);
        Run("click CollectionButton", "wait 1", "hover Apple", "wait 1");
        Assert.Contains("FoundCount: 1/56 found", Shell.Screen());
        Assert.Contains("InfoName: Apple", Shell.Screen());

        Run("hover \"Rusty Pickaxe\"", "wait 1");
        Assert.Contains("InfoDescription: Use 10 items. 4/10 (40%)", Shell.Screen());
        // The last argument compares to 3 decimal places.
        Assert.Equal(0.4f, Shell.Find("Rusty Pickaxe/Lock(Clone)/LockFill").GetComponent<Image>().fillAmount, 3);
    }

    [Fact]
    public void CollectionPagesLieOnScreenOneSlideApartAndValuesAreColoured()
    {
        // A found FireWand shows its description, whose values are wrapped in a colour tag.
        SaveStats("{\"artifactsCE\":[{\"itemID\":\"FireWand\",\"count\":1}]}");
        Shell.Start(saveFolder);
        Run("click CollectionButton", "wait 1", "hover FireWand", "wait 1");
        Assert.Contains("Every <color=#FFCC33>", Shell.Screen());
        Transform grid = Shell.Find("GridMask/Grid").transform;
        // Entry 17 ends the first page's third row; entry 18 starts the next page, one slide (156) right of entry 0.
        Assert.True(StaticUIMethods.IsOnScreen(grid.GetChild(0).gameObject));
        Assert.Equal(grid.GetChild(5).position.y - 52, grid.GetChild(17).position.y);
        Assert.Equal(grid.GetChild(0).position + new Vector3(156, 0), grid.GetChild(18).position);
    }

    [Fact]
    public void VolumeAndLowHPSoundAreSetAndBackOnTheNextStart()
    {
        Shell.Start(saveFolder);
        // The click lands at 0.4 along the slider, which the text shows as 60%; the mixer's
        // mainVolume holds that fraction in decibels, 20 × log10(0.6) ≈ -4.437 dB.
        Run("click SettingsButton", "wait 1", "click MusicSlider@0.4", "click LowHPSoundToggle");
        Assert.Contains("MusicVolumeText: 60%", Shell.Screen());
        AudioSettingsManager audio = UnityEngine.Object.FindFirstObjectByType<AudioSettingsManager>();
        ((AudioMixer)SceneKit.Get(audio, "musicMasterMixer")).GetFloat("mainVolume", out float db);
        Assert.Equal(20 * Math.Log10(0.6), db, 3);

        // A fresh start must load the saved volume and toggle rather than the defaults.
        Shell.Start(saveFolder);
        Run("click SettingsButton", "wait 1");
        Assert.Contains("MusicVolumeText: 60%", Shell.Screen());
        Assert.Contains("LowHPSoundToggle: on", Shell.Screen());
    }

    [Fact]
    public void ResolutionRevertsUnlessConfirmed()
    {
        Shell.Start(saveFolder);
        // A pick applies at once, but without confirmation the 6-second wait brings the width back
        // to 1920 and the label back to the confirmed size.
        Run("click SettingsButton", "wait 1", "click ResolutionDropdown", "click \"Item 1: 1600x900\"");
        Assert.Equal(1600, UnityEngine.Screen.width);
        Run("wait 6");
        Assert.Equal(1920, UnityEngine.Screen.width);
        Assert.Contains("ResolutionLabel: 1920x1080", Shell.Screen());
        // A second pick while one waits: Revert goes back to the confirmed size, and picking that size again still times out.
        Run("click ResolutionDropdown", "click \"Item 1: 1600x900\"", "click ResolutionDropdown", "click \"Item 0: 1280x720\"", "click RevertResolutionButton");
        Assert.Equal(1920, UnityEngine.Screen.width);
        // Clicking the confirmed size again does not end the pending wait, so after it no confirm
        // button is shown and the width is still 1920.
        Run("click ResolutionDropdown", "click \"Item 1: 1600x900\"", "click ResolutionDropdown", "click \"Item 2: 1920x1080\"", "wait 6");
        Assert.Equal("", Shell.List("ConfirmResolutionButton"));
        Assert.Equal(1920, UnityEngine.Screen.width);

        // Confirming keeps 1600 past the timeout and saves it, so the next start's label shows it.
        Run("click ResolutionDropdown", "click \"Item 1: 1600x900\"", "click ConfirmResolutionButton", "wait 6");
        Assert.Equal(1600, UnityEngine.Screen.width);
        Shell.Start(saveFolder);
        Run("click SettingsButton", "wait 1");
        Assert.Contains("ResolutionLabel: 1600x900", Shell.Screen());

        // A size saved on another monitor, missing from the list, comes back too.
        File.WriteAllText(Path.Combine(saveFolder, "Settings_Local.json"), "{\"resolution\":{\"x\":1366,\"y\":768},\"fullscreen\":true}");
        Shell.Start(saveFolder);
        Run("click SettingsButton", "wait 1");
        Assert.Equal(1366, UnityEngine.Screen.width);
        Assert.Contains("ResolutionLabel: 1366x768", Shell.Screen());
    }

    [Fact]
    public void AtASmallerResolutionTheRightOfTheScreenIsStillOnScreen()
    {
        Shell.Start(saveFolder);
        // Confirms 1280x720 before entering play, so the class panel is laid out at the smaller
        // size when its level text is checked.
        Run("click SettingsButton", "wait 1", "click ResolutionDropdown", "click \"Item 0: 1280x720\"", "click ConfirmResolutionButton",
            "click SettingsBackButton", "wait 1", "click PlayButton", "wait 1");
        // The class level stands at x=1600 of the 1920x1080 layout.
        Assert.Contains("LevelText: Level 1", Shell.Screen());
    }

    [Fact]
    public void FrenchChangesTheTextsNowAndOnTheNextStart()
    {
        Shell.Start(saveFolder);
        // Item 1 of the language list is French; the category text is checked now, and the class
        // name after a restart, to show the choice is saved.
        Run("click SettingsButton", "wait 1", "click LanguageDropdown", "click \"Item 1: Français\"", "click SettingsBackButton", "wait 1",
            "click CollectionButton", "wait 1", "click NextCategoryButton", "wait 1");
        Assert.Contains("CategoryText: Objets", Shell.Screen());

        Shell.Start(saveFolder);
        Run("click PlayButton", "wait 1");
        Assert.Contains("ClassName: Soldat", Shell.Screen());
    }

    [Fact]
    public void ConfirmedResetClearsTheSavesAndReloadsTheMenu()
    {
        // A nonzero count is saved first, so the reset file showing 0 and the requirement back at
        // 0/3 prove the saves were cleared.
        SaveStats("{\"gamePlayedCount\":3}");
        Shell.Start(saveFolder);
        // Kept to show the reset reloaded the scene: Unity's overloaded == makes a destroyed
        // object compare equal to null.
        GameObject oldHome = Shell.Find("Home");
        Run("click SettingsButton", "wait 1", "click ResetSaveToggle", "click ConfirmResetButton", "wait 1");
        Assert.Contains("\"gamePlayedCount\":0", File.ReadAllText(Path.Combine(saveFolder, "GlobalStats.json")));
        Assert.True(oldHome == null);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);

        Run("click PlayButton", "wait 1", "click NextClassButton");
        Assert.Contains("RequirementText: Play 3 games. 0/3 (0%)", Shell.Screen());
    }

    [Fact]
    public void HomeShowsVersionAndTimeAndLinkGoesToTheBrowser()
    {
        Shell.Start(saveFolder);
        Assert.Contains("VersionText: Demo 1.0.0", Shell.Screen());
        // Reads the private hourText field and parses it in the current culture; the shown time
        // must be within a minute of now.
        string hour = ((TMPro.TMP_Text)SceneKit.Get(UnityEngine.Object.FindFirstObjectByType<HourDock>(), "hourText")).text;
        Assert.True(Math.Abs((DateTime.Now - DateTime.Parse(hour, CultureInfo.CurrentCulture)).TotalMinutes) < 1);

        // The link is opened by writing a line to Console.Out, so the test captures it and
        // restores the console in finally even if the click throws.
        TextWriter console = Console.Out;
        StringWriter browser = new StringWriter();
        Console.SetOut(browser);
        try
        {
            Run("click LinkButton");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal("[browser] https://example.com/nonogram-roguelike", browser.ToString().Trim());
    }
}
