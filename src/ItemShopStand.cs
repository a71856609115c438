/*
 * Shows one item's name and price on a stand in either the shop or the chamber-of-time window.
 * While that window is current, the price turns to the over-price color each frame whenever the
 * player's money falls short. SetItem links the item to the stand's inventory case and selectable
 * dock; a null item marks the stand sold out.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using Steamworks;
using UnityEngine.UIElements;

public class ItemShopStand : MonoBehaviour
{
    enum StandType
    {
        Shop,
        ChamberOfTime
    }

    [SerializeField] private StandType standType;

    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemPriceText;
    public GameObject backItem;

    public InventoryItem item;

    [SerializeField] private SelectableDock selectableDock;
    [SerializeField] private InventoryCase inventoryCase;

    [SerializeField] private Color basePriceTextColor;
    [SerializeField] private Color overPriceTextColor;
    [SerializeField] private LocalizedString ID_SoldOut;

    private InventoryDock inventoryDock;
    private SceneTransition sceneTransition;
    private void Start()
    {
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        sceneTransition = FindFirstObjectByType<SceneTransition>();
    }

    private void Update()
    {
        Transform currentWindow = sceneTransition.GetCurrentWindow();
        // && binds tighter than ||, so each stand type is paired with its own window, and the
        // stand skips its update when its window is not the one shown.
        if (standType == StandType.Shop && currentWindow != sceneTransition.shopRoot || standType == StandType.ChamberOfTime && currentWindow != sceneTransition.chamberOfTimeRoot)
        {
            return;
        }
        if (item != null)
        {
            // When the money is too low, the return skips the line below, so the base color is
            // only restored when the item becomes affordable.
            if (inventoryDock.GetMoney() < item.GetItemSO().GetPrice())
            {
                itemPriceText.color = overPriceTextColor;
                return;
            }
            itemPriceText.color = basePriceTextColor;
        }
    }

    public void SoldOut()
    {
        itemPriceText.text = ID_SoldOut.GetLocalizedString();
        itemPriceText.color = overPriceTextColor;
    }

    public void SetItem(InventoryItem inventoryItem)
    {
        item = inventoryItem;

        // A null item only changes the price text to the sold-out string; the name and the price
        // color keep their previous values.
        if(inventoryItem == null)
        {
            itemPriceText.text = ID_SoldOut.GetLocalizedString();
            return;
        }

        selectableDock.AddSelectable(inventoryItem.GetComponent<Selectable>());
        inventoryCase.SetItem(inventoryItem);
        item.SetInventoryCase(inventoryCase);

        ItemSO itemSO = item.GetItemSO();

        itemNameText.text = itemSO.GetName();
        // The TextMeshPro sprite tag puts the money icon after the number.
        itemPriceText.text = itemSO.GetPrice().ToString() + " <sprite name=\"MoneySymbol\">";
    }

    public SelectableDock GetSelectableDock()
    {
        return selectableDock;
    }
}
