using System.Collections.Generic;
using System.IO;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Gamepad play: the control scheme, navigation, actions on the focused object, the inverted screen.</summary>
public class GamepadTests : EngineTest
{
    private static string Focus()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        return selected == null ? null : selected.name;
    }

    private static Vector2 CursorPosition()
    {
        return Object.FindFirstObjectByType<NavigationCursor>().transform.position;
    }

    /// <summary>The first puzzle of the map, opened with the pad, focus moved to the bottom left cell of its grid.</summary>
    private void GamepadToPuzzle()
    {
        StartMainScene();
        Run("gamepad", "wait 5", "action Submit", "wait 5", "move down", "move down", "move down", "move down");
        Assert.Equal("Button_0_4", Focus());
    }

    [Fact]
    public void GamepadModeTurnsOnAndOffWithTheSchemeWithItsHintsGlyphsAndSelectedLook()
    {
        StartMainScene();
        Run("click Puzzle0_0_0", "wait 2");
        GameObject hint = Shell.Find("PauseButton").transform.Find("GamepadHint").gameObject;
        ControllerImageSwap glyph = Object.FindFirstObjectByType<ControllerImageSwap>();
        Image glyphImage = glyph.GetComponent<Image>();
        Selectable cell = Shell.Find("cell:0,0").GetComponent<Selectable>();
        Assert.False(hint.activeSelf);
        Assert.Same(SceneKit.Get(glyph, "baseSprite"), glyphImage.sprite);
        Assert.Equal(Color.white, cell.colors.selectedColor);

        Run("gamepad");
        Assert.True(ManageOnlyController.IsControllerActive());
        Assert.False(Cursor.visible);
        Assert.True(hint.activeSelf);
        Assert.Same(SceneKit.Get(glyph, "controllerSprite"), glyphImage.sprite);
        Assert.Equal(new Color(1f, 0.9725491f, 0.3137255f, 1f), cell.colors.selectedColor);

        // Using the mouse switches back: the selection left by the pad is cleared.
        Run("wait 5");
        Assert.NotNull(Focus());
        Run("hover PauseButton");
        Assert.False(ManageOnlyController.IsControllerActive());
        Assert.True(Cursor.visible);
        Assert.Null(Focus());
        Assert.False(hint.activeSelf);
        Assert.Same(SceneKit.Get(glyph, "baseSprite"), glyphImage.sprite);
        Assert.Equal(Color.white, cell.colors.selectedColor);
    }

    [Fact]
    public void FocusGoesFromTheMenuThroughTheMapAndTheInventoryCasesIntoThePuzzleGrid()
    {
        Shell.Start(saveFolder);
        // Nothing is selected at first: the focus comes to the selectable nearest the corner.
        Run("gamepad", "wait 7");
        Assert.Equal("CollectionButton", Focus());
        Run("move up", "move up");
        Assert.Equal("PlayButton", Focus());
        Run("action Submit", "wait 4");
        Assert.Equal("StartButton", Focus());
        Run("move up", "action Submit", "move down");
        Assert.Equal("StartButton", Focus());
        Run("action Submit", "wait 15");
        Assert.False(Object.FindFirstObjectByType<Main>().GetTutorialBool());

        // The map: along the bottom row, on to the inventory cases, back through the map's redirect.
        Assert.Equal("Puzzle0_0_0", Focus());
        Run("move right", "move right");
        Assert.Equal("Case0", Focus());
        Run("move right");
        Assert.Equal("Case1", Focus());
        Run("move left", "move left");
        Assert.Equal("Puzzle0_0_0", Focus());

        // The puzzle coming in hands the focus to its grid's first cell at once, the cursor on it.
        Run("action Submit");
        Assert.Equal("Button_0_0", Focus());
        Run("wait 1", "move right", "move down");
        Assert.Equal("Button_1_1", Focus());
        Assert.Equal((Vector2)Shell.Find("cell:1,1").transform.position, CursorPosition());
    }

    [Fact]
    public void AGameStartedWithThePadLogsNoError()
    {
        StringWriter log = new StringWriter();
        TextWriter standardError = System.Console.Error;
        System.Console.SetError(log);
        Shell.Start(saveFolder);
        Run("gamepad", "wait 7", "move up", "move up", "action Submit", "wait 4", "action Submit", "wait 3");
        System.Console.SetError(standardError);
        Assert.NotNull(Object.FindFirstObjectByType<Main>());
        Assert.Equal("", log.ToString());
    }

    [Fact]
    public void SubmitXAndYActOnTheFocusedCellAsTheMouseButtonsDragsIncluded()
    {
        GamepadToPuzzle();
        // Solution rows: .###. / ##.## / ##### / ..#.. / .###.
        Run("move right", "hold Submit", "move right", "move right", "release Submit");
        Run("move up", "move left", "action Submit");
        Run("move left", "action X", "move left", "action Y", "wait 1");
        Assert.Contains("ox#..  1\n.###.  3\n", Shell.Screen());

        // A pressed button fires its button: Start pauses with Resume focused, over Home, and unpauses back to the grid.
        Run("action Start", "wait 1.5");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shell.Find("PauseDock").activeInHierarchy);
        Assert.Equal("ResumeButton", Focus());
        Run("move down");
        Assert.Equal("HomeButton", Focus());
        Run("action Start", "wait 0.5");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("Button_0_3", Focus());
    }

    [Fact]
    public void EverySettingIsChangedWithThePadAloneAndNoMoveLeavesTheScreen()
    {
        Shell.Start(saveFolder);
        Run("gamepad", "wait 7", "move up", "action Submit", "wait 3");
        // Entering, the focus comes to Back, at the corner below the column of controls.
        Assert.Equal("SettingsBackButton", Focus());
        AssertNoPadMoveLeavesTheScreen();
        // Left and right step a slider; Submit flips a toggle.
        Run("move up", "move up", "move up", "move up", "move up", "move up", "move up", "move left", "move left", "move down", "move right", "move down", "action Submit");
        string screen = Shell.Screen();
        Assert.Contains("SfxSlider: 70", screen);
        Assert.Contains("MusicSlider: 115", screen);
        Assert.Contains("LowHPSoundToggle: on", screen);

        // A resolution picked in the open list asks for confirmation: Revert, then picked again and confirmed.
        Run("move down", "action Submit", "wait 1");
        Assert.Equal("Item 2: 1920x1080", Focus());
        AssertNoPadMoveLeavesTheScreen();
        Run("move up", "action Submit", "wait 1");
        Assert.Equal("ConfirmResolutionButton", Focus());
        AssertNoPadMoveLeavesTheScreen();
        Run("move right", "action Submit", "wait 1");
        Assert.Contains("ResolutionLabel: 1920x1080", Shell.Screen());
        Run("action Submit", "wait 1", "move up", "action Submit", "wait 1", "action Submit", "wait 1", "move down", "action Submit");
        Assert.Contains("\"resolution\":{\"x\":1600,\"y\":900},\"fullscreen\":false", File.ReadAllText(Path.Combine(saveFolder, "Settings_Local.json")));

        // Cancel closes the language list as it was; Français picked, the language is saved.
        Run("move down", "action Submit", "wait 1", "move down", "action Cancel", "frames 1");
        Assert.Equal("LanguageDropdown", Focus());
        Assert.Equal("en", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        Run("action Submit", "wait 1", "move down", "action Submit", "wait 1");
        Assert.Contains("\"localeCode\":\"fr\"", File.ReadAllText(Path.Combine(saveFolder, "Settings_Cloud.json")));

        // The reset's confirm button shows right of its toggle; Back returns home.
        Run("move down", "action Submit", "move right");
        Assert.Equal("ConfirmResetButton", Focus());
        AssertNoPadMoveLeavesTheScreen();
        Run("move down", "action Submit", "wait 1");
        Assert.True(StaticUIMethods.IsOnScreen(Shell.Find("PlayButton")));
        Assert.False(StaticUIMethods.IsOnScreen(Shell.Find("SettingsBackButton")));
        AssertNoPadMoveLeavesTheScreen();
    }

    [Fact]
    public void TheClassSelectsControlsAndLevelRewardsAreReachedWithThePadAndNoMoveLeavesTheScreen()
    {
        File.WriteAllText(Path.Combine(saveFolder, "Soldier.json"), "{\"xpAmount\":0,\"level\":20,\"gamePlayedCount\":1,\"maxDifficultyUnlocked\":2,\"isLastDifficultyNew\":false,\"difficultyCompletedList\":[]}");
        Shell.Start(saveFolder);
        Run("gamepad", "wait 7", "move up", "move up", "action Submit", "wait 4");
        Assert.Equal("StartButton", Focus());
        AssertNoPadMoveLeavesTheScreen();
        // Up the column to the class arrows, right onto the level rewards' ring, along it, and down to the starting artifacts.
        Run("move up", "move up", "move up", "move right", "move right");
        Assert.Equal("Shield", Focus());
        Run("move right", "move left", "move down", "frames 2");
        Assert.Same(Shell.Find("StartingArtifacts").transform, EventSystem.current.currentSelectedGameObject.transform.parent);

        // A locked class hides the class's parts: moves toward them keep the focus.
        Run("move up", "move left", "action Submit", "wait 1", "move down", "move right");
        Assert.Contains("ClassName: Archer", Shell.Screen());
        Assert.Equal("NextClassButton", Focus());
        AssertNoPadMoveLeavesTheScreen();
    }

    [Fact]
    public void FocusInTheArtifactDockStaysInItsPageAndFollowsThePageArrows()
    {
        StartMainScene();
        string[] names = { "AncientNecklace", "AntiqueBox", "Apple", "Banner", "BloodAxe", "BloodMirror", "CorrodedDagger", "CrossSword", "CrystalOrb",
            "CrystalSpear", "DamagedRudder", "EsterNecklace", "EyePatch", "FireWand", "FriendshipNecklace", "Furnace", "GoldenArrows", "GoldenBow" };
        foreach (string name in names)
        {
            Artifact given = Object.Instantiate(MainPrefabs.Artifact).GetComponent<Artifact>();
            given.SetArtifactSO(Resources.Load<ArtifactSO>("ArtifactSO/Finished/" + name));
            given.AddArtifactToDock(true);
        }
        Run("gamepad", "wait 1");
        // The class's Shield and 18 more: a page of 18, and one on the second page.
        List<Artifact> docked = Object.FindFirstObjectByType<ArtifactManager>().GetArtifactObtainedList();
        SelectIfController.StaticSelect(docked[16].GetComponent<Selectable>());
        // The second move stops at the page's end; the arrow's page change takes the focus along.
        Run("move right", "move right");
        Assert.Equal(docked[17].name, Focus());

        Shell.Find("ArtifactRightArrow").GetComponent<ArtifactMoveArrow>().OnPointerDown(new PointerEventData(EventSystem.current));
        Run("frames 2");
        Assert.Equal(docked[18].name, Focus());
        Run("move left");
        Assert.Equal(docked[18].name, Focus());

        Run("wait 1");
        Shell.Find("ArtifactLeftArrow").GetComponent<ArtifactMoveArrow>().OnPointerDown(new PointerEventData(EventSystem.current));
        Run("frames 2");
        Assert.Equal(docked[0].name, Focus());
    }

    /// <summary>The first puzzle reached with the pad, then solved.</summary>
    private Main GamepadToSolvedPuzzle()
    {
        GamepadToPuzzle();
        // Lets the refocus checks that brought the focus into the grid run out.
        Run("wait 2");
        Main main = Object.FindFirstObjectByType<Main>();
        foreach (TilePicross tile in Object.FindFirstObjectByType<TableauUIManager>().casesList.ToArray())
        {
            if (main.GetSolutionTableau().GetCase(tile.GetListPos().x, tile.GetListPos().y))
            {
                tile.Fill();
            }
        }
        return main;
    }

    [Fact]
    public void RewardsFocusTheLeverThenTheRoulettesLootAndPassOnToSkip()
    {
        GamepadToSolvedPuzzle();
        // A pad player may have no mouse connected.
        typeof(UnityEngine.InputSystem.Mouse).GetProperty("current").SetValue(null, null);
        // The screen's redirect hands focus to the lever.
        Run("wait 4");
        Assert.Equal("Lever", Focus());

        // Pulled, the lever stops taking the focus: it comes back near the corner, by the wheel.
        Run("action Submit", "wait 5");
        Assert.Equal("WheelDock", Focus());
        Run("move up");
        Assert.Equal("Roulette0", Focus());
        Run("move right");
        Artifact loot = EventSystem.current.currentSelectedGameObject.GetComponent<Artifact>();
        Assert.NotNull(loot);
        Run("action Submit", "wait 2");
        Assert.Contains(loot, Object.FindFirstObjectByType<ArtifactManager>().GetArtifactObtainedList());
        Assert.Equal("Roulette1", Focus());

        Run("move down");
        Assert.Equal("RewardsSkipButton", Focus());
        Run("action Submit", "wait 2");
        Assert.True(Object.FindFirstObjectByType<SceneTransition>().IsTransformRootFocus(Object.FindFirstObjectByType<SceneTransition>().nodeMapRoot));
    }

    [Fact]
    public void HeldWithSubmitARewardItemFollowsTheMovesIntoTheInventoryAndThenTheTrash()
    {
        Main main = GamepadToSolvedPuzzle();
        // A pad player may have no mouse connected.
        typeof(UnityEngine.InputSystem.Mouse).GetProperty("current").SetValue(null, null);
        Run("wait 4", "action Submit", "wait 5", "move right");
        Assert.Equal("Gold Pouch", Focus());

        // Out of its case along the reward cases to the first inventory case, dropped there on release.
        Run("hold Submit", "move right", "move right", "move right", "release Submit", "wait 1");
        InventoryCase first = Shell.Find("Case0").GetComponent<InventoryCase>();
        Assert.Equal("Gold Pouch", first.GetInventoryItem().name);
        Assert.Equal("Gold Pouch", Focus());

        // Up from the cases lies the trash.
        long thrown = main.globalStatsSO.stats.thrownInTrashItemCount;
        Run("hold Submit", "move up", "release Submit", "wait 1");
        Assert.False(first.hasItem());
        Assert.Equal(thrown + 1, main.globalStatsSO.stats.thrownInTrashItemCount);
    }

    [Fact]
    public void NavigationIsInvertedWhileTheScreenIsInverted()
    {
        GamepadToPuzzle();
        Run("move right", "move right", "move up", "move up");
        Assert.Equal("Button_2_2", Focus());

        InvertScreen invert = Object.FindFirstObjectByType<InvertScreen>();
        invert.SwapInvertScreen();
        Run("wait 1.1", "move up", "move left");
        Assert.Equal("Button_3_3", Focus());

        invert.SwapInvertScreen();
        Run("move up");
        Assert.Equal("Button_3_4", Focus());
        Run("wait 1.1", "move up");
        Assert.Equal("Button_3_3", Focus());
    }

    /// <summary>A node of the seed-1 map (the places lie rows of puzzles away) made reachable and picked with the pad, the slide waited out.</summary>
    private void OpenPlace(string node)
    {
        Button button = Shell.Find(node).GetComponent<Button>();
        button.interactable = true;
        SelectIfController.StaticSelect(button);
        Run("action Submit", "wait 1.5");
    }

    [Fact]
    public void TheShopAndTheWorkshopTakeTheFocusOnEntryAndTheInventoryLeadsBackToThem()
    {
        StartMainScene();
        Run("gamepad", "wait 5");
        OpenPlace("Shop_0_4");
        Transform shop = Find<SceneTransition>().shopRoot;
        Assert.Equal(shop, EventSystem.current.currentSelectedGameObject.transform.root);
        // The focused item, set up before its focus arrives, shows its info.
        Assert.Contains("nameText: " + Focus(), Shell.Screen());
        // Down through the artifact for sale to Skip, whose other moves stay on it (the rewards screen lies below).
        Run("move down", "frames 2");
        Assert.NotNull(EventSystem.current.currentSelectedGameObject.GetComponent<Artifact>());
        Run("move down", "move down", "move left");
        Assert.Equal("ShopSkipButton", Focus());
        Run("action Submit", "wait 1.5");
        OpenPlace("Workshop_2_7");
        Assert.Equal("Merchant Bag", Focus());
        Run("move right");
        Assert.Equal("Case0", Focus());
        Run("move left", "move down");
        Assert.Equal("WorkshopSkipButton", Focus());
    }

    [Fact]
    public void AnItemCarriedOntoTheAltarIsSacrificedAndItsRewardTakenWithThePad()
    {
        StartMainScene();
        Find<InventoryDock>().AddItemInInventoryWithItemSO(Resources.Load<ItemSO>("ItemSO/Finished/GoldPouch"));
        Run("gamepad", "wait 5");
        OpenPlace("Altar_2_2");
        Assert.Equal("AltarCase", Focus());
        Run("move right", "hold Submit", "move left", "release Submit", "wait 1", "move down");
        Assert.Equal("SacrificeButton", Focus());
        Run("action Submit", "wait 2");
        Artifact reward = EventSystem.current.currentSelectedGameObject.GetComponent<Artifact>();
        Run("action Submit", "wait 1");
        Assert.True(reward.inDock);

        // Down from the artifact row leads back to the altar, and on to Skip.
        Run("move down");
        Assert.Equal("Altar", Focus());
        Run("move down");
        Assert.Equal("AltarSkipButton", Focus());
    }

    [Fact]
    public void TheCampfireSkipLeadsUpToTheArtifactRowBelowFullHPAndTheInventoryBackToTheCaseAtFullHP()
    {
        StartMainScene();
        foreach (string node in new[] { "Altar_2_2", "Shop_0_4" })
        {
            ((MapNode)SceneKit.Get(Shell.Find(node).GetComponent<MapNodeButton>(), "mapNode")).mapNodeSO = Resources.Load<MapNodeSO>("MapNodeSO/Place/Campfire");
        }
        Find<HPDock>().SetHP(30, true);
        Run("gamepad", "wait 5");
        OpenPlace("Altar_2_2");
        Assert.Equal("CampfireSkipButton", Focus());
        Run("move up", "frames 2");
        Assert.Equal("Shield", Focus());
        Run("move down", "frames 2");
        Assert.Equal("CampfireSkipButton", Focus());
        Run("action Submit", "wait 1.5");

        Find<HPDock>().SetHP(50, true);
        OpenPlace("Shop_0_4");
        string offered = Focus();
        Assert.Equal(offered, Shell.Find("CampfireCase").GetComponent<InventoryCase>().GetInventoryItem().name);
        Run("move right", "move left", "frames 2");
        Assert.Equal(offered, Focus());
    }

    [Fact]
    public void TheHomeButtonsAndTheCollectionsPagesCategoriesAndBackAreReachedWithThePad()
    {
        Shell.Start(saveFolder);
        Run("gamepad", "wait 7", "move down", "move down");
        Assert.Equal("LinkButton", Focus());
        Run("move up", "action Submit", "wait 5");
        // Entering, the focus comes to Back, near the corner; above it the grid, whose entries show their info.
        Assert.Equal("CollectionBackButton", Focus());
        AssertNoPadMoveLeavesTheScreen();
        Run("move up", "wait 2");
        Assert.Equal("Apple", Focus());
        Assert.Contains("InfoName: Not found yet", Shell.Screen());

        // Right past the first row's end, the next page; back into the grid on that page.
        CollectionSelector selector = Find<CollectionSelector>();
        Run("move right", "move right", "move right", "move right", "move right", "move right");
        Assert.Equal("NextPageButton", Focus());
        Run("action Submit", "wait 1.5", "move left", "frames 2");
        Assert.Equal(1, (int)SceneKit.Get(selector, "pageIndex"));
        Assert.Same(((Selectable[])SceneKit.Get(selector, "selectableInGrid"))[23].gameObject, EventSystem.current.currentSelectedGameObject);

        // Up to the category arrows: the items.
        Run("move up", "action Submit", "wait 1", "move down", "frames 2");
        Assert.Equal("Items", Shell.Find("CategoryText").GetComponent<TextMeshProUGUI>().text);
        Assert.Same(((Selectable[])SceneKit.Get(selector, "selectableInGrid"))[0].gameObject, EventSystem.current.currentSelectedGameObject);

        // Down to Back, home, where up from the top button stays on it.
        Run("move down", "move down", "move down", "move left");
        Assert.Equal("CollectionBackButton", Focus());
        Run("action Submit", "wait 5", "move up", "move up", "move up");
        Assert.Equal("PlayButton", Focus());
    }
}
