/*
 * Stocks the shop on setup: up to itemStandCount item stands, each with a different random
 * droppable item from the inventory dock, then each artifact slot with a different random
 * droppable artifact, clearing the slots left once artifacts run out. StartShop shows the
 * empty-shop text when standCount is zero.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shop node: item stands with random droppable items, and artifact slots with random
/// droppable artifacts, no item or artifact twice.
/// </summary>
public class ShopManager : SpecificItemShop
{
    [SerializeField] private int itemStandCount = 3;
    [SerializeField] private ArtifactShop[] artifactShops = new ArtifactShop[0];

    private ArtifactManager artifactManager;

    private void Awake()
    {
        artifactManager = FindFirstObjectByType<ArtifactManager>();
    }

    public override void StartShop()
    {
        base.StartShop();
        emptyShopText.gameObject.SetActive(standCount == 0);
    }

    protected override void SetUpShop()
    {
        // A copy, so taking drawn items out of it leaves the dock's own list as it was.
        List<ItemSO> itemSOList = new List<ItemSO>(inventoryDock.GetAllDropableItemSO());
        for (int i = 0; i < itemStandCount && itemSOList.Count > 0; i++)
        {
            ItemSO itemSO = itemSOList[Random.Range(0, itemSOList.Count)];
            // Removing the drawn item prevents duplicates; with 2 droppable items and 3 stands the
            // loop stops after 2.
            itemSOList.Remove(itemSO);
            InstantiateItemStand(itemSO);
        }

        List<ArtifactSO> artifactSOList = artifactManager.GetAllDropableArtifacts();
        foreach (ArtifactShop artifactShop in artifactShops)
        {
            // With 3 slots and 1 artifact, the first slot sells it and the other 2 are cleared.
            if (artifactSOList.Count == 0)
            {
                artifactShop.ClearShop();
                continue;
            }
            ArtifactSO artifactSO = artifactSOList[Random.Range(0, artifactSOList.Count)];
            artifactSOList.Remove(artifactSO);
            artifactShop.SetArtifactToSpawn(artifactSO);
            artifactShop.StartShop();
        }
    }
}
