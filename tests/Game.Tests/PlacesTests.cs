/*
 * Plays each place screen end to end in the Main scene. Each test sets up the state it needs (HP,
 * gold, artifacts, items), opens a place through Open and plays it with typed Shell commands. It
 * then checks the screen text and the docks it touched. Open reaches a place by handing a map node
 * to NodeMap.SelectNode, first swapping the node's MapNodeSO when the test names another place.
 * LeaveTo closes the place and checks that the map has focus again. The constructor's setup, map
 * generation included, must finish before any helper can find the map node buttons.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Issue 15, the jobs of the places (campfire, shop, chamber of time, artifact slot, workshop, altar),
/// played with the typed commands. The Main scene is loaded straight (Soldier, no tutorial) and a place
/// is opened through NodeMap.SelectNode, the call its map node's button makes, since with seed 1 the
/// places lie rows of puzzles away. A place the seed-1 map lacks is put on a map node the way
/// NodeMap.SetChamberOfTime/SetWorkshop do: the node's extra place is swapped for it.
/// </summary>
public class PlacesTests : EngineTest
{
    /// <summary>
    /// Every test starts from a fresh Shell over the save folder and the Main scene.
    /// SceneManager.LoadScene only takes effect on a later frame, hence the single Step before
    /// polling.
    /// </summary>
    public PlacesTests()
    {
        Shell.Start(saveFolder);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        Engine.Step();
        // Map nodes and their buttons exist only once NodeMap reports that generation has ended.
        // The loop advances a quarter second at a time until then, with no limit on the number of
        // steps.
        while (!(bool)SceneKit.Get(Find<NodeMap>(), "isGenerationEnd"))
        {
            Engine.Advance(0.25f);
        }
    }

    /// <summary>Picks the map node of that name, made into the given place first if one is named, and waits out the slide.</summary>
    private void Open(string node, string place = null)
    {
        // First throws when no button carries that name, so a misspelt node fails here rather than
        // in a later assertion.
        MapNodeButton button = Object.FindObjectsByType<MapNodeButton>(FindObjectsSortMode.None).First(b => b.name == node);
        MapNode mapNode = (MapNode)SceneKit.Get(button, "mapNode");
        if (place != null)
        {
            // Swapping the node's data before the selection decides which place opens. The name
            // must match an asset under Resources/MapNodeSO/Place.
            mapNode.mapNodeSO = Resources.Load<MapNodeSO>("MapNodeSO/Place/" + place);
        }
        Find<NodeMap>().SelectNode(mapNode);
        // The 1.5 s covers the screen's slide-in. The workshop test shows that a click made before
        // then is not taken.
        Run("wait 1.5");
    }

    /// <summary>Gold given the way the rewards give it.</summary>
    private static void GiveGold(int amount)
    {
        Find<InventoryDock>().AddMoney(amount);
    }

    private static void GiveArtifact(string name)
    {
        // The artifact gets its data before AddArtifactToDock, so the dock sees the chosen
        // ArtifactSO. Each MerchantBag given this way adds one inventory case, which the
        // ninth-case test counts on.
        Artifact artifact = Object.Instantiate(MainPrefabs.Artifact).GetComponent<Artifact>();
        artifact.SetArtifactSO(Resources.Load<ArtifactSO>("ArtifactSO/Finished/" + name));
        artifact.AddArtifactToDock(true);
    }

    private static bool OnScreen(Transform root)
    {
        // True when the scene transition has this root as its focused screen, which is how the
        // tests tell which screen is showing.
        return Find<SceneTransition>().IsTransformRootFocus(root);
    }

    /// <summary>Clicks the place's Skip/Continue and checks the map is back in place of it.</summary>
    private void LeaveTo(string skipButton, Transform placeRoot)
    {
        // Checks both sides: the map must have focus and the place must have lost it, so a screen
        // left halfway fails one of the two.
        Run("click " + skipButton, "wait 1.5");
        Assert.True(OnScreen(Find<SceneTransition>().nodeMapRoot));
        Assert.False(OnScreen(placeRoot));
    }

    private static InventoryItem ItemIn(string caseName)
    {
        // Returns the item in the named case, or null when the case is empty, which is how a drag
        // that landed or was refused is told apart.
        return Shell.Find(caseName).GetComponent<InventoryCase>().GetInventoryItem();
    }

    private static Color PriceColor(string itemName)
    {
        // Reads the price text colour of the first stand whose item has this display name. The
        // colour is white while the gold covers the price and red when it does not.
        return Object.FindObjectsByType<ItemShopStand>(FindObjectsSortMode.None).First(s => s.item != null && s.item.name == itemName).itemPriceText.color;
    }

    // Campfire

    [Fact]
    public void BelowMaxHPTheCampfireHealsItsPercentOfMaxHPAndSkipReturnsToTheMap()
    {
        // Max HP is 50 here, so the campfire's 30% heals 15: 30 + 15 = 45.
        Find<HPDock>().SetHP(30, true);
        Open("Altar_2_2", "Campfire");
        Run("wait 1");
        string screen = Shell.Screen();
        Assert.Contains("CampfireText: You rest by the fire and recover 30% of your max HP: 15 HP.", screen);
        Assert.Equal(45, Find<HPDock>().GetHP().x);
        // Below max HP the heal is given and no item case is listed.
        Assert.DoesNotContain("CampfireCase", Shell.List("Campfire"));
        LeaveTo("CampfireSkipButton", Find<SceneTransition>().campfireRoot);
    }

    [Fact]
    public void AtFullHPTheCampfireOffersAnItemInItsOwnCaseToTake()
    {
        Open("Altar_2_2", "Campfire");
        // At full HP (50) there is nothing to heal, so the campfire shows its item case instead of
        // the heal text.
        InventoryItem offered = ItemIn("CampfireCase");
        Assert.NotNull(offered);
        Assert.DoesNotContain("CampfireText", Shell.Screen());
        Assert.Equal(50, Find<HPDock>().GetHP().x);

        // The drag path names the item with its spaces removed. Assert.Same then checks that the
        // very object offered is now in Case0.
        Run("drag CampfireCase/" + offered.name.Replace(" ", "") + " Case0", "wait 1");
        Assert.Same(offered, ItemIn("Case0"));
        Assert.Null(ItemIn("CampfireCase"));
        LeaveTo("CampfireSkipButton", Find<SceneTransition>().campfireRoot);
    }

    [Fact]
    public void TheKorRuneRaisesTheCampfireHealAndStrikesTheBasePercent()
    {
        // With the rune the heal is 40% of 50, so 20 HP. From 20 the HP ends at 40, and the text
        // keeps the base 30% struck through.
        GiveArtifact("KorRune");
        Find<HPDock>().SetHP(20, true);
        Open("Altar_2_2", "Campfire");
        Run("wait 1");
        string screen = Shell.Screen();
        Assert.Contains("recover 40% <s>30%</s> of your max HP: 20 HP.", screen);
        Assert.Equal(40, Find<HPDock>().GetHP().x);
    }

    // Shop

    [Fact]
    public void TheShopSellsItemsForGoldRefusesWhatTheGoldCannotCoverAndShowsSoldOut()
    {
        // 100 gold against prices of 80 and 60: buying the Frozen Clock leaves 20, which is below
        // both the Shuriken and the artifact.
        GiveGold(100);
        Open("Shop_0_4");
        string screen = Shell.Screen();
        Assert.Contains("ItemName: Frozen Clock\nItemPrice: 80", screen);
        Assert.Contains("ItemName: Shuriken\nItemPrice: 60", screen);
        Assert.Equal(Color.white, PriceColor("Shuriken"));

        Run("drag ShopRoot/Items/FrozenClock Case0", "wait 1.5");
        screen = Shell.Screen();
        Assert.Contains("moneyText: 20", screen);
        Assert.Contains("ItemName: Frozen Clock\nItemPrice: Sold out", screen);
        Assert.Equal("Frozen Clock", ItemIn("Case0").name);

        // 20 gold: the Shuriken's 60 and the artifact's price show in the "too dear" colour and both are refused.
        Assert.Equal(Color.red, PriceColor("Shuriken"));
        // The refused drag leaves Case1 empty and the Shuriken still on its stand.
        Run("drag ShopRoot/Items/Shuriken Case1", "wait 1");
        Assert.Null(ItemIn("Case1"));
        Assert.NotNull(Shell.Find("ShopRoot/Items/Shuriken"));

        ArtifactShop slot = Find<ArtifactShop>();
        Artifact artifact = slot.GetArtifact();
        Assert.Equal(Color.red, Shell.Find("ArtifactPrice").GetComponent<TMPro.TMP_Text>().color);
        // Clicking the artifact it cannot afford must neither move it to the dock nor take any
        // gold.
        Run("click ShopRoot/ArtifactShop/Artifacts/" + artifact.name.Replace(" ", ""), "wait 1");
        Assert.Same(artifact, slot.GetArtifact());
        Assert.False(artifact.inDock);
        Assert.Equal(20, Find<InventoryDock>().GetMoney());

        LeaveTo("ShopSkipButton", Find<SceneTransition>().shopRoot);
    }

    [Fact]
    public void TheShopsArtifactSlotSellsItsArtifactForItsPrice()
    {
        GiveGold(200);
        Open("Shop_0_4");
        ArtifactShop slot = Find<ArtifactShop>();
        Artifact artifact = slot.GetArtifact();
        int price = artifact.GetArtifactSO().GetPrice();
        // The price is read from the artifact's own data, so the check holds whichever artifact
        // fills the slot.
        Assert.Contains("ArtifactPrice: " + price + " ", Shell.Screen());
        GlobalStatsSO stats = Find<Main>().globalStatsSO;
        // loseGoldCount is the lifetime count of gold spent, and the purchase must add exactly the
        // price to it.
        long spent = stats.stats.loseGoldCount;

        Run("click ShopRoot/ArtifactShop/Artifacts/" + artifact.name.Replace(" ", ""), "wait 1");
        Assert.True(artifact.inDock);
        Assert.Same(artifact, Find<ArtifactManager>().GetArtifactWithSO(artifact.GetArtifactSO()));
        Assert.Null(slot.GetArtifact());
        Assert.Equal(spent + price, stats.stats.loseGoldCount);
        Assert.Contains("ArtifactPrice: Sold out", Shell.Screen());
    }

    // Chamber of time

    [Fact]
    public void TheChamberOfTimeSellsItsFixedStockTheSameWay()
    {
        // With 60 gold the Frozen Clock at 80 is red from the start. After the Hourglass at 50,
        // the 10 left are below the Sand Vial's 25, so that price turns red too.
        GiveGold(60);
        Open("Altar_2_2", "ChamberOfTime");
        string screen = Shell.Screen();
        Assert.Contains("ItemName: Sand Vial\nItemPrice: 25", screen);
        Assert.Contains("ItemName: Hourglass\nItemPrice: 50", screen);
        Assert.Contains("ItemName: Frozen Clock\nItemPrice: 80", screen);
        Assert.Equal(Color.red, PriceColor("Frozen Clock"));

        Run("drag ChamberOfTimeRoot/Items/Hourglass Case0", "wait 1.5");
        screen = Shell.Screen();
        Assert.Contains("moneyText: 10", screen);
        Assert.Contains("ItemName: Hourglass\nItemPrice: Sold out", screen);
        Assert.Equal("Hourglass", ItemIn("Case0").name);
        Assert.Equal(Color.red, PriceColor("Sand Vial"));
        LeaveTo("ChamberSkipButton", Find<SceneTransition>().chamberOfTimeRoot);
    }

    // Workshop

    [Fact]
    public void TheWorkshopSellsOneMoreCaseAtAPriceDoublingPerCase()
    {
        GiveGold(250);
        // The node is selected directly rather than through Open, because Open would wait out the
        // slide before the first click.
        MapNodeButton node = Object.FindObjectsByType<MapNodeButton>(FindObjectsSortMode.None).First(b => b.name == "Workshop_2_7");
        Find<NodeMap>().SelectNode((MapNode)SceneKit.Get(node, "mapNode"));
        // No sale while the screen still slides in.
        Run("click WorkshopRoot/Workshop/Artifacts/MerchantBag", "wait 1.5");
        Assert.Equal(250, Find<InventoryDock>().GetMoney());
        Assert.Contains("ArtifactPrice: 100 ", Shell.Screen());

        Run("click WorkshopRoot/Workshop/Artifacts/MerchantBag", "wait 1.5");
        // The dock starts with two cases, so the one bought makes three and Case2 becomes active.
        Assert.Equal(3, Find<InventoryDock>().GetCaseAmount());
        Assert.True(Shell.Find("UiRoot/InventoryDock/Case2").activeInHierarchy);
        string screen = Shell.Screen();
        Assert.Contains("moneyText: 150", screen);
        Assert.Contains("ArtifactPrice: Sold out", screen);
        LeaveTo("WorkshopSkipButton", Find<SceneTransition>().workshopRoot);

        // Back with three cases: the next one costs twice as much, more than the 150 gold left.
        Open("Workshop_2_7");
        Assert.Contains("ArtifactPrice: 200 ", Shell.Screen());
        // With 150 gold against a price of 200 the click is refused, so the case count and the
        // gold stay the same.
        Run("click WorkshopRoot/Workshop/Artifacts/MerchantBag", "wait 1");
        Assert.Equal(3, Find<InventoryDock>().GetCaseAmount());
        Assert.Equal(150, Find<InventoryDock>().GetMoney());
    }

    [Fact]
    public void TheWorkshopOffersNoCasePastTheNinth()
    {
        // Seven merchant bags take the dock from its two cases to nine.
        for (int i = 0; i < 7; i++)
        {
            GiveArtifact("MerchantBag");
        }
        Run("wait 0.5");
        Assert.Equal(9, Find<InventoryDock>().GetCaseAmount());
        GiveGold(20000);
        Open("Workshop_2_7");
        // At nine cases the workshop has no artifact to sell, and none is listed under its
        // Artifacts.
        Assert.Null(Find<WorkshopManager>().GetArtifact());
        Assert.DoesNotContain("WorkshopRoot/Workshop/Artifacts/", Shell.List("Workshop"));
    }

    // Altar

    [Fact]
    public void AnItemPutOnTheAltarIsSacrificedForAnArtifactRareOrLegendaryWhenTheGodsAreMerciful()
    {
        // The Gold Pouch lands in Case0, the case the drag below starts from.
        Find<InventoryDock>().AddItemInInventoryWithItemSO(Resources.Load<ItemSO>("ItemSO/Finished/GoldPouch"));
        Open("Altar_2_2");
        Assert.Contains("subText: Place an item on the altar to sacrifice it.", Shell.Screen());
        // The sacrifice button appears only once an item is on the altar.
        Assert.DoesNotContain("SacrificeButton", Shell.List("Altar"));

        Run("drag Case0/GoldPouch AltarCase", "wait 0.5");
        Assert.Equal("Gold Pouch", ItemIn("AltarCase").name);
        Run("click SacrificeButton", "wait 2");
        string screen = Shell.Screen();
        Assert.Contains("subText: The gods are merciful!", screen);
        Assert.Contains("AltarSkipButtonText: Continue", screen);
        // The sacrificed item is gone from the whole scene, not only from the altar case.
        Assert.DoesNotContain(Object.FindObjectsByType<InventoryItem>(FindObjectsSortMode.None), i => i.name == "Gold Pouch");
        Artifact reward = Shell.Find("AltarRoot/Altar").GetComponentInChildren<Artifact>();
        Assert.Contains(reward.GetArtifactSO().GetArtifactRarity(), new[] { ArtifactRarity.Rare, ArtifactRarity.Legendary });

        Run("click AltarRoot/Altar/" + reward.name.Replace(" ", ""), "wait 1");
        Assert.True(reward.inDock);
        LeaveTo("AltarSkipButton", Find<SceneTransition>().altarRoot);
    }

    [Fact]
    public void AnItemLeftOnTheAltarLeavesWithItOnSkip()
    {
        Find<InventoryDock>().AddItemInInventoryWithItemSO(Resources.Load<ItemSO>("ItemSO/Finished/GoldPouch"));
        Open("Altar_2_2");
        Run("drag Case0/GoldPouch AltarCase", "wait 0.5");
        LeaveTo("AltarSkipButton", Find<SceneTransition>().altarRoot);
        // The item is still in AltarCase after the skip, off screen along with the altar rather
        // than back in the inventory.
        Assert.False(StaticUIMethods.IsOnScreen(ItemIn("AltarCase").gameObject));
    }
}
