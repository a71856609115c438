/*
 * Keeps the persistent cross-run statistics, saves them to and loads them from a JSON file named
 * after the asset in the persistent data folder, and applies unlocks to them.
 * CheckAllUnlockConditions first builds a map from each unlock condition to the artifact, item and
 * map-node assets that reference it, loaded from Resources. When a condition is met for the first
 * time, it marks the linked entries as unlocked in the stats lists and can raise one popup per
 * linked asset. The Increment methods add to per-entity count entries, creating each entry with
 * its unlock state the first time it is counted, and the Get methods look entries up by internal
 * ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "GlobalStatsSO", menuName = "Scriptable Objects/GlobalStatsSO")]
public class GlobalStatsSO : ScriptableObject
{
    /// <summary>
    /// Written by SaveJSON and replaced with a new instance by LoadJSON and ResetJSON, so any
    /// reference taken to the old instance no longer tracks the live stats after a load or reset.
    /// </summary>
    public GlobalStatsData stats;
    /// <summary>
    /// Conditions already handled, so each one unlocks and pops up at most once while this list
    /// lives. It is not written to the JSON file, and LoadJSON does not clear it.
    /// </summary>
    private readonly List<UnlockCondition> unlockedConditionList = new();
    /// <summary>
    /// A condition shared by several assets maps to all of them, and an asset with several
    /// conditions appears under each of its conditions.
    /// </summary>
    private readonly Dictionary<UnlockCondition, List<ScriptableObject>> unlockConditionDictionary = new();

    [SerializeField] LocalizedString ID_Unlocked;

    public void SaveJSON()
    {
        // Stamps the running application version into stats so that it is written with them.
        UpdateLastVersionUse();

        string json = JsonUtility.ToJson(stats);
        // Overwrites the file at persistentDataPath/<asset name>.json, the same path LoadJSON
        // reads.
        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + name + ".json", json);
    }

    public void LoadJSON()
    {
        // This stamp lands on the current stats object, which is replaced when a file exists, so
        // loaded stats keep the version stored in the file until the next save.
        UpdateLastVersionUse();

        if (System.IO.File.Exists(Application.persistentDataPath + "/" + name + ".json"))
        {
            string json = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + name + ".json");
            
            stats = JsonUtility.FromJson<GlobalStatsData>(json);
            return;
        }
        else
        {
            // With no save file, stats start fresh and are written out at once, so the file exists
            // after the first load.
            ResetJSON();
        }
    }

    /// <summary>
    /// Unlocks change only the in-memory stats, and nothing here saves them, so SaveJSON must run
    /// afterwards for them to persist.
    /// </summary>
    public void CheckAllUnlockConditions(bool popupTrigger)
    {
        // The map is built on first use. If no scanned asset has any conditions, it stays empty
        // and the scan runs again on every call.
        if (unlockConditionDictionary.Count == 0)
        {
            LoadAllScriptableObjectUnlockable();
        }

        foreach (UnlockCondition unlockCondition in unlockConditionDictionary.Keys)
        {
            if (unlockCondition == null) continue;
            // A condition that is already met is skipped, so IsMet is not evaluated again and no
            // second popup appears.
            if (unlockedConditionList.Contains(unlockCondition)) continue;

            if (unlockCondition.IsMet(this))
            {
                unlockedConditionList.Add(unlockCondition);
                UnlockEntriesForCondition(unlockCondition);

                // Trigger the popup if the condition is met
                if (popupTrigger) PopupUnlockTrigger(unlockCondition);
            }
        }
    }

    private void LoadAllScriptableObjectUnlockable()
    {
        unlockConditionDictionary.Clear();
        // Only these three Resources folders are scanned. Assets placed elsewhere are never
        // unlocked through CheckAllUnlockConditions.
        LoadSOWithUnlockConditions<ArtifactSO>("ArtifactSO/Finished");
        LoadSOWithUnlockConditions<ItemSO>("ItemSO/Finished");
        LoadSOWithUnlockConditions<MapNodeSO>("MapNodeSO");
    }

    private void LoadSOWithUnlockConditions<T>(string path) where T : ScriptableObject, IHasUnlockConditions
    {
        T[] arraySO = Resources.LoadAll<T>(path);

        foreach (T so in arraySO)
        {
            UnlockCondition[] conditions = so.GetUnlockConditions();

            foreach (UnlockCondition condition in conditions)
            {
                if (condition == null) continue;

                // Creates the list the first time a condition is seen, so later assets that share
                // the condition are appended to that same list.
                if (!unlockConditionDictionary.TryGetValue(condition, out var list))
                {
                    list = new List<ScriptableObject>();
                    unlockConditionDictionary.Add(condition, list);
                }

                list.Add(so);
            }
        }
    }

    private void UnlockEntriesForCondition(UnlockCondition condition)
    {
        if (!unlockConditionDictionary.TryGetValue(condition, out var linkedScriptableObjects))
        {
            return;
        }
        foreach (ScriptableObject so in linkedScriptableObjects)
        {
            string id = null;
            List<CountSOEntry> targetList = null;

            switch (so)
            {
                case ArtifactSO artifactSO:
                    id = artifactSO.InternalID;
                    targetList = stats.artifactsCE;
                    break;
                case ItemSO itemSO:
                    id = itemSO.InternalID;
                    targetList = stats.itemsCE;
                    break;
                case MapNodeSO mapNodeSO:
                    id = mapNodeSO.InternalID;
                    targetList = stats.placesCE;
                    break;
            }

            // Any asset type not matched above leaves both values null and is skipped.
            if (id == null || targetList == null)
            {
                continue;
            }
            
            // Unlocks granted by a DemoCondition mark the entry unlocked without flagging it as
            // new in the collection.
            bool isDemo = condition is DemoCondition;

            // Try to find the entry in the target list
            CountSOEntry entry = targetList.Find(e => e.itemID == id);
            if (entry == null)
            {
                // If the entry doesn't exist, create it
                targetList.Add(new CountSOEntry
                {
                    itemID = id,
                    count = 0,
                    isUnlocked = true,
                    isNewInCollection = !isDemo
                });
            }
            else if (!entry.isUnlocked)
            {
                // Only a locked entry is changed. An entry that is already unlocked keeps its
                // current new-in-collection flag.
                entry.isUnlocked = true;
                entry.isNewInCollection = !isDemo;
            }
        }
    }

    private void PopupUnlockTrigger(UnlockCondition unlockCondition)
    {
        // Popups need an UnlockPopupManager in a loaded scene. Without one, nothing is shown, and
        // the Steam stat update below is skipped as well.
        UnlockPopupManager unlockPopupManager = FindFirstObjectByType<UnlockPopupManager>();
        if (unlockPopupManager == null)
        {
            return;
        }

        if (!unlockCondition.GetTriggerPopup())
        {
            return;
        }

        if (!unlockConditionDictionary.ContainsKey(unlockCondition))
        {
            return;
        }

        string desctiption = unlockCondition.GetDescription();

        // Each linked asset gets its own popup, and all of them share the condition's description.
        foreach (ScriptableObject so in unlockConditionDictionary[unlockCondition])
        {
            string title = ID_Unlocked.GetLocalizedString() + " : ";
            Sprite icon = null;
            // Common stays the rarity for items and map nodes; only artifacts override it.
            ArtifactRarity rarity = ArtifactRarity.Common;

            switch (so)
            {
                case ArtifactSO artifactSO:
                    title += artifactSO.GetName();
                    icon = artifactSO.GetIcon();
                    rarity = artifactSO.GetArtifactRarity();
                    ArtifactManager _artifactManager = FindFirstObjectByType<ArtifactManager>();
                    if (_artifactManager != null)
                    {
                        int unlockedArtifactCount = _artifactManager.GetUnlockedArtifactCount();
                        // Sends the current unlocked-artifact count to the Steam stat. This
                        // happens only on this popup path, so the stat is not updated when popups
                        // are off or no managers are present.
                        SteamStatsManager.Instance.SetStat("ARTIFACT_UNLOCKED", unlockedArtifactCount, true);
                    }
                    break;
                case ItemSO itemSO:
                    title += itemSO.GetName();
                    icon = itemSO.GetIcon();
                    break;
                case MapNodeSO mapNodeSO:
                    title += mapNodeSO.nodeName.GetLocalizedString();
                    icon = mapNodeSO.icon;
                    break;
            }

            unlockPopupManager.CreatePopup(icon, title, desctiption, rarity);
        }
    }

    [ContextMenu("Reset JSON")]
    public void ResetJSON()
    {
        // Discards all statistics and overwrites the save file with fresh defaults.
        stats = new GlobalStatsData();
        SaveJSON();
    }

    public void UpdateLastVersionUse()
    {
        stats.lastVersionUsed = Application.version;
    }

    #region CE - increment

    /// <summary>
    /// Returns true only when a new entry is created, that is, the first time this ID is counted in
    /// this list. An existing entry only gains amount: count 2 plus amount 1 becomes 3, returns
    /// false, and leaves its unlock flags untouched.
    /// </summary>
    private bool IncrementCE(List<CountSOEntry> list, string entityID, bool hasUnlockCondition, bool unlockNow, int amount)
    {
        CountSOEntry entry = list.Find(e => e.itemID == entityID);
        if (entry != null)
        {
            entry.count += amount;
            return false;
        }

        CountSOEntry newEntry = new()
        {
            itemID = entityID,
            count = amount
        };

        if (!hasUnlockCondition)
        { 
            // No unlock condition so it is unlocked from the start and not new
            newEntry.isUnlocked = true;
            newEntry.isNewInCollection = false;
        }
        else
        {
            // Entry has an unlock condition so we check it and set the value
            newEntry.isUnlocked = unlockNow;
            newEntry.isNewInCollection = unlockNow;
        }


        list.Add(newEntry);
        return true;
    }

    public bool IncrementArtifactCE(ArtifactSO artifactSO, int amount = 1)
    {
        bool hasUnlockCondition = artifactSO.GetUnlockConditions().Length > 0;
        // unlockNow matters only when conditions exist; CanUnlock evaluates them against this
        // stats object.
        bool unlockNow = !hasUnlockCondition || artifactSO.CanUnlock(this);
        return IncrementCE(stats.artifactsCE, artifactSO.InternalID, hasUnlockCondition, unlockNow, amount);
    }

    public bool IncrementItemCE(ItemSO itemSO, int amount = 1)
    {
        bool hasUnlockCondition = itemSO.GetUnlockConditions().Length > 0;
        bool unlockNow = !hasUnlockCondition || itemSO.CanUnlock(this);
        return IncrementCE(stats.itemsCE, itemSO.InternalID, hasUnlockCondition, unlockNow, amount);
    }

    public bool IncrementPlaceCE(MapNodeSO mapNodeSO, int amount = 1)
    {
        bool hasUnlockCondition = mapNodeSO.GetUnlockConditions().Length > 0;
        bool unlockNow = !hasUnlockCondition || mapNodeSO.CanUnlock(this);
        return IncrementCE(stats.placesCE, mapNodeSO.InternalID, hasUnlockCondition, unlockNow, amount);
    }

    public bool IncrementBossCE(MapNodeSO mapNodeSO, int amount = 1)
    {
        bool hasUnlockCondition = mapNodeSO.GetUnlockConditions().Length > 0;
        bool unlockNow = !hasUnlockCondition || mapNodeSO.CanUnlock(this);
        // Bosses are map nodes, so they use the map node's conditions but are counted in their own
        // list, separate from places.
        return IncrementCE(stats.bossCE, mapNodeSO.InternalID, hasUnlockCondition, unlockNow, amount);
    }
    #endregion

    #region CE - get

    /// <summary>
    /// Returns null for an ID that has never been counted, so callers must handle a null entry.
    /// </summary>
    private CountSOEntry GetCE(List<CountSOEntry> list, string entityID)
    {
        CountSOEntry entry = list.Find(e => e.itemID == entityID);
        return entry;
    }

    public CountSOEntry GetArtifactCE_Entry(ArtifactSO artifactSO)
    {
        return GetCE(stats.artifactsCE, artifactSO.InternalID);
    }

    public CountSOEntry GetItemCE_Entry(ItemSO itemSO)
    {
        return GetCE(stats.itemsCE, itemSO.InternalID);
    }

    public CountSOEntry GetPlaceCE_Entry(MapNodeSO mapNodeSO)
    {
        return GetCE(stats.placesCE, mapNodeSO.InternalID);
    }

    public CountSOEntry GetBossCE_Entry(MapNodeSO mapNodeSO)
    {
        return GetCE(stats.bossCE, mapNodeSO.InternalID);
    }
    #endregion
}
