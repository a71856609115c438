using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The "Main" scene: the floor map, the puzzle, the docks (HP, time, floor, info, inventory,
    /// artifacts) and, from MainScreens, the other screens. Each screen is a scene root that
    /// SceneTransition slides in and out; positions are world units, on screen within about 16x9
    /// above the origin, and a screen moved out lies 20 units below (off screen).
    /// </summary>
    public static class MainScene
    {
        private static readonly Vector2 outPos = new Vector2(0f, -20f);

        public static void Build()
        {
            HashSet<GameObject> before = new HashSet<GameObject>(Roots());
            Transform canvas = SceneBuilders.Common();
            PlayerInput playerInput = Object.FindFirstObjectByType<PlayerInput>();
            MenuScene.Sound();
            SceneKit.Obj("SteamStatsManager", null, typeof(SteamStatsManager));
            SceneKit.Obj("Navigation", canvas, typeof(SelectIfController), typeof(AutoRefocusNavigation));
            SceneKit.Obj("NavigationCursor", canvas, typeof(NavigationCursor));
            MainPrefabs.Build();
            SceneKit.Set(SceneKit.Obj<DamageTextManager>("DamageTexts", canvas), "damageTextPrefab", MainPrefabs.DamageText);

            // The screens SceneTransition moves: each its own root, out of view until moved in.
            SceneTransition transition = SceneKit.Obj<SceneTransition>("SceneTransition", canvas);
            SceneKit.Set(transition, "moveTweenVector", outPos);
            SceneKit.Set(transition, "moveTweenDuration", 1f);
            SceneKit.Set(transition, "incomingPos", outPos);
            foreach (FieldInfo field in typeof(SceneTransition).GetFields().Where(f => f.FieldType == typeof(Transform)))
            {
                GameObject root = SceneKit.Obj(char.ToUpper(field.Name[0]) + field.Name.Substring(1), null);
                root.transform.localPosition = outPos;
                field.SetValue(transition, root.transform);
            }
            // Refocus must not land on the redirect: it would hand focus back to a map node off screen.
            GameObject redirect = SceneKit.Obj("Redirect", canvas, typeof(Button), typeof(RedirectNavigation), typeof(NotAutoFocusSelectable));
            SceneKit.Set(transition, "redirectNavigation", redirect.GetComponent<RedirectNavigation>());

            BuildDocks(transition, redirect.GetComponent<Button>());
            BuildPuzzle(transition.picrossRoot, playerInput);
            BuildMap(transition.nodeMapRoot, redirect.GetComponent<RedirectNavigation>());
            BuildPause(canvas, playerInput);
            SceneKit.Obj("Managers", canvas, typeof(DifficultyManager), typeof(PuzzleFileManager), typeof(FishingRodManager));
            SceneKit.Set(Object.FindFirstObjectByType<PuzzleFileManager>(), "difficultyClampArray", new[]
            {
                Sizes(5, 5), Sizes(5, 10, 10, 5), Sizes(10, 10), Sizes(15, 10, 10, 15), Sizes(15, 15), Sizes(20, 20),
            });

            JoinCountActions(Object.FindFirstObjectByType<ArtifactManager>(), Object.FindFirstObjectByType<Main>());
            MainScreens.Build(canvas);
            InventoryCasesNavigation(redirect.GetComponent<Button>(), Object.FindFirstObjectByType<RerollArtifactButton>().GetComponent<Button>());

            Selectable defeatSelectable = transition.defeatScreenRoot.GetComponentInChildren<Selectable>(true);
            if (defeatSelectable != null)
            {
                SceneKit.Set(Object.FindFirstObjectByType<HPDock>(), "defeatSelectable", defeatSelectable);
            }
            AutoWire.Wire(Roots().Where(r => !before.Contains(r)).ToList());

            // Run-time state the inspector leaves empty, which AutoWire (public fields) filled.
            Object.FindFirstObjectByType<InventoryDock>().currentHoverCase = null;
        }

        private static IEnumerable<GameObject> Roots()
        {
            return Engine.FindAll(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null);
        }

        private static DifficultyArray Sizes(params int[] xy)
        {
            DifficultyArray sizes = new DifficultyArray();
            sizes.sizeArray = new Vector2Int[xy.Length / 2];
            for (int i = 0; i < sizes.sizeArray.Length; i++)
            {
                sizes.sizeArray[i] = new Vector2Int(xy[2 * i], xy[2 * i + 1]);
            }
            return sizes;
        }

        private static GameObject At(string name, Transform parent, float x, float y, params System.Type[] types)
        {
            GameObject go = SceneKit.Obj(name, parent, types);
            go.transform.localPosition = new Vector2(x, y);
            return go;
        }

        private static GainLoseArrow Arrow(Transform dock)
        {
            return SceneKit.Obj<GainLoseArrow>("GainLoseArrow", dock);
        }

        /// <summary>HP, time, floor, info, inventory (cases, trash), artifacts and the puzzle controls help.</summary>
        private static void BuildDocks(SceneTransition transition, Button redirect)
        {
            Transform ui = transition.uiRoot;
            HPDock hp = At("HPDock", ui, 1.5f, 8f, typeof(HPDock)).GetComponent<HPDock>();
            SceneKit.Set(hp, "gainLoseArrow", Arrow(hp.transform));
            SceneKit.Set(hp, "clampMaskPosY", new Vector2(-1f, 0f));
            SceneKit.Set(hp, "damageColor", Color.red);
            SceneKit.Set(hp, "highDamageColor", new Color(0.5f, 0f, 0f));

            TimeDock time = At("TimeDock", ui, 1.5f, 6.5f, typeof(TimeDock)).GetComponent<TimeDock>();
            SceneKit.Set(time, "gainLoseArrow", Arrow(time.transform));
            SceneKit.Set(time, "minutesText", SceneKit.Text("Minutes", time.transform, "0"));
            SceneKit.Set(time, "secondsText", SceneKit.Text("Seconds", time.transform, "0"));
            SceneKit.Set(time, "normalTextColor", Color.white);
            SceneKit.Set(time, "redTextColor", Color.red);

            At("FloorDock", ui, 12.5f, 8.7f, typeof(FloorDock));
            InfoDock info = At("InfoDock", ui, 14f, 7.3f, typeof(InfoDock)).GetComponent<InfoDock>();
            SceneKit.Set(info, "baseNameColor", Color.white);
            SceneKit.Set(info, "baseRarityColor", Color.white);

            // Nine cases in a 3x3 grid; the dock shows as many as it has (2, more with the Merchant Bag).
            InventoryDock inventory = At("InventoryDock", ui, 14f, 3.5f, typeof(InventoryDock)).GetComponent<InventoryDock>();
            SceneKit.Set(inventory, "itemSODirectoryPath", "ItemSO/Finished");
            SceneKit.Set(inventory, "gainLoseArrow", Arrow(inventory.transform));
            List<GameObject> cases = new List<GameObject>();
            for (int i = 0; i < 9; i++)
            {
                GameObject inventoryCase = Object.Instantiate(MainPrefabs.InventoryCase, inventory.transform);
                inventoryCase.name = "Case" + i;
                inventoryCase.transform.localPosition = new Vector2(-0.8f + 0.8f * (i % 3), 0.8f - 0.8f * (i / 3));
                cases.Add(inventoryCase);
            }
            SceneKit.Set(inventory, "casesList", cases);
            GameObject casesDock = SceneKit.Obj("InventoryCases", inventory.transform, typeof(Button), typeof(SelectableDock), typeof(SwitchExplicitNavigation));
            SceneKit.Set(inventory, "selectableDock", casesDock.GetComponent<SelectableDock>());
            SwitchExplicitNavigation casesSwitch = casesDock.GetComponent<SwitchExplicitNavigation>();
            SceneKit.Set(casesSwitch, "selectable", casesDock.GetComponent<Button>());
            SceneKit.Set(casesSwitch, "selectableDock", casesDock.GetComponent<SelectableDock>());
            SceneKit.Set(transition, "inventoryCasesSwitch", casesSwitch);
            SceneKit.Set(inventory, "itemContainer", SceneKit.Obj("ItemContainer", ui));
            SceneKit.Set(inventory, "holdItemCanvas", SceneKit.Obj("HoldItemCanvas", ui).transform);

            // The trash, above the cases, slides in (x 15.5) while an item is held and out (x 17.5) otherwise.
            ItemTrash trash = At("ItemTrash", ui, 17.5f, 5.3f, typeof(Button), typeof(Animator), typeof(RedirectNavigation), typeof(ItemTrash)).GetComponent<ItemTrash>();
            SceneKit.Set(trash, "posXRange", new Vector2(15.5f, 17.5f));
            SceneKit.Set(trash, "minDistance", 0.5f);

            // Artifacts line up along the top edge; their counters stack on the left.
            ArtifactManager artifacts = At("ArtifactManager", ui, 7f, 8.7f, typeof(ArtifactManager)).GetComponent<ArtifactManager>();
            HorizontalLayoutGroup grid = SceneKit.Obj<HorizontalLayoutGroup>("ArtifactGrid", artifacts.transform);
            ((RectTransform)grid.transform).sizeDelta = new Vector2(9f, 0.5f);
            SceneKit.Set(artifacts, "gridLayout", grid);
            SceneKit.Set(artifacts, "artifactPrefab", MainPrefabs.Artifact);
            SceneKit.Set(artifacts, "invisiblePosGridLayoutPrefab", MainPrefabs.ArtifactSlot);
            VerticalLayoutGroup counts = At("ArtifactCounts", ui, 0.5f, 3f).AddComponent<VerticalLayoutGroup>();
            ((RectTransform)counts.transform).sizeDelta = new Vector2(0.5f, 5f);
            SceneKit.Set(artifacts, "artifactCountLayout", counts.transform);
            ArtifactMoveArrow left = At("ArtifactLeftArrow", artifacts.transform, -5f, 0f, typeof(Image), typeof(ArtifactMoveArrow)).GetComponent<ArtifactMoveArrow>();
            SceneKit.Set(left, "goLeft", true);
            SceneKit.Set(artifacts, "leftArrow", left);
            SceneKit.Set(artifacts, "rightArrow", At("ArtifactRightArrow", artifacts.transform, 5f, 0f, typeof(Image), typeof(ArtifactMoveArrow)).GetComponent<ArtifactMoveArrow>());
            // A page of the dock is one line of ArtifactManager's maxArtifactByLine (18) artifacts.
            // Down from the row leads to the shared redirect, which leads to the screen in view.
            SelectableDock artifactDock = SceneKit.Obj("ArtifactDock", artifacts.transform, typeof(Selectable), typeof(SelectableDock)).GetComponent<SelectableDock>();
            artifactDock.GetComponent<Selectable>().navigation = SceneKit.Edges(null, redirect);
            SceneKit.Set(artifactDock, "gridSize", new Vector2Int(18, 1));
            SceneKit.Set(artifacts, "selectableDock", artifactDock);

            PuzzleControlsHelp help = SceneKit.Obj<PuzzleControlsHelp>("PuzzleControlsHelp", ui);
            SceneKit.Set(help, "inPos", new Vector2(8f, -1f));
            SceneKit.Set(help, "outPos", new Vector2(8f, 0.4f));
            // The mouse-button glyphs beside the hints turn into the pad's A, X and Y under the gamepad.
            string[][] glyphs = { new[] { "Mouse_Left", "Pad_A" }, new[] { "Mouse_Right", "Pad_X" }, new[] { "Mouse_Middle", "Pad_Y" } };
            foreach (string[] glyph in glyphs)
            {
                ControllerImageSwap swap = SceneKit.Obj("Glyph", help.transform, typeof(Image), typeof(ControllerImageSwap)).GetComponent<ControllerImageSwap>();
                SceneKit.Set(swap, "baseSprite", Glyph(glyph[0]));
                SceneKit.Set(swap, "controllerSprite", Glyph(glyph[1]));
            }
        }

        /// <summary>
        /// Main and the grid. TableauUIManager's object stacks the rows (its VerticalLayoutGroup), so
        /// its other parts (pool, clue parents, size text) stand beside it.
        /// </summary>
        private static void BuildPuzzle(Transform picross, PlayerInput playerInput)
        {
            Main main = SceneKit.Obj<Main>("Main", picross);
            SceneKit.Set(main, "defaultClassSO", SceneKit.Asset<ClassSO>("ClassSO/Soldier"));
            main.globalStatsSO = SceneKit.Asset<GlobalStatsSO>("GlobalStatsSO/GlobalStats");
            SceneKit.Set(main, "settingsSO", SceneKit.Asset<SettingsSO>("SettingsSO/Settings"));
            SceneKit.Set(main, "artifactPrefab", MainPrefabs.Artifact);
            SceneKit.Set(main, "itemPrefab", MainPrefabs.Item);
            SceneKit.Set(main, "artifactCountVFXPrefab", MainPrefabs.ArtifactCountVFX);

            GameObject tableauObject = At("Tableau", picross, 8f, 4f, typeof(VerticalLayoutGroup), typeof(TableauUIManager));
            ((RectTransform)tableauObject.transform).sizeDelta = new Vector2(5f, 5f);
            TableauUIManager tableau = tableauObject.GetComponent<TableauUIManager>();
            SceneKit.Set(tableau, "main", main);
            SceneKit.Set(tableau, "tableauUi", tableau);
            SceneKit.Set(tableau, "playerInput", playerInput);
            SceneKit.Set(tableau, "casePrefab", MainPrefabs.Tile);
            SceneKit.Set(tableau, "horizontalLayoutPrefab", MainPrefabs.Row);
            SceneKit.Set(tableau, "indiceHPrefab", MainPrefabs.IndiceH);
            SceneKit.Set(tableau, "indiceVPrefab", MainPrefabs.IndiceV);
            SceneKit.Set(tableau, "indiceHParent", SceneKit.Obj("RowClues", picross));
            SceneKit.Set(tableau, "indiceVParent", SceneKit.Obj("ColumnClues", picross));
            SceneKit.Set(tableau, "tilePoolParent", SceneKit.Obj("TilePool", picross).transform);
            SceneKit.Set(tableau, "sizeText", At("SizeText", picross, 8f, 7.2f, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            // The grid's dock: focus given to it passes to a cell, and past the grid's right edge lies the inventory.
            Selectable tableauDock = SceneKit.Obj("TableauDock", picross, typeof(Selectable), typeof(SelectableDock)).GetComponent<Selectable>();
            tableauDock.navigation = SceneKit.Edges(null, null, null, MainScreens.InventoryCases());
            SceneKit.Set(tableau, "selectableDock", tableauDock.GetComponent<SelectableDock>());
            // The puzzle coming in (SceneTransition.MoveIn) hands the focus to the grid, as does the map's
            // redirect (left of the inventory) while the puzzle is up.
            SceneKit.Add<Selectable>(picross.gameObject);
            SceneKit.Add<RedirectNavigation>(picross.gameObject).SetRedirectSelectable(tableauDock);
        }

        /// <summary>The floor map: nodes within a 3.5 radius around (8, 4.5), the boss above.</summary>
        private static void BuildMap(Transform map, RedirectNavigation redirect)
        {
            NodeMap nodeMap = At("NodeMap", map, 8f, 4.5f, typeof(NodeMap)).GetComponent<NodeMap>();
            SceneKit.Set(nodeMap, "mapRadius", 3.5f);
            SceneKit.Set(nodeMap, "mapOffset", new Vector2(0f, -0.3f));
            SceneKit.Set(nodeMap, "bossPos", new Vector2(0f, 3.6f));
            SceneKit.Set(nodeMap, "nodeOffsetNoiseMax", 0.05f);
            SceneKit.Set(nodeMap, "nodePrefab", MainPrefabs.MapNode);
            SceneKit.Set(nodeMap, "pathPrefab", MainPrefabs.Path);
            SceneKit.Set(nodeMap, "selectableBossAnimator", SceneKit.Obj<Animator>("BossSpawn", map));
            SceneKit.Set(nodeMap, "redirectNavigation", redirect);
            SceneKit.Set(nodeMap, "inventoryCasesSelectable", MainScreens.InventoryCases());
            SceneKit.Set(nodeMap, "MNSO_Picross_List", Enumerable.Range(0, 6).Select(i => SceneKit.Asset<MapNodeSO>("MapNodeSO/Place/Puzzle" + i)).ToList());
            SceneKit.Set(nodeMap, "MNSO_ExtraRandomPlacesList", new[] { "Campfire", "Shop", "Altar" }.Select(n => SceneKit.Asset<MapNodeSO>("MapNodeSO/Place/" + n)).ToList());
        }

        /// <summary>The pause button (also the Start action) and the pause dock with its buttons.</summary>
        private static void BuildPause(Transform canvas, PlayerInput playerInput)
        {
            // The dock slides up to the Pause object's position (its anchoredPosition 0), the middle of the view.
            PauseManager pause = At("Pause", canvas, 8f, 4.5f, typeof(PauseManager)).GetComponent<PauseManager>();
            Button pauseButton = SceneKit.Button("PauseButton", pause.transform, pause, "PauseSwap");
            pauseButton.transform.localPosition = new Vector2(7.8f, 4.2f);
            InputActionToUIButton startAction = SceneKit.Add<InputActionToUIButton>(pauseButton.gameObject);
            SceneKit.Set(startAction, "actionReference", InputActionReference.Create(playerInput.actions["Start"]));
            // Start leaves the focus where the pause puts it (Resume) and the unpause puts it back: the
            // button takes no focus, neither from the action nor from its own press (no navigation).
            SceneKit.Set(startAction, "selectOnAction", false);
            pauseButton.navigation = new Navigation { mode = Navigation.Mode.None };
            // The Start glyph over the button, shown only under the gamepad.
            SceneKit.Set(startAction, "gamepadHintSprite", Glyph("Pad_Start"));
            GameObject dock = SceneKit.Obj("PauseDock", pause.transform);
            SceneKit.Set(pause, "pauseDockRectTransform", dock.transform);
            Button resume = SceneKit.Button("ResumeButton", dock.transform, pause, "PauseSwap");
            SceneKit.Set(pause, "playSelectable", resume);
            Button home = SceneKit.Button("HomeButton", dock.transform, pause, "HomeButton");
            GameObject validation = At("HomeValidation", dock.transform, 1.5f, -0.5f);
            SceneKit.Set(pause, "homeValidationPart", validation.transform);
            Button validate = SceneKit.Button("HomeValidationButton", validation.transform, pause, "HomeValidationButton");
            SceneKit.Set(pause, "homeValidationButton", validate);
            // Resume over Home, the confirmation beside Home; gamepad moves stay within the dock.
            resume.transform.localPosition = new Vector2(0f, 0.5f);
            home.transform.localPosition = new Vector2(0f, -0.5f);
            resume.navigation = SceneKit.Edges(null, home);
            home.navigation = SceneKit.Edges(resume, null, null, validate);
            validate.navigation = SceneKit.Edges(null, null, home);
        }

        /// <summary>
        /// The inventory cases' edges (SwitchExplicitNavigation: 0 on the map and the puzzle, 1 on the
        /// rewards): left leads to the map's redirect, on the rewards to the lever; up to the trash,
        /// which leads back down to them (ItemTrash selects its down once an item is thrown) and,
        /// hidden, passes the focus back to them.
        /// </summary>
        private static void InventoryCasesNavigation(Button mapRedirect, Button lever)
        {
            SwitchExplicitNavigation casesSwitch = Object.FindFirstObjectByType<SwitchExplicitNavigation>();
            Selectable cases = (Selectable)SceneKit.Get(casesSwitch, "selectable");
            Selectable trash = Object.FindFirstObjectByType<ItemTrash>().GetComponent<Selectable>();
            trash.navigation = SceneKit.Edges(null, cases);
            trash.GetComponent<RedirectNavigation>().SetRedirectSelectable(cases);
            Navigation toMap = SceneKit.Edges(trash, null, mapRedirect);
            Navigation toRewards = SceneKit.Edges(trash, null, lever);
            SceneKit.Set(casesSwitch, "navigationArray", new[] { toMap, toRewards });
            cases.navigation = toMap;
        }

        /// <summary>Glyph art is missing: blank placeholder PNGs, one per glyph, so a swap shows.</summary>
        private static Sprite Glyph(string png)
        {
            return SceneKit.Asset<Sprite>("Glyphs/" + png);
        }

        /// <summary>ArtifactManager's count actions: each artifact with a counter fires Main's On{Name}CountAction.</summary>
        private static void JoinCountActions(ArtifactManager artifacts, Main main)
        {
            List<ArtifactSOCountAction> actions = new List<ArtifactSOCountAction>();
            foreach (MethodInfo method in typeof(Main).GetMethods().Where(m => m.Name.StartsWith("On") && m.Name.EndsWith("CountAction")))
            {
                string artifactName = method.Name.Substring(2, method.Name.Length - "On".Length - "CountAction".Length);
                ArtifactSO artifactSO = (ArtifactSO)AutoWire.LoadAsset(typeof(ArtifactSO), "ASO_" + artifactName);
                if (artifactSO != null)
                {
                    ArtifactSOCountAction action = new ArtifactSOCountAction { countActionASO = artifactSO, countActionEvent = new UnityEvent() };
                    action.countActionEvent.AddPersistentListener(main, method.Name);
                    actions.Add(action);
                }
            }
            SceneKit.Set(artifacts, "artifactSOActions", actions.ToArray());
        }
    }
}
