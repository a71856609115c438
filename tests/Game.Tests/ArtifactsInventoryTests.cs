/*
 * Plays the Main scene through typed shell commands and direct calls to check the artifact dock
 * and the inventory. Helpers hand out artifacts and items, then read state back through managers
 * found in the scene, SceneKit field reads, or the text dumps from Shell.Screen and GridView.Draw.
 * The asserted numbers follow from the Soldier's 50 HP at start, the 3 HP mistake cost and the
 * seed-1 rows given in the summary.
 */
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 14, the artifact dock and the inventory, played with the typed commands on the Main scene
/// (default class Soldier: a Shield in the dock, two empty cases). With seed 1 the first node
/// Puzzle0_0_0 is a 5x5 whose solution rows are ".###.", "##.##", "#####", "..#..", ".###.", and a
/// mistake there costs 3 HP.
/// </summary>
public class ArtifactsInventoryTests : EngineTest
{
    public ArtifactsInventoryTests()
    {
        // xUnit builds a new instance for every test, so each test starts from a freshly loaded
        // Main scene.
        StartMainScene();
    }

    /// <summary>An artifact taken as the game takes one (a reward, a class artifact).</summary>
    private static void GiveArtifact(string name)
    {
        Artifact artifact = Object.Instantiate(MainPrefabs.Artifact).GetComponent<Artifact>();
        // Names are file names under Resources/ArtifactSO/Finished, not the display names the
        // screen shows: FireWand here is shown as Fire Wand.
        artifact.SetArtifactSO(Resources.Load<ArtifactSO>("ArtifactSO/Finished/" + name));
        artifact.AddArtifactToDock(true);
    }

    /// <summary>An item put in the first free case, as the shop and the fishing rod do.</summary>
    private void GiveItem(string name)
    {
        Find<InventoryDock>().AddItemInInventoryWithItemSO(Resources.Load<ItemSO>("ItemSO/Finished/" + name));
        Run("frames 2");
    }

    private static Artifact Obtained(string name)
    {
        // Matches the object's name, which is the display name such as Hu Gauntlet. It gives null
        // when the artifact is not in the dock, and Counter then fails with a null reference.
        return Find<ArtifactManager>().GetArtifactObtainedList().FirstOrDefault(a => a.name == name);
    }

    private static string ItemIn(int caseIndex)
    {
        InventoryItem item = Find<InventoryDock>().GetCasesList()[caseIndex].GetInventoryItem();
        // Null when the case is empty; otherwise the item's display name, such as Health Potion.
        return item == null ? null : item.name;
    }

    private static string Counter(string artifactName)
    {
        ArtifactCount count = Obtained(artifactName).GetArtifactCount();
        TMP_Text text = (TMP_Text)SceneKit.Get(count, "countText");
        // While the count text is shown, it is returned with line breaks turned to spaces, as 3
        // /4. While it is hidden, the cooldown text is returned behind the word cooldown.
        return text.gameObject.activeSelf ? text.text.Replace("\n", " ") : "cooldown " + ((TMP_Text)SceneKit.Get(count, "cooldownText")).text;
    }

    private static string Row(int y)
    {
        // Line y of the drawn grid, cut to its first five characters: one per cell of the 5x5,
        // before the clues.
        return GridView.Draw(Find<TableauUIManager>()).Split('\n')[y].Substring(0, 5);
    }

    // Artifacts

    [Fact]
    public void HoveringAnArtifactShowsItsNameValueCopiesCooldownAndRarity()
    {
        // The Shield has no cooldown, so no Cooldown line appears. The Fire Wand, given a second
        // later, shows its 10 s one.
        Run("hover Shield", "wait 1.5");
        string screen = Shell.Screen();
        Assert.Contains("nameText: Shield", screen);
        Assert.Contains("descriptionText: Damage taken is reduced by <color=#FFCC33>20</color>", screen);
        Assert.Contains("countText: x1/4", screen);
        Assert.Contains("rarityText: Common", screen);
        Assert.DoesNotContain("Cooldown", screen);

        GiveArtifact("FireWand");
        Run("wait 1", "hover FireWand", "wait 1.5");
        screen = Shell.Screen();
        Assert.Contains("nameText: Fire Wand", screen);
        Assert.Contains("Cooldown : 0:10s", screen);
        Assert.Contains("rarityText: Uncommon", screen);
    }

