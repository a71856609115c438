/*
 * Adds a caught fish item to the inventory and plays the catch sound, but only when at least one
 * inventory case is free. Otherwise the catch does nothing.
 */
using UnityEngine;

public class FishingRodManager : MonoBehaviour
{
    public ItemSO ISO_GoldenFish;
    public ItemSO ISO_BloodOctopus;

    private InventoryDock inventoryDock;

    private void Awake()
    {
        inventoryDock = FindFirstObjectByType<InventoryDock>();
    }

    public void CatchFish(ItemSO fishISO)
    {
        if(inventoryDock.GetCaseAvailableAmount() > 0)
        {
            inventoryDock.AddItemInInventoryWithItemSO(fishISO);

            SoundManager.Instance.PlaySound2D("FishingRod_Catch");
        }
    }

    /// <summary>
    /// Editor context-menu hook that catches a golden fish.
    /// </summary>
    [ContextMenu("Test Catch Golden Fish")]
    public void TestCatchGoldenFish()
    {
        CatchFish(ISO_GoldenFish);
    }
}
