using Steamworks;
using UnityEngine;

/// <summary>
/// Sends achievements and stats to Steam. One instance lives across scenes; a second one
/// destroys itself. Without Steam every call does nothing.
/// </summary>
public class SteamStatsManager : MonoBehaviour
{
    public static SteamStatsManager Instance;

    private bool isInitialized;
    private bool hasUnstoredStats;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        isInitialized = SteamAPI.Init();
    }

    private void OnDestroy()
    {
        if (Instance != this || !isInitialized)
        {
            return;
        }
        // Stats added without storing are sent before Steam shuts down.
        if (hasUnstoredStats)
        {
            SteamUserStats.StoreStats();
        }
        SteamAPI.Shutdown();
    }

    public void UnlockAchievement(string achievementName)
    {
        if (!isInitialized)
        {
            return;
        }
        SteamUserStats.GetAchievement(achievementName, out bool achieved);
        if (achieved)
        {
            return;
        }
        SteamUserStats.SetAchievement(achievementName);
        Store();
    }

    /// <summary>
    /// Adds amount to the stat. Frequent stats pass storeNow false and are sent with the next
    /// store.
    /// </summary>
    public void AddStat(string statName, int amount = 1, bool storeNow = true)
    {
        if (!isInitialized)
        {
            return;
        }
        SteamUserStats.GetStat(statName, out int value);
        SteamUserStats.SetStat(statName, value + amount);
        if (storeNow)
        {
            Store();
        }
        else
        {
            hasUnstoredStats = true;
        }
    }

    /// <summary>
    /// Sets a best or a count that only grows (BEST_FLOOR_COMPLETED, ARTIFACT_UNLOCKED...): a
    /// value not above the stored one is ignored, so a shorter run keeps the best.
    /// </summary>
    public void SetStat(string statName, int value, bool storeNow)
    {
        if (!isInitialized)
        {
            return;
        }
        SteamUserStats.GetStat(statName, out int current);
        if (value <= current)
        {
            return;
        }
        SteamUserStats.SetStat(statName, value);
        if (storeNow)
        {
            Store();
        }
        else
        {
            hasUnstoredStats = true;
        }
    }

    private void Store()
    {
        SteamUserStats.StoreStats();
        hasUnstoredStats = false;
    }
}
