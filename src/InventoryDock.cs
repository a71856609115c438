/*
 * Keeps the player's inventory cases, held item and gold. Awake loads every ItemSO under a
 * Resources path, and Start looks up the scene managers that ChangeCaseAmount, AmountWithArtifact
 * and AddMoney rely on, so those need Start to have run. The number of active cases and the gold
 * gain multiplier come from artifacts the ArtifactManager reports. Gold changes are shown by
 * tweening the money text and then reformatting negative values, and cases report hovering through
 * the public currentHoverCase field.
 */
using PrimeTween;
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class InventoryDock : MonoBehaviour
{
    [SerializeField] private string itemSODirectoryPath = "ArtifactSO/Finished";
    [SerializeField] private int money;
    [Range(0, 9)]
    [SerializeField] private int caseAmount;
    [SerializeField] private List<GameObject> casesList;
    [SerializeField] private TextMeshProUGUI moneyText;
    [SerializeField] private GameObject itemContainer;
    [SerializeField] private GainLoseArrow gainLoseArrow;
    private List<ItemSO> allItemSOList = new List<ItemSO>();
    public InventoryCase currentHoverCase;

    [SerializeField] private LocalizedString ID_DragItemSuffix;
    [SerializeField] private LocalizedString ID_UseItemSuffix;
    [SerializeField] private LocalizedString ID_ThrowItemSuffix;
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private SelectableDock selectableDock;

    [Header("Hold Item")]
    [SerializeField] private Transform holdItemCanvas;
    private InventoryItem holdItem;
    private Transform preHoldItemParent;

    [Header("Artifacts SO")]
    [SerializeField] private ArtifactSO ASO_goldCoin;
    [SerializeField] private ArtifactSO ASO_greenCoin;
    [SerializeField] private ArtifactSO ASO_MerchantBag;
    [SerializeField] private ArtifactSO ASO_RuneOfWealth;

    private ArtifactManager artifactManager;
    private TableauUIManager tableauUIManager;
    private Main main;
    private RewardsManager rewardsManager;
    [SerializeField] NavigationCursor navigationCursor;
    [SerializeField] private ItemTrash itemTrash;

    void Awake()
    {
        LoadAllItemSO();
    }

    void Start()
    {
        artifactManager = FindFirstObjectByType<ArtifactManager>();
        tableauUIManager = FindFirstObjectByType<TableauUIManager>();
        main = FindFirstObjectByType<Main>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();

        // An instant set writes the serialized starting gold to the text with a zero-length tween,
        // and ChangeCaseAmount then activates the starting cases.
        SetMoney(money, true);
        ChangeCaseAmount();
    }

    private void LoadAllItemSO()
    {
        allItemSOList.Clear();
        List<Object> itemSOObjects = new List<Object>();
        // Only assets of type ItemSO are loaded, so the cast below cannot fail.
        itemSOObjects.AddRange(Resources.LoadAll(itemSODirectoryPath, typeof(ItemSO)));

        foreach (Object objectSO in itemSOObjects)
        {
            allItemSOList.Add((ItemSO)objectSO);
        }
    }

    public ItemSO[] GetAllDropableItemSO()
    {
        List<ItemSO> finalList = new List<ItemSO>(allItemSOList.Count);
        for (int i = 0; i < allItemSOList.Count; i++)
        {
            ItemSO itemSO = allItemSOList[i];
            // Keeps items whose unlock condition holds for the current global stats and that are
            // marked droppable.
            if (itemSO.CanUnlock(globalStats) && itemSO.IsDropable())
            {
                finalList.Add(itemSO);
            }
        }
        return finalList.ToArray();
    }

    public ItemSO[] GetAllItemSO()
    {
        return allItemSOList.ToArray();
    }

    public void ResetItems()
    {
        foreach (GameObject caseGo in casesList)
        {
            InventoryCase caseItem = caseGo.GetComponent<InventoryCase>();
            if (caseItem.hasItem())
            {
                caseItem.DestroyInventoryItem();
            }
        }
    }

    public void ResetGold()
    {
        // Subtracting all gold through AddMoney counts it as gold lost and plays the lose
        // feedback; with zero gold neither branch runs.
        AddMoney(-money, false, false);
    }

    public void SetHoldItem(InventoryItem item)
    {
        // The previous parent is restored only while the released item is still under the hold
        // canvas, so an item already moved elsewhere keeps its new parent.
        if (item == null && holdItem != null && holdItem.transform.parent == holdItemCanvas)
        {
            holdItem.transform.parent = preHoldItemParent;
        }

        holdItem = item;

        if (holdItem != null)
        {
            itemTrash.MoveDock(true);
            // The original parent is recorded before the item moves onto the hold canvas, so
            // releasing can put it back.
            preHoldItemParent = holdItem.transform.parent;
            holdItem.transform.parent = holdItemCanvas;
        }
        else
        {
            itemTrash.MoveDock(false);
            tableauUIManager.ResetItemSelectionAlert();
        }

        if (ManageOnlyController.IsControllerActive())
        {
            Selectable attachSelectable = null;
            if (item != null) attachSelectable = item.GetComponent<Selectable>();
            // With a controller, the navigation cursor follows the held item's Selectable, or is
            // detached when nothing is held.
            navigationCursor.SetAttachSelectable(attachSelectable);
        }
    }

    public bool IsHoldingAnyItem()
    {
        return holdItem != null;
    }

    public InventoryItem GetHoldingItem()
    {
        return holdItem;
    }

    public string GetItemDescriptionSuffix(bool isThrowable)
    {
        string leftClickSprite = "<sprite name=\"Controls_Mouse_LeftClick\">";
        string rightClickSprite = "<sprite name=\"Controls_Mouse_RightClick\">";
        if (ManageOnlyController.IsControllerActive())
        {
            leftClickSprite = "<sprite name=\"SteamDeck_Controls_A\">";
            rightClickSprite = "<sprite name=\"SteamDeck_Controls_X\">";
        }
        // Fresh LocalizedString copies are built from the serialized table references, so the
        // variables added below do not pile up on the serialized fields across calls.
        LocalizedString localizedStringDrag = new LocalizedString(ID_DragItemSuffix.TableReference, ID_DragItemSuffix.TableEntryReference);
        localizedStringDrag.Add("leftClick", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable() { Value = leftClickSprite });
        // The result is a newline, the drag hint, another newline and then either the throw hint
        // or the use hint, with sprite tags chosen for mouse or controller.
        string returnString = "\n" + localizedStringDrag.GetLocalizedString();
        if (isThrowable)
        {
            var localizedStringThrow = new LocalizedString(ID_ThrowItemSuffix.TableReference, ID_ThrowItemSuffix.TableEntryReference);
            returnString += "\n" + localizedStringThrow.GetLocalizedString();
        }
        else
        {
            LocalizedString localizedStringUse = new LocalizedString(ID_UseItemSuffix.TableReference, ID_UseItemSuffix.TableEntryReference);
            localizedStringUse.Add("rightClick", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable() { Value = rightClickSprite });
            returnString += "\n" + localizedStringUse.GetLocalizedString();
        }
        return returnString;
    }

    public Transform GetItemContainerTransform()
    {
        return itemContainer.transform;
    }

    public List<InventoryCase> GetCasesList()
    {
        List<InventoryCase> inventoryCases = new List<InventoryCase>();

        foreach (GameObject caseGo in casesList)
        {
            inventoryCases.Add(caseGo.GetComponent<InventoryCase>());
        }

        return inventoryCases;
    }

    public void ChangeCaseAmount()
    {
        // The base count is 2 plus the floored MerchantBag value: a value of 2.7 gives 4 cases.
        int newCaseAmount = 2;

        Artifact artifact = artifactManager.GetArtifactWithSO(ASO_MerchantBag);
        if (artifact != null)
        {
            artifact.UseVFXEffect();
            newCaseAmount += Mathf.FloorToInt(artifact.GetFloatValue());
        }

        for (int i = 0; i < casesList.Count; i++)
        {
            // When the count grows, every case from the old count onward gets a punch-scale tween.
            if (newCaseAmount - caseAmount > 0 && i >= caseAmount)
            {
                Tween.PunchScale(casesList[i].transform, Vector3.one * 1.7f, 1f, 10, true);
            }

            if (i < newCaseAmount)
            {
                casesList[i].SetActive(true);
                selectableDock.AddSelectable(casesList[i].GetComponent<Selectable>());
            }
            else
            {
                casesList[i].SetActive(false);
                selectableDock.RemoveSelectable(casesList[i].GetComponent<Selectable>());
            }
        }

        // The stored count is clamped to the list size, while the stat receives the unclamped
        // count.
        caseAmount = Mathf.Min(newCaseAmount, casesList.Count);
        SteamStatsManager.Instance.SetStat("BEST_CASES_COUNT", newCaseAmount, true);
    }

    public int GetCaseAmount()
    {
        return caseAmount;
    }

    public int AmountWithArtifact(int amount, bool forText = false)
    {
        // Artifact percents add into one multiplier: gold coin 10, green coin 5 and rune 2 with
        // three filled cases give 1 + 0.10 + 0.05 + 0.06 = 1.21, which turns 100 into 121. forText
        // computes the same value without playing the VFX.
        float multiplierPurcent = 1;

        Artifact goldCoinArtifact = artifactManager.GetArtifactWithSO(ASO_goldCoin);
        Artifact greenCoinArtifact = artifactManager.GetArtifactWithSO(ASO_greenCoin);
        Artifact runeWealth = artifactManager.GetArtifactWithSO(ASO_RuneOfWealth);

        if (goldCoinArtifact != null)
        {
            if (!forText) goldCoinArtifact.UseVFXEffect();

            float multiplierPurcentFromArtifact = goldCoinArtifact.GetFloatValue();
            multiplierPurcent += multiplierPurcentFromArtifact / 100;
        }

        if (greenCoinArtifact != null)
        {
            if (!forText) greenCoinArtifact.UseVFXEffect();

            float multiplierPurcentFromArtifact = greenCoinArtifact.GetFloatValue();
            multiplierPurcent += multiplierPurcentFromArtifact / 100;
        }

        if (runeWealth != null)
        {
            if (!forText) runeWealth.UseVFXEffect();

            float multiplierPurcentFromArtifact = runeWealth.GetFloatValue() * GetCaseFilledAmount();
            multiplierPurcent += multiplierPurcentFromArtifact / 100;
        }

        amount = Mathf.RoundToInt(amount * multiplierPurcent);

        return amount;
    }

    public int GetCaseFilledAmount()
    {
        int filledCount = 0;
        // Only the first caseAmount cases count, so items in deactivated cases are ignored.
        for (int i = 0; i < caseAmount; i++)
        {
            if (casesList[i].GetComponent<InventoryCase>().hasItem())
            {
                filledCount++;
            }
        }

        return filledCount;
    }

    public int GetCaseAvailableAmount()
    {
        return caseAmount - GetCaseFilledAmount();
    }

    public InventoryItem AddItemInInventoryWithItemSO(ItemSO itemSO)
    {
        // Returns null without creating anything when every active case is filled.
        if (GetCaseAvailableAmount() == 0)
        {
            return null;
        }

        // The item is created from a one-element pool holding just the requested ItemSO.
        InventoryItem newItem = rewardsManager.GetNewRandomItem(-1, new ItemSO[] { itemSO }).GetComponent<InventoryItem>();

        for (int i = 0; i < caseAmount; i++)
        {
            InventoryCase currentCase = casesList[i].GetComponent<InventoryCase>();
            if (!currentCase.hasItem())
            {
                currentCase.SetItem(newItem);
                newItem.SetInventoryCase(currentCase);
                // The position is set and recorded as the base position before reparenting, and
                // then the local scale is reset to one under the case.
                newItem.transform.position = currentCase.transform.position;
                newItem.SetBasePos();
                newItem.transform.parent = currentCase.transform;
                newItem.transform.localScale = Vector3.one;
                break;
            }
        }

        return newItem;
    }
    
    public void AddMoney(int amount, bool withArtifactBuff = true, bool instant = false)
    {
        float speed = instant ? 0 : 1f;
        if (amount > 0)
        {
            // Only gains are multiplied by artifacts, and the buffed amount is what feeds the
            // stats, the gain counter and the displayed tween.
            if (withArtifactBuff) amount = AmountWithArtifact(amount);
            globalStats.stats.goldGained += amount;
            globalStats.CheckAllUnlockConditions(true);

            main.IncrementGainGoldArtifactCount(amount);
            SteamStatsManager.Instance.AddStat("GOLD_GAINED", amount);
            SoundManager.Instance.PlaySound2D("Gold_Gain");
            gainLoseArrow.GainArrow();
        }
        else if (amount < 0)
        {
            // Subtracting the negative amount adds its magnitude to the lost-gold count.
            globalStats.stats.loseGoldCount -= amount;
            globalStats.CheckAllUnlockConditions(true);
            gainLoseArrow.LoseArrow();
            SoundManager.Instance.PlaySound2D("Gold_Lose");
        }

        Tween.Custom(money, money + amount, speed, (float newVal) =>
        {
            moneyText.text = "" + Mathf.FloorToInt(newVal);
        });

        // FormatMoneyText runs once the tween has had its full duration plus one maximum frame
        // step, so it sees the final displayed value.
        Invoke(nameof(FormatMoneyText), speed + Time.maximumDeltaTime);

        // The update is applied only when the sum moves in the amount's direction, which skips a
        // sum that overflowed int, and gold never goes below 0. With 5 gold and -8, the text
        // tweens to -3 and is shown as "- 3", while money becomes 0.
        if ((amount > 0 && money + amount > money) || (amount < 0 && money + amount < money)) money = Mathf.Max(0, money + amount);
    }

    public bool CanBuy(int amount)
    {
        return money >= amount;
    }

    public void SetMoney(int amount, bool instant = false)
    {
        float speed = instant ? 0 : 1f;

        Tween.Custom(money, amount, speed, (float newVal) =>
        {
            moneyText.text = "" + Mathf.FloorToInt(newVal);
        });

        Invoke(nameof(FormatMoneyText), speed + Time.maximumDeltaTime);

        // The arrow direction compares against the old value before it is overwritten.
        if (amount > money)
        {
            gainLoseArrow.GainArrow();
        }
        else if (amount < money)
        {
            gainLoseArrow.LoseArrow();
        }

        money = Mathf.Max(0, amount);
    }


    private void FormatMoneyText()
    {
        // Parses the displayed text: the plain integer the tween writes, or the spaced minus an
        // earlier call already wrote.
        int moneyInt = int.Parse(moneyText.text.Replace(" ", ""));
        if (moneyInt < 0)
        {
            moneyInt = Mathf.Abs(moneyInt);
            moneyText.text = "- " + moneyInt;
        }
    }

    public int GetMoney()
    {
        return money;
    }
}
