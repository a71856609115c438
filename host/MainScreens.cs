using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The screens of the "Main" scene that SceneTransition slides in and out (rewards, campfire,
    /// shop, chamber of time, workshop, altar, next floor, defeat, class XP, run summary), built in
    /// the roots SceneTransition holds (their scripts move transform.root); the boss docks, the
    /// tutorial guide and the unlock popups; the prefabs these Instantiate that are not shared.
    /// Runs after SceneTransition (with its roots), NodeMap, the docks, the camera, PlayerInput and
    /// MainPrefabs exist, and before the scene's AutoWire.
    /// </summary>
    public static class MainScreens
    {
        private static SceneTransition transition;

        private static readonly Color[] rarityColors = { Color.white, Color.green, new Color(0.3f, 0.5f, 1f), new Color(1f, 0.6f, 0f) };

        public static void Build(Transform canvas)
        {
            transition = Object.FindFirstObjectByType<SceneTransition>();

            BuildRewards();
            BuildCampfire();
            BuildShop();
            BuildChamberOfTime();
            BuildWorkshop();
            BuildAltar();
            BuildFloorIncrease();
            BuildDefeat();
            BuildTutorial();
            BuildBossDocks(canvas);
            BuildUnlockPopups(canvas);
        }

        /// <summary>An object of a screen, placed from the middle of the view (8, 4.5).</summary>
        private static GameObject Place(GameObject go, float x, float y)
        {
            return At(go, 8f + x, 4.5f + y);
        }

        private static GameObject At(GameObject go, float x, float y)
        {
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        private static Button LabelledButton(string name, Transform parent, string label, Object target = null, string method = null)
        {
            Button button = SceneKit.Button(name, parent, target, method);
            SceneKit.Text(name + "Text", button.transform, label);
            return button;
        }

        /// <summary>The Skip/Continue button of a place: slides its screen out and the map in, then calls the place.</summary>
        private static SkipWindowButton SkipButton(string name, Transform root, Object target = null, string method = null)
        {
            Button button = LabelledButton(name, root, "Skip");
            Place(button.gameObject, 0, -3);
            button.onClick.AddPersistentListener(transition, "MoveOut", root);
            if (target != null)
            {
                button.onClick.AddPersistentListener(target, method);
            }
            else
            {
                button.onClick.AddPersistentListener(transition, "MoveIn", transition.nodeMapRoot);
            }
            return SceneKit.Add<SkipWindowButton>(button.gameObject);
        }

        /// <summary>Gamepad focus landing on go passes on to the given selectable.</summary>
        private static RedirectNavigation Redirect(GameObject go, Selectable to)
        {
            RedirectNavigation redirect = SceneKit.Add<RedirectNavigation>(go);
            redirect.SetRedirectSelectable(to);
            return redirect;
        }

        /// <summary>
        /// Gamepad focus entering the screen (SceneTransition.MoveIn), or led to it by the shared redirect
        /// (left of the inventory, below the artifact row), passes on to the given selectable. Refocus
        /// does not land on the screen's root, which lies at the view's corner.
        /// </summary>
        private static RedirectNavigation ScreenRedirect(Transform root, Selectable to)
        {
            SceneKit.Add<Selectable>(root.gameObject);
            SceneKit.Add<NotAutoFocusSelectable>(root.gameObject);
            return Redirect(root.gameObject, to);
        }

        /// <summary>The Selectable of the artifact row at the top of the screen (ArtifactManager's dock).</summary>
        private static Selectable ArtifactRow()
        {
            return ((SelectableDock)SceneKit.Get(Object.FindFirstObjectByType<ArtifactManager>(), "selectableDock")).GetComponent<Selectable>();
        }

        /// <summary>The gamepad edges of a place's entry: Skip below it, the inventory cases on its right; up from Skip leads back to it.</summary>
        private static void PlaceEdges(Selectable entry, Selectable skip)
        {
            entry.navigation = SceneKit.Edges(null, skip, null, InventoryCases());
            SkipEdges(skip, entry);
        }

        /// <summary>
        /// Up from a place's Skip leads to what stands above it, right to the inventory cases; its other
        /// moves stay on it, so none lands on a screen out of view (they lie below this one).
        /// </summary>
        private static void SkipEdges(Selectable skip, Selectable up)
        {
            skip.navigation = SceneKit.Edges(up, null, null, InventoryCases());
        }

        /// <summary>A slot holding one item: the shared inventory case, not fillable by hand unless said.</summary>
        private static InventoryCase Case(string name, Transform parent, bool manualFill, bool forAltar = false)
        {
            GameObject go = Object.Instantiate(MainPrefabs.InventoryCase, parent);
            go.name = name;
            InventoryCase inventoryCase = go.GetComponent<InventoryCase>();
            SceneKit.Set(inventoryCase, "canBeManualFill", manualFill);
            SceneKit.Set(inventoryCase, "forAltar", forAltar);
            return inventoryCase;
        }

        /// <summary>The inventory cases' dock, which leads into the cases.</summary>
        public static Selectable InventoryCases()
        {
            return Object.FindFirstObjectByType<InventoryDock>().transform.Find("InventoryCases").GetComponent<Selectable>();
        }

        /// <summary>A gamepad navigation group, on an object that is itself selectable.</summary>
        private static SelectableDock Dock(string name, Transform parent)
        {
            return SceneKit.Obj(name, parent, typeof(Selectable), typeof(SelectableDock)).GetComponent<SelectableDock>();
        }

        private static void BuildRewards()
        {
            Transform root = transition.rewardsRoot;
            RewardsManager rewards = SceneKit.Obj<RewardsManager>("Rewards", root);
            SceneKit.Set(rewards, "itemPrefab", MainPrefabs.Item);
            SceneKit.Set(rewards, "chooseTextExtraColor", new Color(1f, 0.63f, 0.34f));
            Button skip = SkipButton("RewardsSkipButton", root, rewards, "Skip").GetComponent<Button>();
            SceneKit.Set(rewards, "skipButton", skip);

            Button lever = LabelledButton("Lever", root, "");
            Place(lever.gameObject, 3, 0);
            RerollArtifactButton reroll = SceneKit.Add<RerollArtifactButton>(lever.gameObject);
            lever.onClick.AddPersistentListener(reroll, "Pull");
            SceneKit.Set(reroll, "priceText", lever.GetComponentInChildren<TextMeshProUGUI>());
            SceneKit.Set(reroll, "rectTransform", lever.transform);
            SceneKit.Set(reroll, "redirectNavigation", Redirect(lever.gameObject, skip));
            SceneKit.Set(reroll, "basePriceColor", Color.white);
            SceneKit.Set(reroll, "expensiveColor", Color.red);
            SceneKit.Set(rewards, "rerollButton", lever);
            // Gamepad focus entering the screen goes to the lever (SceneTransition.MoveIn), as does the
            // shared redirect (below the artifact row) while the screen is up.
            ScreenRedirect(root, lever);

            // The artifact roulettes in a row, and the two markers of taken / allowed artifacts beside them.
            SelectableDock roulettes = Dock("Roulettes", root);
            Place(roulettes.gameObject, 0, 1);
            // From the row of roulettes, down leads to Skip and right to the lever.
            roulettes.GetComponent<Selectable>().navigation = SceneKit.Edges(null, skip, null, lever);
            SceneKit.Set(rewards, "artifactSelectableDock", roulettes);
            SceneKit.Set(rewards, "rouletteLootArray", Enumerable.Range(0, 8).Select(i => Roulette(i, roulettes.transform)).ToArray());
            Transform marks = Place(SceneKit.Obj("SlotMarks", root), -4.5f, 0).transform;
            RectTransform[] slots = Enumerable.Range(0, 9).Select(i => (RectTransform)At(SceneKit.Obj("Mark" + i, marks), 0, i * 0.5f).transform).ToArray();
            foreach (string field in new[] { "selectedSlotVerticalLine", "maxSelectedSlotVerticalLine" })
            {
                SelectedSlotVerticalLine line = SceneKit.Obj<SelectedSlotVerticalLine>(field, marks);
                SceneKit.Set(line, "allIndexRectTransform", slots);
                SceneKit.Set(line, "cellYSize", 0.5f);
                SceneKit.Set(line, "rectTransform", line.transform);
                SceneKit.Set(rewards, field, line);
            }

            TimeReward time = SceneKit.Obj<TimeReward>("TimeReward", root);
            SceneKit.Set(time, "timeCircles", Enumerable.Range(0, 4).Select(i => SceneKit.Obj<Image>("Circle" + i, time.transform)).ToArray());
            SceneKit.Set(time, "timeCircleColors", rarityColors);
            SceneKit.Set(time, "timeDockTarget", Object.FindFirstObjectByType<TimeDock>().transform);
            SceneKit.Set(rewards, "timeReward", time);

            GoldReward gold = SceneKit.Obj<GoldReward>("GoldReward", root);
            SceneKit.Set(gold, "coinPrefab", CoinPrefab());
            SceneKit.Set(gold, "spawnAnchoredPosXRange", new Vector2(-0.5f, 0.5f));
            SceneKit.Set(gold, "spawnAnchoredPosY", 1f);
            SceneKit.Set(gold, "inventoryDockTarget", Object.FindFirstObjectByType<InventoryDock>().transform);
            SceneKit.Set(rewards, "goldReward", gold);

            SceneKit.Set(rewards, "statsReward", SceneKit.Obj<StatsReward>("StatsReward", root));

            // The item wheel: eight slices, and the three cases its items drop into.
            // Left of the three cases, not at the screen's corner where refocus looks first.
            ItemRoulette wheel = Place(SceneKit.Obj("ItemRoulette", root, typeof(ItemRoulette)), -3, -2).GetComponent<ItemRoulette>();
            SceneKit.Set(wheel, "highlightColor", new[] { Color.grey, Color.white, Color.green, new Color(1f, 0.6f, 0f) });
            SceneKit.Set(wheel, "selectableDock", Dock("WheelDock", wheel.transform));
            SceneKit.Set(wheel, "textArray", Enumerable.Range(0, 8).Select(i => SceneKit.Text("Slice" + i, wheel.transform)).ToArray());
            SceneKit.Set(wheel, "highlightArray", Enumerable.Range(0, 8).Select(i => SceneKit.Obj<Image>("SliceHighlight" + i, wheel.transform)).ToArray());
            SceneKit.Set(wheel, "highlightParticles", Enumerable.Range(0, 3).Select(i => SceneKit.Obj<ParticleSystem>("CaseParticles" + i, wheel.transform)).ToArray());
            InventoryCase[] rewardCases = Enumerable.Range(0, 3).Select(i => Place(Case("RewardCase" + i, root, false).gameObject, i - 1, -2).GetComponent<InventoryCase>()).ToArray();
            SceneKit.Set(wheel, "inventoryCases", rewardCases);
            // The cases' edges are their items' (each case is the dock of its item): in a row from the
            // wheel to the inventory, the roulettes above, Skip below.
            for (int i = 0; i < 3; i++)
            {
                rewardCases[i].GetComponent<Selectable>().navigation = SceneKit.Edges(roulettes.GetComponent<Selectable>(), skip,
                    i > 0 ? rewardCases[i - 1].GetComponent<Selectable>() : wheel.transform.Find("WheelDock").GetComponent<Selectable>(),
                    i < 2 ? rewardCases[i + 1].GetComponent<Selectable>() : InventoryCases());
            }
            SkipEdges(skip, rewardCases[1].GetComponent<Selectable>());
            SceneKit.Set(rewards, "itemRoulette", wheel);
        }

        /// <summary>One artifact reel: the loot lands in its Slot, where the player takes it.</summary>
        private static RouletteLoot Roulette(int index, Transform parent)
        {
            // The reel is itself the dock of its loot: focus given to it (after a pick) passes to its loot.
            GameObject go = At(SceneKit.Obj("Roulette" + index, parent, typeof(Selectable), typeof(SelectableDock), typeof(Animator), typeof(RouletteLoot)), index - 3.5f, 0);
            RouletteLoot loot = go.GetComponent<RouletteLoot>();
            SceneKit.Set(loot, "animator", go.GetComponent<Animator>());
            SceneKit.Set(loot, "selectableDock", go.GetComponent<SelectableDock>());
            GameObject line = SceneKit.Obj("Line", go.transform);
            SceneKit.Set(loot, "lootVerticalLine", line);
            SceneKit.Set(loot, "emptyVerticalCell", SceneKit.Obj("EmptyCell", line.transform).transform);
            SceneKit.Set(loot, "nothingText", SceneKit.Text("NothingText", go.transform, "-").gameObject);
            SceneKit.Set(loot, "rouletteChild", SceneKit.Obj("Slot", go.transform).transform);
            SceneKit.Set(loot, "artifactMaterial", new Material());
            SceneKit.Set(loot, "rarityColors", rarityColors);
            SceneKit.Set(loot, "openGridUpY", 0.5f);
            SceneKit.Set(loot, "openCloseGridDuration", new Vector2(0.3f, 0.3f));
            return loot;
        }

        private static GameObject CoinPrefab()
        {
            GameObject coin = SceneKit.Prefab("Coin", typeof(Image), typeof(Rigidbody2D), typeof(Coin));
            SceneKit.Set(coin.GetComponent<Coin>(), "rb", coin.GetComponent<Rigidbody2D>());
            SceneKit.Set(coin.GetComponent<Coin>(), "rectTransform", coin.transform);
            AutoWire.Wire(new[] { coin }, true);
            return coin;
        }

        private static void BuildCampfire()
        {
            Transform root = transition.campfireRoot;
            CampfireManager campfire = Place(SceneKit.Obj("Campfire", root, typeof(CampfireManager)), 0, 0).GetComponent<CampfireManager>();
            GameObject basePart = SceneKit.Obj("BasePart", campfire.transform);
            SceneKit.Set(campfire, "basePart", basePart);
            SceneKit.Set(campfire, "campfireText", SceneKit.Text("CampfireText", basePart.transform));
            GameObject maxHPPart = SceneKit.Obj("MaxHPPart", campfire.transform);
            SceneKit.Set(campfire, "maxHPPart", maxHPPart);
            InventoryCase campfireCase = Case("CampfireCase", maxHPPart.transform, false);
            At(campfireCase.gameObject, 0, -1.5f);
            SceneKit.Set(campfire, "inventoryCase", campfireCase);
            SceneKit.Set(campfire, "caseSelectable", campfireCase.GetComponent<Selectable>());
            Button skip = SkipButton("CampfireSkipButton", root).GetComponent<Button>();
            PlaceEdges(campfireCase.GetComponent<Selectable>(), skip);
            SceneKit.Set(campfire, "skipButton", skip);
            SceneKit.Set(campfire, "skipButtonSelectable", skip);
            // The campfire points its redirect, the screen's, at the case or Skip; up from Skip below full HP leads to the artifact row.
            SceneKit.Set(campfire, "redirectNavigation", ScreenRedirect(root, skip));
            SceneKit.Set(campfire, "artifactDockSelectable", ArtifactRow());
            SceneKit.Set(campfire, "possibleHPMaxItemSO", new[] { "GoldPouch", "SandVial", "Hourglass", "Magnet" }.Select(Item).ToArray());
        }

        private static ItemSO Item(string name)
        {
            return SceneKit.Asset<ItemSO>("ItemSO/Finished/" + name);
        }

        private static void BuildShop()
        {
            Transform root = transition.shopRoot;
            ShopManager shop = SceneKit.Obj<ShopManager>("Shop", root);
            SkipWindowButton skip = SkipButton("ShopSkipButton", root);
            Selectable stands = ItemShop(shop, root, skip, "Shop");
            ArtifactShop slot = SceneKit.Obj<ArtifactShop>("ArtifactShop", root);
            Place(slot.gameObject, 0, -1.5f);
            Selectable artifact = ArtifactSlot(slot, skip);
            // Top to bottom: the stands, the artifact for sale, Skip.
            Navigation standsEdges = stands.navigation;
            standsEdges.selectOnDown = artifact;
            stands.navigation = standsEdges;
            Navigation artifactEdges = artifact.navigation;
            artifactEdges.selectOnUp = stands;
            artifact.navigation = artifactEdges;
            SceneKit.Set(shop, "artifactShops", new[] { slot });
        }

        /// <summary>The item stands of a shop, side by side, with the canvas their items sit on; returns their dock's Selectable.</summary>
        private static Selectable ItemShop(SpecificItemShop shop, Transform root, SkipWindowButton skip, string standType)
        {
            SceneKit.Set(shop, "itemStandPrefab", StandPrefab(standType));
            SceneKit.Set(shop, "skipButton", skip.GetComponent<Button>());
            SceneKit.Set(shop, "itemPrefab", MainPrefabs.Item);
            HorizontalLayoutGroup stands = SceneKit.Obj<HorizontalLayoutGroup>("Stands", root);
            stands.spacing = 0.5f;
            ((RectTransform)stands.transform).sizeDelta = new Vector2(4f, 1.5f);
            Place(stands.gameObject, 0, 1);
            SceneKit.Set(shop, "itemStandContainerTransform", stands.transform);
            SceneKit.Set(shop, "itemCanvas", SceneKit.Obj("Items", root).transform);
            // The stands' outer edges: Skip below, the inventory on the right.
            SelectableDock standsDock = Dock("StandsDock", root);
            PlaceEdges(standsDock.GetComponent<Selectable>(), skip.GetComponent<Button>());
            SceneKit.Set(shop, "selectableDock", standsDock);
            ScreenRedirect(root, standsDock.GetComponent<Selectable>());
            return standsDock.GetComponent<Selectable>();
        }

        /// <summary>A stand: the item's name and price over the case its item sits in.</summary>
        private static GameObject StandPrefab(string standType)
        {
            GameObject prefab = SceneKit.Prefab("ItemStand" + standType, typeof(ItemShopStand));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(1f, 1.5f);
            ItemShopStand stand = prefab.GetComponent<ItemShopStand>();
            SetEnum(stand, "standType", standType);
            stand.itemNameText = SceneKit.Text("ItemName", prefab.transform);
            stand.itemPriceText = SceneKit.Text("ItemPrice", prefab.transform);
            InventoryCase standCase = Case("StandCase", prefab.transform, false);
            stand.backItem = standCase.gameObject;
            SceneKit.Set(stand, "inventoryCase", standCase);
            SceneKit.Set(stand, "selectableDock", standCase.GetComponent<SelectableDock>());
            SceneKit.Set(stand, "basePriceTextColor", Color.white);
            SceneKit.Set(stand, "overPriceTextColor", Color.red);
            AutoWire.Wire(new[] { prefab }, true);
            // The stand's item is runtime state (SetItem), not an inspector value: AutoWire filled the public field.
            Object.DestroyImmediate(stand.item.gameObject);
            stand.item = null;
            return prefab;
        }

        /// <summary>Sets an enum field from the name of its value.</summary>
        private static void SetEnum(object target, string field, string enumName)
        {
            System.Reflection.FieldInfo f = SceneKit.Field(target, field);
            f.SetValue(target, System.Enum.Parse(f.FieldType, enumName));
        }

        /// <summary>An artifact for sale: it appears at SpawnPos, under Artifacts, where the player takes it.</summary>
        private static Selectable ArtifactSlot(ArtifactShop slot, SkipWindowButton skip)
        {
            SceneKit.Set(slot, "spawnPos", SceneKit.Obj("SpawnPos", slot.transform).transform);
            SceneKit.Set(slot, "artifactCanvas", SceneKit.Obj("Artifacts", slot.transform).transform);
            SelectableDock dock = Dock("ArtifactDock", slot.transform);
            PlaceEdges(dock.GetComponent<Selectable>(), skip.GetComponent<Button>());
            SceneKit.Set(slot, "caseSelectableDock", dock);
            SceneKit.Set(slot, "caseSelectable", dock.GetComponent<Selectable>());
            SceneKit.Set(slot, "priceText", SceneKit.Text("ArtifactPrice", slot.transform));
            SceneKit.Set(slot, "basePriceTextColor", Color.white);
            SceneKit.Set(slot, "overPriceTextColor", Color.red);
            SceneKit.Set(slot, "skipWindowButton", skip);
            return dock.GetComponent<Selectable>();
        }

        private static void BuildChamberOfTime()
        {
            Transform root = transition.chamberOfTimeRoot;
            SpecificItemShop chamber = SceneKit.Obj<SpecificItemShop>("ChamberOfTime", root);
            ItemShop(chamber, root, SkipButton("ChamberSkipButton", root), "ChamberOfTime");
            SceneKit.Set(chamber, "itemsToDrop", new[] { "SandVial", "Hourglass", "FrozenClock" }.Select(Item).ToArray());
            SceneKit.Set(Object.FindFirstObjectByType<NodeMap>(), "chamberOfTimeManager", chamber);
        }

        private static void BuildWorkshop()
        {
            Transform root = transition.workshopRoot;
            WorkshopManager workshop = SceneKit.Obj<WorkshopManager>("Workshop", root);
            SceneKit.Set(workshop, "artifactToSpawn", SceneKit.Asset<ArtifactSO>("ArtifactSO/Finished/MerchantBag"));
            ScreenRedirect(root, ArtifactSlot(workshop, SkipButton("WorkshopSkipButton", root)));
        }

        private static void BuildAltar()
        {
            Transform root = transition.altarRoot;
            // The altar is the dock of what lies on it (its case, then the reward).
            AutelManager altar = Place(SceneKit.Obj("Altar", root, typeof(Selectable), typeof(SelectableDock), typeof(AutelManager)), 0, 0).GetComponent<AutelManager>();
            InventoryCase altarCase = Case("AltarCase", altar.transform, true, true);
            At(altarCase.gameObject, 0, -1);
            SceneKit.Set(altar, "altarCase", altarCase);
            SceneKit.Set(altar, "caseSelectable", altarCase.GetComponent<Selectable>());
            Button sacrifice = LabelledButton("SacrificeButton", root, "Sacrifice");
            Place(sacrifice.gameObject, 0, -2);
            sacrifice.onClick.AddPersistentListener(altar, "SetItemInCase");
            sacrifice.onClick.AddPersistentListener(altar, "SacrificeItem");
            SceneKit.Set(altar, "sacrificeButton", sacrifice.gameObject);
            SceneKit.Set(altar, "sacrificeSelectable", sacrifice);
            SkipWindowButton skip = SkipButton("AltarSkipButton", root);
            // An item left on the altar goes under its case, which hides with the altar.
            skip.GetComponent<Button>().onClick.AddPersistentListener(altar, "SetItemInCase");
            SceneKit.Set(altar, "skipWindowButton", skip);
            SceneKit.Set(altar, "skipButtonSelectable", skip.GetComponent<Selectable>());
            // Down leads to Skip until an item lies on the altar (then to the sacrifice: SetAutelNavigation).
            Selectable autel = altar.GetComponent<Selectable>();
            PlaceEdges(autel, skip.GetComponent<Button>());
            SceneKit.Set(altar, "autelSelectable", autel);
            SceneKit.Set(altar, "autelSelectableDock", altar.GetComponent<SelectableDock>());
            ScreenRedirect(root, autel);
        }

        private static void BuildFloorIncrease()
        {
            Transform root = transition.floorIncreaseRoot;
            FloorIncrease floor = SceneKit.Obj<FloorIncrease>("FloorIncrease", root);
            GameObject endless = Place(SceneKit.Obj("EndlessPart", root), 0, -2);
            SceneKit.Set(floor, "endlessPartTransform", endless.transform);
            Button continueButton = LabelledButton("ContinueButton", endless.transform, "Continue", floor, "ContinueButton");
            SceneKit.Set(floor, "continueButton", continueButton);
            // The screen's redirect: FloorIncrease points it at Continue once the floors to beat are beaten.
            // Until then the focus rests on the root, which leads up to the artifact row and right to the inventory.
            RedirectNavigation redirect = ScreenRedirect(root, null);
            SceneKit.Set(floor, "redirectNavigation", redirect);
            redirect.GetComponent<Selectable>().navigation = SceneKit.Edges(ArtifactRow(), null, null, InventoryCases());
            Button quitButton = LabelledButton("QuitButton", endless.transform, "Quit", floor, "QuitButton");
            At(quitButton.gameObject, 0, -1);
            // Continue leads up to the artifact row and down to Quit, Quit back up: no move leaves the screen.
            continueButton.navigation = SceneKit.Edges(ArtifactRow(), quitButton);
            quitButton.navigation = SceneKit.Edges(continueButton, null);
        }

        private static void BuildDefeat()
        {
            Transform defeatRoot = transition.defeatScreenRoot;
            // Its Selectable holds the gamepad focus while the defeat plays (HPDock's defeatSelectable).
            SceneKit.Obj("DefeatScreen", defeatRoot, typeof(DefeatScreenManager), typeof(Selectable));

            Transform xpRoot = transition.xpScreenRoot;
            ClassLevel classLevel = SceneKit.Obj<ClassLevel>("ClassLevel", xpRoot);
            SceneKit.Set(classLevel, "radius", 2f);
            SceneKit.Set(classLevel, "artifactPrefab", MainPrefabs.Artifact);
            SceneKit.Set(classLevel, "itemPrefab", MainPrefabs.Item);
            SceneKit.Set(classLevel, "textRewardPrefab", SceneKit.Prefab("TextReward", typeof(TextMeshProUGUI)));
            // The game scene holds no class selector (the menu's is destroyed by Main): a stand-in
            // that is inactive now and gone at the end of the first frame keeps AutoWire off the field.
            GameObject noSelector = new GameObject("NoClassSelector");
            noSelector.SetActive(false);
            SceneKit.Set(classLevel, "classSelector", noSelector.AddComponent<ClassSelector>());
            Object.Destroy(noSelector);

            Transform statsRoot = transition.defeatStatsRoot;
            DefeatStats stats = SceneKit.Obj<DefeatStats>("DefeatStats", statsRoot);
            SceneKit.Set(stats, "homeButton", Place(LabelledButton("MenuButton", statsRoot, "Menu", stats, "MenuButton").gameObject, 0, -3).GetComponent<Button>());
            // One row per puzzle difficulty, in a column on screen.
            GameObject completed = Place(SceneKit.Obj("CompletedPuzzles", statsRoot, typeof(VerticalLayoutGroup)), 4, 0);
            ((RectTransform)completed.transform).sizeDelta = new Vector2(1f, 3f);
            SceneKit.Set(stats, "puzzleCompletedContainer", completed.transform);
            GameObject part = SceneKit.Prefab("CompletedPuzzle", typeof(PuzzleCompletedPartDefeatStats));
            ((RectTransform)part.transform).sizeDelta = new Vector2(1f, 0.5f);
            SceneKit.Set(part.GetComponent<PuzzleCompletedPartDefeatStats>(), "countText", SceneKit.Text("CompletedCount", part.transform));
            SceneKit.Set(part.GetComponent<PuzzleCompletedPartDefeatStats>(), "icon", SceneKit.Obj<Image>("Icon", part.transform));
            AutoWire.Wire(new[] { part }, true);
            SceneKit.Set(stats, "completedPuzzlePrefab", part);
        }

        /// <summary>
        /// The guide and its steps. The game calls for the next step at fixed moments (the tutorial
        /// map, its first puzzle's lines at steps 3, 5, 7 and 8, the rewards, Skip, the boss): a step
        /// that closes the dialogue waits for that call, one that does not runs on into the next.
        /// </summary>
        private static void BuildTutorial()
        {
            Transform root = SceneKit.Obj("TutorialRoot", null).transform;
            TutorialManager tutorial = SceneKit.Obj<TutorialManager>("Tutorial", root);
            SceneKit.Set(tutorial, "firstPuzzle", SceneKit.Asset<Texture2D>("Tutorial/FirstPuzzle"));
            GameObject guide = SceneKit.Obj("Guide", root);
            SceneKit.Set(tutorial, "invisibleCache", guide.transform);
            GameObject box = SceneKit.Obj("DialogueBox", guide.transform);
            SceneKit.Set(tutorial, "dialogueBoxTransform", box.transform);
            SceneKit.Set(tutorial, "dialogueText", SceneKit.Text("DialogueText", box.transform));
            SceneKit.Set(tutorial, "dialogueArrowTransofrm", SceneKit.Obj("DialogueArrow", box.transform).transform);
            GameObject cross = SceneKit.Obj("CrossBoy", guide.transform, typeof(Animator));
            SceneKit.Set(tutorial, "crossBoyAnimator", cross.GetComponent<Animator>());
            SceneKit.Set(tutorial, "crossBoyRectTransform", cross.transform);
            bool[] closes = { true, false, true, false, true, false, true, true, true, true, true, true, true, true, true, true };
            SceneKit.Set(tutorial, "tutorialSteps", closes.Select((close, i) => new TutorialManager.TutorialStep
            {
                closeDialogue = close,
                crossPos = new Vector2(-3f, 1f),
                dialogueList = new List<LocalizedString> { new LocalizedString("Game", "ID_Tutorial_Step" + i) },
                arrowsToActivate = new List<GameObject>(),
                arrowsToDesactivate = new List<GameObject>(),
            }).ToList());
            SceneKit.Set(Object.FindFirstObjectByType<HPDock>(), "tutorialRoot", root);
        }

        private static void BuildBossDocks(Transform canvas)
        {
            BossDock boss = At(SceneKit.Obj("BossDock", canvas, typeof(BossDock)), 8f, 7.5f).GetComponent<BossDock>();
            // Art is missing: four empty stages of the boss's life background.
            SceneKit.Set(boss, "lifeBackgroundSprites", new Sprite[4]);
            SceneKit.Set(boss, "M_BlendFullscreen", new Material { name = "M_BlendFullscreen" });
            SceneKit.Set(boss, "M_Shield", new Material { name = "M_Shield" });
            SceneKit.Set(boss, "outInPosX", new Vector2(8f, 2000f));
            SceneKit.Set(boss, "clampMaskPosY", new Vector2(-1f, 0f));
            SceneKit.Set(boss, "baseTextColor", Color.white);
            SceneKit.Set(boss, "damageColor", Color.red);
            SceneKit.Set(boss, "gainLoseArrow", SceneKit.Obj<GainLoseArrow>("BossGainLoseArrow", boss.transform));
            Transform details = SceneKit.Obj("BossDetailsRoot", null).transform;
            details.localPosition = (Vector2)SceneKit.Get(transition, "incomingPos");
            SceneKit.Set(boss, "bossDetailsRoot", details);
            SceneKit.Set(boss, "detailsBossDescription", SceneKit.Text("BossDescription", details));

            SceneKit.Obj<ExtraDock>("ExtraDock", canvas);

            GameObject invert = SceneKit.Obj("InvertScreen", canvas, typeof(InvertScreen), typeof(LookAxisInverter));
            SceneKit.Set(invert.GetComponent<InvertScreen>(), "cameraGO", Object.FindFirstObjectByType<Camera>().gameObject);
            SceneKit.Set(invert.GetComponent<LookAxisInverter>(), "playerInput", Object.FindFirstObjectByType<PlayerInput>());
            SceneKit.Set(boss, "invertScreen", invert.GetComponent<InvertScreen>());
        }

        private static void BuildUnlockPopups(Transform canvas)
        {
            UnlockPopupManager popups = SceneKit.Obj<UnlockPopupManager>("UnlockPopups", canvas);
            SceneKit.Set(popups, "popupParentTransform", SceneKit.Obj("Popups", popups.transform).transform);
            SceneKit.Set(popups, "spawnPos", new Vector2(18f, 6f));
            SceneKit.Set(popups, "hidePosX", 17f);
            SceneKit.Set(popups, "showPosX", 14f);
            SceneKit.Set(popups, "yOffsetPerCopy", -0.6f);

            GameObject prefab = SceneKit.Prefab("UnlockPopup", typeof(Image), typeof(UnlockPopup));
            UnlockPopup popup = prefab.GetComponent<UnlockPopup>();
            SceneKit.Set(popup, "iconImage", SceneKit.Obj<Image>("Icon", prefab.transform));
            SceneKit.Set(popup, "titleText", SceneKit.Text("PopupTitle", prefab.transform));
            SceneKit.Set(popup, "descriptionText", SceneKit.Text("PopupDescription", prefab.transform));
            SceneKit.Set(popup, "autoCloseFill", SceneKit.Obj<Image>("AutoCloseFill", prefab.transform));
            SceneKit.Set(popup, "rarityColor", rarityColors);
            AutoWire.Wire(new[] { prefab }, true);
            SceneKit.Set(popups, "popupPrefab", prefab);
        }
    }
}