    [Fact]
    public void CopiesOfAnArtifactAddToItsValueUpToItsMaximum()
    {
        // Four copies fill the Shield's 4: one dock entry with an obtain count of 4, its value
        // grown from 20 at one copy to 50, and extraCopiesText reading Max.
        for (int i = 0; i < 4; i++)
        {
            GiveArtifact("shield");
        }
        Run("wait 1", "hover Shield", "wait 1.5");
        Artifact shield = Obtained("Shield");
        Assert.Equal(4, shield.GetObtainCount());
        Assert.Single(Find<ArtifactManager>().GetArtifactObtainedList());
        string screen = Shell.Screen();
        Assert.Contains("countText: x4/4", screen);
        Assert.Contains("extraCopiesText: Max", screen);
        Assert.Contains("reduced by <color=#FFCC33>50</color>", screen);
    }

    [Fact]
    public void TheDockPagesWithItsArrowsOnceItHoldsMoreThanALine()
    {
        // A line holds 18 artifacts: the Shield and 16 more fit, two more open a second page. They are
        // taken a frame apart, as a player takes them.
        string[] names = { "Apple", "Banner", "BloodAxe", "CrossSword", "EyePatch", "Furnace", "GoldenHearts", "GoldenRadish", "GoldenShovel",
            "GoldenSword", "IceGreatsword", "KorRune", "OldBoot", "RingOfBlood", "ScepterOfBlood", "TimeCrescent" };
        foreach (string name in names)
        {
            GiveArtifact(name);
            Run("frames 1");
        }
        Run("wait 1");
        Assert.Equal("", Shell.List("Arrow"));

        // Two more make 19, one past the line, and only the right arrow shows. Each click slides
        // the grid by 360, to -360 and back to 0, and only the arrow that leads on stays shown.
        GiveArtifact("PocketWatch");
        Run("frames 1");
        GiveArtifact("VoidWorm");
        Run("wait 1");
        RectTransform grid = (RectTransform)Shell.Find("ArtifactGrid").transform;
        Assert.Equal("UiRoot/ArtifactManager/ArtifactRightArrow\n", Shell.List("Arrow"));
        Run("click ArtifactRightArrow", "wait 1.5");
        Assert.Equal(-360f, grid.anchoredPosition.x);
        Assert.Equal("UiRoot/ArtifactManager/ArtifactLeftArrow\n", Shell.List("Arrow"));
        Run("click ArtifactLeftArrow", "wait 1.5");
        Assert.Equal(0f, grid.anchoredPosition.x);
        Assert.Equal("UiRoot/ArtifactManager/ArtifactRightArrow\n", Shell.List("Arrow"));
    }

    [Fact]
    public void TakingAnArtifactRunsItsObtainActionsForEachCopy()
    {
        HPDock hp = Find<HPDock>();
        // From 25 HP the Apple adds 10, to 35. The TreasureChest gives 60 gold, the PocketWatch 60
        // s, and the MerchantBag a third case, named Case2 as cases count from 0. A second Apple
        // adds 10 more, to 45.
        hp.SetHP(25, true);
        int time = Find<TimeDock>().GetTimeRemaining();
        GiveArtifact("Apple");
        GiveArtifact("TreasureChest");
        GiveArtifact("PocketWatch");
        GiveArtifact("MerchantBag");
        Run("wait 1.5");
        Assert.Equal(35, hp.GetHP().x);
        Assert.Equal(60, Find<InventoryDock>().GetMoney());
        Assert.Equal(time + 60, Find<TimeDock>().GetTimeRemaining());
        Assert.Equal(3, Find<InventoryDock>().GetCaseAmount());
        Assert.Contains("UiRoot/InventoryDock/Case2", Shell.List("Case2"));

        GiveArtifact("Apple");
        Run("wait 1");
        Assert.Equal(45, hp.GetHP().x);
    }

