/*
 * Runs a shop whose stands each offer one fixed item from a configured list. StartShop clears old
 * stands and item objects, then builds a stand per list entry, spawning its item through the
 * rewards manager and wiring it into the selectable docks for navigation. Buying checks the
 * inventory dock's money, charges the price, marks the matching stand sold out and detaches its
 * item. The dock references are looked up once in Start, so StartShop and the buy methods rely on
 * Start having run.
 */
using PrimeTween;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpecificItemShop : MonoBehaviour
{
    [SerializeField] private ItemSO[] itemsToDrop;
    [SerializeField] protected GameObject itemStandPrefab;
    [SerializeField] protected Button skipButton;
    [SerializeField] protected GameObject itemPrefab;
    [SerializeField] protected Transform itemStandContainerTransform;
    [SerializeField] protected Transform itemCanvas;
    [SerializeField] protected TextMeshProUGUI emptyShopText;
    [SerializeField] protected SelectableDock selectableDock;

    protected int standCount;

    protected InventoryDock inventoryDock;
    protected FloorDock floorDock;
    protected SceneTransition sceneTransition;
    protected RewardsManager rewardsManager;

    protected void Start()
    {
        inventoryDock = FindFirstObjectByType<InventoryDock>();
        floorDock = FindFirstObjectByType<FloorDock>();
        sceneTransition = FindFirstObjectByType<SceneTransition>();
        rewardsManager = FindFirstObjectByType<RewardsManager>();
    }

    /// <summary>
    /// Charges only when a stand holds this item; an item on no stand passes the check but is not
    /// charged.
    /// </summary>
    public void BuyInShop(InventoryItem item)
    {
        if (CanBuyInShop(item))
        {
            foreach (Transform standTransform in itemStandContainerTransform)
            {
                ItemShopStand itemShopStand = standTransform.GetComponent<ItemShopStand>();

                if (itemShopStand.item == item)
                {
                    itemShopStand.GetSelectableDock().RemoveSelectable(item.GetComponent<Selectable>());
                    // The price is subtracted by adding its negative, e.g. 30 becomes -30.
                    inventoryDock.AddMoney(-item.GetItemSO().GetPrice(), true, false);
                    itemShopStand.SoldOut();
                    // Clearing the stand's item means a second purchase of the same item finds no
                    // stand.
                    itemShopStand.SetItem(null);
                }
            }
        }
    }

    public bool CanBuyInShop(InventoryItem item)
    {
        foreach (Transform standTransform in itemStandContainerTransform)
        {
            ItemShopStand itemShopStand = standTransform.GetComponent<ItemShopStand>();

            if (itemShopStand.item == item)
            {
                if (inventoryDock.GetMoney() >= item.GetItemSO().GetPrice())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        // Items not found on any stand count as buyable.
        return true;
    }

    public virtual void StartShop()
    {
        // Clearing first resets standCount and removes the previous round's stands before new ones
        // are added.
        ClearItemStand();
        SetUpShop();
        skipButton.interactable = true;
    }

    protected void InstantiateItemStand(ItemSO itemSO)
    {
        // Counts stands built since the last clear; ClearItemStand zeroes it.
        standCount++;
        GameObject itemStandGameObject = Instantiate(itemStandPrefab, itemStandContainerTransform);
        ItemShopStand itemShopStand = itemStandGameObject.GetComponent<ItemShopStand>();

        // Spawn the same item every time for that item shop
        GameObject itemGameObject = rewardsManager.GetNewRandomItem(-1f, new ItemSO[] { itemSO }, -1f);
        InventoryItem inventoryItem = itemGameObject.GetComponent<InventoryItem>();
        inventoryItem.SetItemShop(this);
        
        itemGameObject.transform.parent = itemCanvas;
        itemGameObject.transform.position = itemShopStand.backItem.transform.position;
        itemGameObject.transform.localScale = Vector3.one;
        
        itemShopStand.SetItem(inventoryItem);

        // The coroutine repeats the positioning and rebuilds the stand's selectable list once the
        // frame has ended.
        StartCoroutine(SetItemPos(itemShopStand.item.transform, itemShopStand.backItem.transform, itemShopStand));
        // SetBasePos runs by name after the scene transition's move duration.
        itemShopStand.item.Invoke("SetBasePos", sceneTransition.GetMoveDuration());

        selectableDock.AddSelectable(itemShopStand.GetSelectableDock().GetComponent<Selectable>());
    }

    protected IEnumerator SetItemPos(Transform item, Transform backItem, ItemShopStand itemShopStand)
    {
        yield return new WaitForEndOfFrame();

        itemShopStand.GetSelectableDock().ResetSelectable();
        itemShopStand.GetSelectableDock().AddSelectable(itemShopStand.item.GetComponent<Selectable>());
        item.position = backItem.position;
    }

    protected virtual void SetUpShop()
    {
        floorDock.GetFloor();

        foreach(ItemSO itemSO in itemsToDrop)
        {
            InstantiateItemStand(itemSO);
        }
    }

    protected void ClearItemStand()
    {
        selectableDock.ResetSelectable();

        standCount = 0;

        foreach (Transform child in itemStandContainerTransform)
        {
            // Destroy is deferred to the end of the frame, so the children can still be looped
            // over while marked.
            Destroy(child.gameObject);
        }

        foreach (Transform child in itemCanvas)
        {
            Destroy(child.gameObject);
        }
    }
}
