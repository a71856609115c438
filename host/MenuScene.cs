/*
 * Assembles the menu scene in code. Build creates the shared canvas, the manager object with its
 * SceneTransition, the sound and the info dock, then one root per screen, and finally runs
 * AutoWire.Wire once over the roots so that the fields left unset are filled in one pass. Home
 * stays at the origin, while every other screen root starts at offScreen, the position
 * SceneTransition brings screens in from. The build helpers return the component they make, so a
 * position from At and a navigation from SceneKit.Edges can be chained onto it. The two nested
 * MonoBehaviours run at play time in LateUpdate: PagedGrid lays out the collection cells, and
 * RingDock keeps the level-reward dock in step with the spawned rewards.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The "Menu" scene: the home screen, class and difficulty selection, the collection and the
    /// settings, each a root that SceneTransition slides in (from the right) and out.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// Screens wait at x 4000, well to the right of the 0 to 1920 span that the button
        /// positions use.
        /// </summary>
        private static readonly Vector2 offScreen = new Vector2(4000, 0);

        public static void Build()
        {
            Transform canvas = SceneBuilders.Common();
            GameObject managers = SceneKit.Obj("MenuManager", null, typeof(MenuManager), typeof(SceneTransition), typeof(SelectIfController), typeof(AutoRefocusNavigation));
            SceneTransition transition = managers.GetComponent<SceneTransition>();
            // The move vector is the negative of the waiting position: a leaving screen moves 4000
            // units left, and an entering one is placed at (4000, 0) first.
            SceneKit.Set(transition, "moveTweenVector", -offScreen);
            SceneKit.Set(transition, "incomingPos", offScreen);
            SceneKit.Set(transition, "moveTweenDuration", 0.5f);
            SoundManager sound = Sound();
            SceneKit.Obj<SteamStatsManager>("SteamStatsManager", null);

            // The four info texts are children of the dock itself, and both of its base colours
            // start white.
            InfoDock infoDock = SceneKit.Obj<InfoDock>("InfoDock", canvas);
            SceneKit.Set(infoDock, "nameText", SceneKit.Text("InfoName", infoDock.transform));
            SceneKit.Set(infoDock, "descriptionText", SceneKit.Text("InfoDescription", infoDock.transform));
            SceneKit.Set(infoDock, "countText", SceneKit.Text("InfoCount", infoDock.transform));
            SceneKit.Set(infoDock, "rarityText", SceneKit.Text("InfoRarity", infoDock.transform));
            SceneKit.Set(infoDock, "baseNameColor", Color.white);
            SceneKit.Set(infoDock, "baseRarityColor", Color.white);
            TextMeshProUGUI version = SceneKit.Text("VersionText", canvas);
            SceneKit.Set(SceneKit.Add<VersionText>(version.gameObject), "text", version);
            TextMeshProUGUI hour = SceneKit.Text("HourText", canvas);
            SceneKit.Set(SceneKit.Add<HourDock>(hour.gameObject), "hourText", hour);

            // One artifact prefab and one item prefab are shared by class select (its starting
            // docks and the ClassLevel ring) and by the collection.
            GameObject artifactPrefab = MenuPrefabs.Artifact();
            GameObject itemPrefab = MenuPrefabs.Item();
            // Home is the only screen root not made by ScreenRoot, so it is the only one at the
            // origin when the scene opens.
            Transform home = SceneKit.Obj("Home", null).transform;
            // Settings first: the saved language is applied in its Start, before the other screens write their texts.
            Transform settings = BuildSettings(transition, home);
            // Both screens are built before the home buttons, which need their roots as slide
            // targets; the collection's selector must also exist before it receives the New label
            // below.
            Transform classSelect = BuildClassSelect(transition, home, artifactPrefab, itemPrefab);
            Transform collection = BuildCollection(transition, home, artifactPrefab, itemPrefab);
            // The home buttons stand in a column (screen pixels), the link below them; gamepad moves go
            // from one to the next and no further, to no other screen.
            Button playButton = At(NavigateButton("PlayButton", home, transition, home, classSelect, false), 960, 400);
            Button settingsButton = At(NavigateButton("SettingsButton", home, transition, home, settings, false), 960, 300);
            Button collectionButton = At(NavigateButton("CollectionButton", home, transition, home, collection, false), 960, 200);
            GameObject collectionNew = SceneKit.Text("CollectionNewText", collectionButton.transform, "New").gameObject;
            SceneKit.Set(collection.GetComponentInChildren<CollectionSelector>(), "collectionButtonNewText", collectionNew);
            // The link button sits at the lower right, apart from the column, yet it is reached by
            // moving down from Collection.
            Button linkButton = At(SceneKit.Button("LinkButton", home), 1820, 60);
            playButton.navigation = SceneKit.Edges(null, settingsButton);
            settingsButton.navigation = SceneKit.Edges(playButton, collectionButton);
            collectionButton.navigation = SceneKit.Edges(settingsButton, linkButton);
            linkButton.navigation = SceneKit.Edges(collectionButton, null);
            // The URL_Button is added to the link button itself and gets its OpenURL registered as
            // the button's click listener.
            URL_Button link = SceneKit.Add<URL_Button>(linkButton.gameObject);
            SceneKit.Set(link, "webURL", "https://example.com/nonogram-roguelike");
            linkButton.onClick.AddPersistentListener(link, "OpenURL");

            // The home and screen roots were made with no parent, so each one is passed to Wire
            // alongside the managers, sound and canvas.
            AutoWire.Wire(new[] { managers, sound.gameObject, canvas.gameObject, home.gameObject, settings.gameObject, classSelect.gameObject, collection.gameObject });
            // ClassLevel's Main is the game scene's; the menu has none.
            ClassLevel classLevel = classSelect.GetComponentInChildren<ClassLevel>(true);
            // This relies on Wire having put a Main in ClassLevel's main field: the cast and
            // .gameObject throw if the field is null. The field is cleared afterwards so it holds
            // no reference to the destroyed object.
            Object.DestroyImmediate(((Main)SceneKit.Get(classLevel, "main")).gameObject);
            SceneKit.Set(classLevel, "main", null);
        }

        /// <summary>The sound manager of either scene: effects and music go out through the mixer groups the volume settings set.</summary>
        public static SoundManager Sound()
        {
            // Both groups are new objects that carry only a name. Settings builds the master
            // mixers for AudioSettingsManager the same way.
            SoundManager sound = SceneKit.Obj<SoundManager>("SoundManager", null);
            SceneKit.Set(sound, "sfxMixerGroup", new AudioMixerGroup { name = "SFX" });
            SceneKit.Set(sound, "musicMixerGroup", new AudioMixerGroup { name = "Music" });
            return sound;
        }

        /// <summary>
        /// The collection grid's layout: its cells in pages of 6 columns by 3 rows, 26 units apart
        /// (16-unit cells, 10-unit gaps), row by row as the dock links them, each page 6 columns right
        /// of the one before: the 156 units CollectionSelector slides the grid by.
        /// </summary>
        private class PagedGrid : MonoBehaviour
        {
            /// <summary>
            /// The cells are placed again every frame, in child order, and nothing is cached, so
            /// spawned or reordered cells are laid out by the next frame. Example i = 19: page 1,
            /// slot 1, so x = -65 + 26 × 7 = 117 and y = 26, which is the top row of the second
            /// page, one column right of its first cell at 91.
            /// </summary>
            private void LateUpdate()
            {
                int i = 0;
                foreach (Transform cell in transform)
                {
                    // 18 cells per page matches the 6 by 3 gridSize given to the collection's
                    // SelectableDock. Page 0 spans x -65 to 65 and y 26 to -26, centred on the
                    // grid's origin.
                    int page = i / 18, slot = i % 18;
                    ((RectTransform)cell).anchoredPosition = new Vector2(-65 + 26 * (page * 6 + slot % 6), 26 - 26 * (slot / 6));
                    i++;
                }
            }
        }

        /// <summary>
        /// The ClassLevel ring's dock: each level reward spawned on the ring joins it, in level order, so
        /// gamepad moves go from one reward to the next and leave the ring by the dock's edges.
        /// </summary>
        private class RingDock : MonoBehaviour
        {
            private List<Selectable> rewards = new List<Selectable>();

            // The rewards are spawned again for each class shown: the dock then gathers the new ones.
            private void LateUpdate()
            {
                // GetComponentsInChildren also returns the ring's own Selectable, which is removed
                // so the dock never holds itself. Inactive children are not found, since the call
                // passes no includeInactive.
                List<Selectable> shown = new List<Selectable>(GetComponentsInChildren<Selectable>());
                shown.Remove(GetComponent<Selectable>());
                // SequenceEqual compares the items in order, by reference for these components, so
                // the dock is rebuilt only when a reward is added, removed or reordered. An empty
                // ring that stays empty returns here every frame.
                if (shown.SequenceEqual(rewards))
                {
                    return;
                }
                rewards = shown;
                SelectableDock dock = GetComponent<SelectableDock>();
                // The dock is cleared and refilled in child order rather than patched.
                dock.ResetSelectable();
                foreach (Selectable reward in rewards)
                {
                    dock.AddSelectable(reward);
                }
            }
        }

        private static T At<T>(T component, float x, float y) where T : Component
        {
            // Sets localPosition, so the numbers count from the parent's origin. The component is
            // returned unchanged so the caller can keep using it.
            component.transform.localPosition = new Vector2(x, y);
            return component;
        }

        private static Transform ScreenRoot(string name)
        {
            Transform root = SceneKit.Obj(name, null).transform;
            // Nothing else moves a screen root until SceneTransition does.
            root.localPosition = offScreen;
            return root;
        }

        /// <summary>Slides the from screen out and the to screen in (back: the other way round).</summary>
        private static Button NavigateButton(string name, Transform parent, SceneTransition transition, Transform from, Transform to, bool back)
        {
            Button button = SceneKit.Button(name, parent);
            // Both listeners sit on the one button, from before to, so a single press starts both
            // slides.
            button.onClick.AddPersistentListener(transition, back ? "MoveOutInverse" : "MoveOut", from);
            button.onClick.AddPersistentListener(transition, back ? "MoveInInverse" : "MoveIn", to);
            return button;
        }

        private static Transform BuildSettings(SceneTransition transition, Transform home)
        {
            Transform settings = ScreenRoot("Settings");
            // The controls stand in a column, Back at the corner below it (where the refocus lands); gamepad
            // moves go from one to the next and no further, to no other screen. Left and right step a slider.
            Button back = NavigateButton("SettingsBackButton", settings, transition, settings, home, true);

            AudioSettingsManager audio = SceneKit.Obj<AudioSettingsManager>("AudioSettings", settings);
            // Like the sound manager's groups, these mixers are new objects that carry only a
            // name.
            SceneKit.Set(audio, "sfxMasterMixer", new AudioMixer { name = "SFXMaster" });
            SceneKit.Set(audio, "musicMasterMixer", new AudioMixer { name = "MusicMaster" });
            // The sliders and the low-HP toggle are children of the AudioSettingsManager object,
            // stepping down by 100 from y 800. Each slider's change calls its named setter on that
            // manager.
            Slider sfx = At(VolumeSlider("SfxSlider", audio, "SetSFXAudioVolume"), 960, 800);
            SceneKit.Set(audio, "sfxVolumeSlider", sfx);
            SceneKit.Set(audio, "sfxVolumeText", SceneKit.Text("SfxVolumeText", audio.transform));
            Slider music = At(VolumeSlider("MusicSlider", audio, "SetMusicAudioVolume"), 960, 700);
            SceneKit.Set(audio, "musicVolumeSlider", music);
            SceneKit.Set(audio, "musicVolumeText", SceneKit.Text("MusicVolumeText", audio.transform));
            Toggle lowHP = At(Toggle("LowHPSoundToggle", audio.transform, audio, "SetLowHPSoundContinuous"), 960, 600);
            SceneKit.Set(audio, "continousToggle", lowHP);

            // An open list shows its options below the dropdown.
            TMP_Dropdown resolution = At(Dropdown("ResolutionDropdown", settings, "ResolutionLabel"), 960, 500);
            ResolutionDropdown resolutionDropdown = SceneKit.Add<ResolutionDropdown>(resolution.gameObject);
            // The extra false argument is registered with the listener and passed to
            // ChangeResolution on each change.
            resolution.onValueChanged.AddPersistentListener(resolutionDropdown, "ChangeResolution", false);
            // Four sizes, all 16:9, ascending from 1280 by 720 to 2560 by 1440.
            SceneKit.Set(resolutionDropdown, "resolutionList", new List<Vector2Int> { new Vector2Int(1280, 720), new Vector2Int(1600, 900), new Vector2Int(1920, 1080), new Vector2Int(2560, 1440) });
            Toggle fullscreen = At(Toggle("FullscreenToggle", settings, resolutionDropdown, "ChangeFullscreen"), 960, 400);
            SceneKit.Set(resolutionDropdown, "fullscreenToggle", fullscreen);
            // The black screen and the confirm panel both start inactive, and ResolutionDropdown
            // receives them to switch on and off.
            GameObject blackScreen = SceneKit.Obj("BlackScreen", settings, typeof(Image));
            blackScreen.SetActive(false);
            SceneKit.Set(resolutionDropdown, "blackScreen", blackScreen);
            Transform confirm = SceneKit.Obj("ResolutionConfirm", settings).transform;
            confirm.gameObject.SetActive(false);
            SceneKit.Set(resolutionDropdown, "confirmTransform", confirm);
            SceneKit.Set(resolutionDropdown, "confirmText", SceneKit.Text("ConfirmText", confirm));
            Button confirmButton = At(SceneKit.Button("ConfirmResolutionButton", confirm), 860, 540);
            // Confirm and Revert call the same ConfirmResolution, with true and with false. They
            // stand 100 units either side of x 960.
            confirmButton.onClick.AddPersistentListener(resolutionDropdown, "ConfirmResolution", true);
            Button revertButton = At(SceneKit.Button("RevertResolutionButton", confirm), 1060, 540);
            revertButton.onClick.AddPersistentListener(resolutionDropdown, "ConfirmResolution", false);
            SceneKit.Set(resolutionDropdown, "confirmSelectable", confirmButton);
            // The resolution dropdown's added component is given the confirm button, while the
            // language dropdown's component below is given the dropdown itself.
            SceneKit.Set(resolution.GetComponent<GamepadDropdownFix>(), "autoSelectableAfterToggle", confirmButton);
            // The confirmation covers the screen: its two buttons lead only to each other.
            confirmButton.navigation = SceneKit.Edges(null, null, null, revertButton);
            revertButton.navigation = SceneKit.Edges(null, null, confirmButton);

            TMP_Dropdown language = At(Dropdown("LanguageDropdown", settings, "LanguageLabel"), 960, 300);
            LocaleDropdown localeDropdown = SceneKit.Add<LocaleDropdown>(language.gameObject);
            SceneKit.Set(localeDropdown, "dropdown", language);
            // The language dropdown's value goes to LocaleDropdown.SelectLanguage, and the
            // dropdown is also handed to LocaleDropdown as its dropdown field.
            language.onValueChanged.AddPersistentListener(localeDropdown, "SelectLanguage");
            SceneKit.Set(language.GetComponent<GamepadDropdownFix>(), "autoSelectableAfterToggle", language);

            ResetSave resetSave = SceneKit.Obj<ResetSave>("ResetSave", settings);
            // The reset toggle and its hidden confirm panel hang under the ResetSave object, which
            // also receives home as menuRoot.
            Toggle reset = At(Toggle("ResetSaveToggle", resetSave.transform, resetSave, "ResetToggle"), 960, 200);
            SceneKit.Set(resetSave, "resetToggle", reset);
            Transform resetConfirm = SceneKit.Obj("ResetConfirm", resetSave.transform).transform;
            resetConfirm.gameObject.SetActive(false);
            // The confirm button shows right of the toggle.
            Button confirmReset = At(SceneKit.Button("ConfirmResetButton", resetConfirm, resetSave, "ResetSaveButton"), 1160, 200);
            SceneKit.Set(resetSave, "confirmTransform", resetConfirm);
            SceneKit.Set(resetSave, "menuRoot", home);

            // Up is the first argument and down the second, as the column order shows; left and
            // right follow as the third and fourth.
            sfx.navigation = SceneKit.Edges(null, music);
            music.navigation = SceneKit.Edges(sfx, lowHP);
            lowHP.navigation = SceneKit.Edges(music, resolution);
            resolution.navigation = SceneKit.Edges(lowHP, fullscreen);
            fullscreen.navigation = SceneKit.Edges(resolution, language);
            language.navigation = SceneKit.Edges(fullscreen, reset);
            // Right from the reset toggle reaches the confirm button beside it, and left from
            // there returns. Up and down from either one lead to the language dropdown and to
            // Back.
            reset.navigation = SceneKit.Edges(language, back, null, confirmReset);
            confirmReset.navigation = SceneKit.Edges(language, back, reset);
            back.navigation = SceneKit.Edges(reset, null);
            return settings;
        }

        private static Slider VolumeSlider(string name, AudioSettingsManager audio, string method)
        {
            Slider slider = SceneKit.Obj<Slider>(name, audio.transform);
            slider.minValue = 0;
            // The range is 0 to 150, and the named setter receives the slider's value on each
            // change.
            slider.maxValue = 150;
            slider.onValueChanged.AddPersistentListener(audio, method);
            return slider;
        }

        private static Toggle Toggle(string name, Transform parent, Object target, string method)
        {
            Toggle toggle = SceneKit.Obj<Toggle>(name, parent);
            // The target is typed as Object, so the same helper serves AudioSettingsManager,
            // ResolutionDropdown, ResetSave and ClassSelector.
            toggle.onValueChanged.AddPersistentListener(target, method);
            return toggle;
        }

        private static TMP_Dropdown Dropdown(string name, Transform parent, string label)
        {
            TMP_Dropdown dropdown = SceneKit.Obj<TMP_Dropdown>(name, parent);
            ((RectTransform)dropdown.transform).sizeDelta = new Vector2(40, 8);
            dropdown.captionText = SceneKit.Text(label, dropdown.transform);
            SceneKit.Add<GamepadDropdownFix>(dropdown.gameObject);
            return dropdown;
        }

        private static Transform BuildClassSelect(SceneTransition transition, Transform home, GameObject artifactPrefab, GameObject itemPrefab)
        {
            Transform screen = ScreenRoot("ClassSelect");
            // Laid out for gamepad moves: the start button lowest (nearest the corner refocus aims at),
            // the tutorial toggle and difficulty arrows above it, the class arrows higher, the docks aside.
            Button back = At(NavigateButton("ClassBackButton", screen, transition, screen, home, true), 80, 1000);

            ClassSelector selector = SceneKit.Obj<ClassSelector>("ClassSelector", screen);
            // The array order sets classesList's order, and each index must match the class field
            // set beside it: 0 soldier through 4 miser.
            ClassSO[] classes = { Class("Soldier"), Class("Archer"), Class("Vampire"), Class("Fisherman"), Class("Miser") };
            SceneKit.Set(selector, "classesList", new List<ClassSO>(classes));
            SceneKit.Set(selector, "soldierClass", classes[0]);
            SceneKit.Set(selector, "archerClass", classes[1]);
            SceneKit.Set(selector, "vampireClass", classes[2]);
            SceneKit.Set(selector, "fishermanClass", classes[3]);
            SceneKit.Set(selector, "miserClass", classes[4]);
            SceneKit.Set(selector, "homeButton", back);
            // Class nodes are the small 2-unit images from MenuPrefabs.Image.
            SceneKit.Set(selector, "nodePrefab", MenuPrefabs.Image("ClassNode"));
            SceneKit.Set(selector, "artifactPrefab", artifactPrefab);
            SceneKit.Set(selector, "itemPrefab", itemPrefab);
            SceneKit.Set(selector, "newColor", Color.yellow);
            SceneKit.Set(selector, "easyDifficultyColor", Color.green);
            SceneKit.Set(selector, "hardDifficultyColor", Color.red);
            // The class nodes are spawned between the two arrows.
            Button previousClass = At(SceneKit.Button("PreviousClassButton", selector.transform, selector, "GoLeft"), 660, 800);
            Button nextClass = At(SceneKit.Button("NextClassButton", selector.transform, selector, "GoRight"), 1260, 800);
            SceneKit.Set(selector, "leftButton", previousClass.gameObject);
            SceneKit.Set(selector, "rightButton", nextClass.gameObject);
            SceneKit.Set(selector, "nameText", SceneKit.Text("ClassName", screen));
            SceneKit.Set(selector, "newClass", SceneKit.Text("NewClassText", screen, "New").gameObject);

            // The locked and unlocked parents are both handed to the selector; everything a locked
            // class hides hangs under Unlocked.
            GameObject locked = SceneKit.Obj("Locked", screen);
            SceneKit.Obj("LockIcon", locked.transform, typeof(Image));
            SceneKit.Set(selector, "noUnlockedParent", locked);
            SceneKit.Set(selector, "requirementText", SceneKit.Text("RequirementText", locked.transform));

            Transform unlocked = SceneKit.Obj("Unlocked", screen).transform;
            SceneKit.Set(selector, "unlockedParent", unlocked.gameObject);
            SceneKit.Set(selector, "baseHPText", SceneKit.Text("BaseHPText", unlocked));
            SceneKit.Set(selector, "baseTimeText", SceneKit.Text("BaseTimeText", unlocked));
            // The two docks stand at x 1600, artifacts above items. Each is paired with a "-" text
            // that the selector receives as a GameObject.
            Transform artifacts = At(Dock("StartingArtifacts", unlocked, selector, "artifactSelectableDock"), 1600, 600);
            SceneKit.Set(selector, "artifactContainer", artifacts);
            SceneKit.Set(selector, "noArtifactText", SceneKit.Text("NoArtifactText", unlocked, "-").gameObject);
            Transform items = At(Dock("StartingItems", unlocked, selector, "itemSelectableDock"), 1600, 450);
            SceneKit.Set(selector, "itemContainer", items);
            SceneKit.Set(selector, "noItemText", SceneKit.Text("NoItemText", unlocked, "-").gameObject);

            Transform difficulty = SceneKit.Obj("Difficulty", unlocked).transform;
            // The difficulty arrows stand 80 units either side of x 960 at y 450, with the number
            // and description texts under the same Difficulty object.
            Button previousDifficulty = At(SceneKit.Button("PreviousDifficultyButton", difficulty, selector, "DifficultyGoLeft"), 880, 450);
            SceneKit.Set(selector, "difficultyLeftButton", previousDifficulty.gameObject);
            SceneKit.Set(selector, "difficultyNumberText", SceneKit.Text("DifficultyNumber", difficulty));
            Button nextDifficulty = At(SceneKit.Button("NextDifficultyButton", difficulty, selector, "DifficultyGoRight"), 1040, 450);
            SceneKit.Set(selector, "difficultyRightButton", nextDifficulty.gameObject);
            SceneKit.Set(selector, "difficultyDescription", SceneKit.Text("DifficultyDescription", difficulty));
            SceneKit.Set(selector, "newDifficulty", SceneKit.Text("NewDifficultyText", difficulty, "New").gameObject);

            ClassLevel classLevel = At(SceneKit.Obj<ClassLevel>("ClassLevel", unlocked), 1600, 850);
            SceneKit.Set(classLevel, "progressMask", SceneKit.Obj<Image>("ProgressMask", classLevel.transform));
            SceneKit.Set(classLevel, "levelText", SceneKit.Text("LevelText", classLevel.transform));
            SceneKit.Set(classLevel, "subLevelText", SceneKit.Text("SubLevelText", classLevel.transform));
            SceneKit.Set(classLevel, "fillEase", PrimeTween.Ease.InOutCubic);
            // The ring radius is 40 units, and the progress fill uses PrimeTween's InOutCubic
            // ease.
            SceneKit.Set(classLevel, "radius", 40f);
            // The level rewards spawned on the ring are gathered into a dock, as the starting artifacts and items are.
            GameObject ring = SceneKit.Obj("RewardPoints", classLevel.transform, typeof(Selectable), typeof(SelectableDock), typeof(RingDock));
            SceneKit.Set(classLevel, "rewardPointsTransform", ring.transform);
            SceneKit.Set(classLevel, "textRewardPrefab", MenuPrefabs.TextReward());
            SceneKit.Set(classLevel, "artifactPrefab", artifactPrefab);
            SceneKit.Set(classLevel, "itemPrefab", itemPrefab);

            Toggle tutorial = At(Toggle("TutorialToggle", unlocked, selector, "SetTutorialToggle"), 960, 200);
            SceneKit.Set(selector, "tutorialToggle", tutorial);
            // Start is lowest at y 100, directly below the tutorial toggle at 200.
            Button start = At(SceneKit.Button("StartButton", unlocked, selector, "StartGame"), 960, 100);
            SceneKit.Set(selector, "startButton", start);

            // Gamepad moves follow the layout and stay on the screen; a move to a part hidden with a
            // locked class keeps the focus where it is.
            Selectable rewards = ring.GetComponent<Selectable>();
            Selectable artifactDock = artifacts.GetComponent<Selectable>();
            Selectable itemDock = items.GetComponent<Selectable>();
            // Left from the reward, artifact and item docks returns to the class or difficulty
            // arrows, and right from nextClass and nextDifficulty enters the dock column at its
            // row, so the two columns link both ways.
            back.navigation = SceneKit.Edges(null, previousClass, null, previousClass);
            previousClass.navigation = SceneKit.Edges(back, previousDifficulty, back, nextClass);
            nextClass.navigation = SceneKit.Edges(back, nextDifficulty, previousClass, rewards);
            rewards.navigation = SceneKit.Edges(back, artifactDock, nextClass);
            artifactDock.navigation = SceneKit.Edges(rewards, itemDock, nextClass);
            itemDock.navigation = SceneKit.Edges(artifactDock, tutorial, nextDifficulty);
            previousDifficulty.navigation = SceneKit.Edges(previousClass, tutorial, null, nextDifficulty);
            nextDifficulty.navigation = SceneKit.Edges(nextClass, tutorial, previousDifficulty, itemDock);
            tutorial.navigation = SceneKit.Edges(previousDifficulty, start);
            start.navigation = SceneKit.Edges(tutorial, null);
            return screen;
        }

        private static ClassSO Class(string name)
        {
            // Loaded by a path joined from the folder and the name, for example "ClassSO/Soldier".
            return SceneKit.Asset<ClassSO>("ClassSO/" + name);
        }

        /// <summary>A container whose SelectableDock gathers the cells spawned in it.</summary>
        private static Transform Dock(string name, Transform parent, Component owner, string dockField)
        {
            // The HorizontalLayoutGroup lines up the spawned cells in a row, and the Selectable
            // stands for the whole row in navigation. The dock goes to owner under the field that
            // dockField names.
            GameObject go = SceneKit.Obj(name, parent, typeof(Selectable), typeof(SelectableDock), typeof(HorizontalLayoutGroup));
            SceneKit.Set(owner, dockField, go.GetComponent<SelectableDock>());
            return go.transform;
        }

        private static Transform BuildCollection(SceneTransition transition, Transform home, GameObject artifactPrefab, GameObject itemPrefab)
        {
            Transform screen = ScreenRoot("Collection");
            Button back = NavigateButton("CollectionBackButton", screen, transition, screen, home, true);

            CollectionSelector selector = SceneKit.Obj<CollectionSelector>("CollectionSelector", screen);
            SceneKit.Set(selector, "homeButton", back);
            // The four directory paths are strings relative to wherever CollectionSelector loads
            // from; the artifact and item paths end in Finished.
            SceneKit.Set(selector, "artifactSODirectoryPath", "ArtifactSO/Finished");
            SceneKit.Set(selector, "itemSODirectoryPath", "ItemSO/Finished");
            SceneKit.Set(selector, "placeDirectoryPath", "MapNodeSO/Place");
            SceneKit.Set(selector, "bossDirectoryPath", "MapNodeSO/Boss");
            SceneKit.Set(selector, "artifactPrefab", artifactPrefab);
            SceneKit.Set(selector, "itemPrefab", itemPrefab);
            // Place and boss cells share MenuPrefabs.MapNode and differ only in name and the
            // isBoss flag.
            SceneKit.Set(selector, "mapNodePrefab", MenuPrefabs.MapNode("PlaceNode", false));
            SceneKit.Set(selector, "bossNodePrefab", MenuPrefabs.MapNode("BossNode", true));
            SceneKit.Set(selector, "lockPrefab", MenuPrefabs.Lock());
            // Empty slots and category nodes are the 2-unit images from MenuPrefabs.Image.
            SceneKit.Set(selector, "noneSlotPrefab", MenuPrefabs.Image("EmptySlot"));
            SceneKit.Set(selector, "nodePrefab", MenuPrefabs.Image("CategoryNode"));
            SceneKit.Set(selector, "artifactMaterial", new Material { name = "CollectionMaterial" });
            SceneKit.Set(selector, "lockedColor", Color.grey);
            // Artifacts, items, places, bosses: AutoWire names the entries categoryIDArray_0..3.
            SceneKit.Set(selector, "categoryIDArray", new LocalizedString[4]);
            // The category nodes are spawned between the two arrows, which stand above the grid.
            Button previousCategory = At(SceneKit.Button("PreviousCategoryButton", selector.transform, selector, "GoLeft"), 860, 620);
            // The category arrows stand 100 units either side of x 960 at y 620, above the grid's
            // centre at 540.
            Button nextCategory = At(SceneKit.Button("NextCategoryButton", selector.transform, selector, "GoRight"), 1060, 620);
            SceneKit.Set(selector, "leftButton", previousCategory.gameObject);
            SceneKit.Set(selector, "rightButton", nextCategory.gameObject);
            SceneKit.Set(selector, "categoryText", SceneKit.Text("CategoryText", screen));
            SceneKit.Set(selector, "foundCountText", SceneKit.Text("FoundCount", screen));

            // The mask shows one page of the grid in the middle of the screen.
            GameObject mask = At(SceneKit.Obj("GridMask", screen, typeof(Selectable), typeof(SelectableDock)).transform, 960, 540).gameObject;
            // The 6 by 3 gridSize must match PagedGrid's 18-cell pages, or the dock's rows would
            // not match the cells on screen.
            SceneKit.Set(mask.GetComponent<SelectableDock>(), "gridSize", new Vector2Int(6, 3));
            SceneKit.Set(selector, "selectableDock", mask.GetComponent<SelectableDock>());
            SceneKit.Set(selector, "gridContainerMaskRectTransform", mask.transform);
            // The cells are spawned at the origin: the grid's layout places them in it.
            SceneKit.Set(selector, "gridContainerRectTransform", SceneKit.Obj("Grid", mask.transform, typeof(PagedGrid)).transform);
            // The page buttons stand on either side of the grid.
            Button previousPage = At(SceneKit.Button("PreviousPageButton", screen, selector, "GridGoLeft"), 860, 540);
            // The page buttons stand 100 units either side of the mask's centre. A page reaches 73
            // units from that centre: column centres at ±65 plus half of a 16-unit cell.
            Button nextPage = At(SceneKit.Button("NextPageButton", screen, selector, "GridGoRight"), 1060, 540);
            SceneKit.Set(selector, "gridLeftButton", previousPage.gameObject);
            SceneKit.Set(selector, "gridRightButton", nextPage.gameObject);

            // The grid's outer edges (the dock links each page's to its own): the page buttons left and
            // right, the category arrows above, Back below; each leads back into the grid.
            Selectable grid = mask.GetComponent<Selectable>();
            // Every move out of the grid has a target, and each of those targets has an edge
            // pointing back into the grid.
            grid.navigation = SceneKit.Edges(nextCategory, back, previousPage, nextPage);
            previousPage.navigation = SceneKit.Edges(previousCategory, back, null, grid);
            nextPage.navigation = SceneKit.Edges(nextCategory, back, grid, null);
            previousCategory.navigation = SceneKit.Edges(null, grid, null, nextCategory);
            nextCategory.navigation = SceneKit.Edges(null, grid, previousCategory, null);
            // Back is left at the screen root's origin, not placed with At, and moving up from it
            // returns to the grid.
            back.navigation = SceneKit.Edges(grid, null);
            return screen;
        }
    }
}