    [Fact]
    public void AMerchantBagWorthMoreCasesThanTheDockHoldsOpensThemAllAndItemsStillGoIn()
    {
        // A bag worth 8 more cases than the base 2, one past the dock's nine.
        SceneKit.Set(Resources.Load<ArtifactSO>("ArtifactSO/Finished/MerchantBag"), "optionalBaseExtraMaxValue", new Vector3(8, 1, 7));
        GiveArtifact("MerchantBag");
        Run("wait 1.5");
        // Ten cases are asked for and nine are shown; a potion given afterwards still lands in
        // case 0.
        Assert.Equal(9, Find<InventoryDock>().GetCaseAmount());
        GiveItem("HealthPotion");
        Assert.Equal("Health Potion", ItemIn(0));
    }

    [Fact]
    public void MistakeAndGoldCountersFireMainsActionAtTheirThreshold()
    {
        GiveArtifact("HuGauntlet");
        GiveArtifact("FriendshipNecklace");
        // Against the seed-1 rows, (0,0), (4,0) and (2,1) are all empty cells. These three
        // mistakes make the gauntlet count 3 of 4, and HP drops by 3 each, from 50 to 41.
        Run("wait 1", "click Puzzle0_0_0", "wait 2", "click cell:0,0", "click cell:4,0", "click cell:2,1", "wait 0.5");
        Assert.Equal("3 /4", Counter("Hu Gauntlet"));
        Assert.Equal(41, Find<HPDock>().GetHP().x);

        // The fourth mistake fires the gauntlet: one of the next two is dodged.
        Run("click cell:0,3", "click cell:1,3", "wait 0.5");
        // (0,3) and (1,3) are empty too. The first is the fourth mistake, which fires and resets
        // the count; the second counts 1. Only one 3 HP loss lands, taking HP from 41 to 38.
        Assert.Equal("1 /4", Counter("Hu Gauntlet"));
        Assert.Equal(38, Find<HPDock>().GetHP().x);

        // Every 50 gold gained, the necklace heals 2.
        GiveItem("GoldPouch");
        Run("click GoldPouch right", "wait 0.5");
        // Each pouch used gives 40 gold: first 40 of 50, then 80, which fires once and leaves 30.
        // The 2 HP heal takes 38 to 40.
        Assert.Equal("40 /50", Counter("Friendship Necklace"));
        GiveItem("GoldPouch");
        Run("click GoldPouch right", "wait 0.5");
        Assert.Equal("30 /50", Counter("Friendship Necklace"));
        Assert.Equal(40, Find<HPDock>().GetHP().x);
    }

    [Fact]
    public void AFiredCounterCoolsDownBeforeItCountsAgain()
    {
        // Four Fire Wands: every 11 filled cells, the cells around the last one burn; 10 s cooldown.
        for (int i = 0; i < 4; i++)
        {
            GiveArtifact("FireWand");
        }
        // Ten fills, all filled cells of the solution: cells 1 to 3 of row 0 by the drag, four of
        // row 1 and three of row 2. The count reaches 10 of 11 with no mistake.
        Run("wait 1", "click Puzzle0_0_0", "wait 2", "drag cell:1,0 cell:3,0", "click cell:0,1", "click cell:1,1", "click cell:3,1", "click cell:4,1",
            "click cell:0,2", "click cell:1,2", "click cell:2,2", "wait 0.5");
        Assert.Equal("10 /11", Counter("Fire Wand"));

        // The eleventh fill at (3,2) fires. Its eight neighbours take their solution state: (2,1),
        // (3,3) and (4,3) are crossed, while (4,2) and (2,3) are filled. The counter then shows
        // its cooldown.
        Run("click cell:3,2", "wait 1");
        Assert.Equal("##x##", Row(1));
        Assert.Equal("#####", Row(2));
        Assert.Equal("..#xx", Row(3));
        Assert.StartsWith("cooldown", Counter("Fire Wand"));

        // (1,4) is filled during the 10 s cooldown and is not counted, so the count restarts at 0;
        // (2,4) after it counts 1.
        Run("click cell:1,4", "wait 9");
        Assert.Equal("0 /11", Counter("Fire Wand"));
        Run("click cell:2,4", "wait 0.5");
        Assert.Equal("1 /11", Counter("Fire Wand"));
    }

    // Inventory

    [Fact]
    public void AnItemIsDraggedToAnotherCaseAndUsedWithARightClick()
    {
        GiveItem("HealthPotion");
        Find<HPDock>().SetHP(30, true);
        // From 30 HP, the potion moved to case 1 is used by a right click there and heals 10, to
        // 40.
        Run("drag \"Health Potion\" Case1", "wait 0.5");
        Assert.Null(ItemIn(0));
        Assert.Equal("Health Potion", ItemIn(1));

        Run("click \"Health Potion\" right", "wait 1.5");
        Assert.Null(ItemIn(1));
        Assert.Contains("HP_CurrentNumber: 40", Shell.Screen());
    }

    [Fact]
    public void RightClickPaysGoldAndTimeButAPotionAtFullHPIsKept()
    {
        int time = Find<TimeDock>().GetTimeRemaining();
        GiveItem("GoldPouch");
        GiveItem("Hourglass");
        // The pouch gives 40 gold and the hourglass 60 s, and both cases are left empty. Later,
        // the potion at full HP stays in case 0.
        Run("click GoldPouch right", "click Hourglass right", "wait 1.5");
        Assert.Contains("moneyText: 40\n", Shell.Screen());
        Assert.Equal(time + 60, Find<TimeDock>().GetTimeRemaining());
        Assert.Equal(0, Find<InventoryDock>().GetCaseFilledAmount());

        GiveItem("HealthPotion");
        Run("click \"Health Potion\" right", "wait 0.5");
        Assert.Equal("Health Potion", ItemIn(0));
    }

    [Fact]
    public void AFullInventoryTakesNoMoreAndAnItemDroppedOnAFullCaseGoesBack()
    {
        GiveItem("HealthPotion");
        GiveItem("GoldPouch");
        // Both of the Soldier's cases are filled, so the Bomb is refused: null comes back and no
        // Bomb object is made.
        Assert.Null(Find<InventoryDock>().AddItemInInventoryWithItemSO(Resources.Load<ItemSO>("ItemSO/Finished/Bomb")));
        Assert.Equal("", Shell.List("Bomb"));

        Run("drag \"Health Potion\" Case1", "wait 0.5");
        Assert.Equal("Health Potion", ItemIn(0));
        Assert.Equal("Gold Pouch", ItemIn(1));
        // Dropped on the filled Case1, the potion goes back to case 0, at Case0's position.
        Assert.Equal((Vector2)Shell.Find("Case0").transform.position, (Vector2)Shell.Find("Health Potion").transform.position);
    }

    [Fact]
    public void AThrowableDroppedOnTheGridAppliesItsPatternAndIsNotUsedByARightClick()
    {
        Run("click Puzzle0_0_0", "wait 2");
        GiveItem("Bomb");
        Run("click Bomb right", "wait 0.5");
        Assert.Equal("Bomb", ItemIn(0));

        // Held over (2,2), the bomb sets the 3x3 around it to the solution: columns 1 to 3 of rows
        // 1 to 3 become #x#, ### and x#x. Row 0 is untouched, and HP stays at 50, so no mistake is
        // charged.
        Run("down Bomb", "hover cell:2,2", "wait 1", "up", "wait 1");
        Assert.Equal(".....", Row(0));
        Assert.Equal(".#x#.", Row(1));
        Assert.Equal(".###.", Row(2));
        Assert.Equal(".x#x.", Row(3));
        Assert.Null(ItemIn(0));
        Assert.Equal(50, Find<HPDock>().GetHP().x);
    }

    [Fact]
    public void AnItemDroppedOnTheTrashIsDestroyed()
    {
        GiveItem("HealthPotion");
        var thrown = Find<Main>().globalStatsSO.stats.thrownInTrashItemCount;
        Run("down \"Health Potion\"", "wait 2.5", "hover ItemTrash", "wait 1", "up", "wait 1");
        Assert.Null(ItemIn(0));
        // The drop removes the potion from case 0 and from the scene, and adds one to the global
        // trashed-item count.
        Assert.Equal(thrown + 1, Find<Main>().globalStatsSO.stats.thrownInTrashItemCount);
        Assert.Equal("", Shell.List("Health Potion"));

        // Called with no item, the dock still hides.
        ItemTrash trash = Find<ItemTrash>();
        trash.MoveDock(true);
        trash.DestroyItem(null);
        Assert.False(trash.IsActive());
    }
}
