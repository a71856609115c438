/*
 * Holds one playable class's fixed settings (base HP, base time, level rewards, unlock conditions)
 * alongside its mutable ClassData, which it keeps as a JSON file named after the asset in the
 * persistent data folder. LoadJSON must run before the progress getters mean anything; a missing
 * file is replaced by fresh defaults and written out. Of the progress changes, only
 * SetMaxDifficultyCompleted saves on its own. Unlock checks walk the condition array against a
 * global stats asset, which SetGlobalStats can also supply.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

[CreateAssetMenu(fileName = "ClassSO", menuName = "Scriptable Objects/ClassSO")]
public class ClassSO : ScriptableObject, IHasUnlockConditions
{
    public enum ClassRequirementType
    {
        None,
        PlayXGame,
        ReachFloorX,
    }

    public enum LevelRewardType
    {
        None,
        Artifact,
        Item,
        HP,
        Time,
    }

    [System.Serializable]
    public struct LevelReward
    {
        public LevelRewardType levelRewardType;

        public ArtifactSO artifact;
        public ItemSO item;
        public int amount;
    }

    public List<LevelReward> levelRewards;

    [SerializeField] private GlobalStatsSO globalStats;

    [SerializeField] private UnityEngine.Localization.LocalizedString ID_Name;
    [SerializeField] private Vector2Int baseHP;
    [SerializeField] private int baseTime;

    [SerializeField] private ClassData classData;

    public void SaveJSON()
    {
        string jsonData = JsonUtility.ToJson(classData);
        // The path depends only on the asset name, so assets sharing a name share one file.
        File.WriteAllText(Application.persistentDataPath + "/" + name + ".json", jsonData);
    }

    public void LoadJSON()
    {
        if (File.Exists(Application.persistentDataPath + "/" + name + ".json"))
        {
            string jsonData = File.ReadAllText(Application.persistentDataPath + "/" + name + ".json");
            classData = JsonUtility.FromJson<ClassData>(jsonData);
        }
        else
        {
            // Without a file, defaults are created and written, so the next load finds one.
            ResetJSON();
        }
    }

    public void ResetJSON()
    {
        classData = new ClassData();
        SaveJSON();
    }

    public string GetName()
    {
        return ID_Name.GetLocalizedString();
    }

    public Vector2Int GetBaseHP()
    {
        return baseHP;
    }

    public int GetBaseTime()
    {
        return baseTime;
    }

    public int GetLevel()
    {
        return classData.level;
    }

    public bool IsLastDifficultyNew()
    {
        return classData.isLastDifficultyNew;
    }

    public int GetGamePlayedCount()
    {
        return classData.gamePlayedCount;
    }

    public void IncreaseGamePlayedCount()
    {
        classData.gamePlayedCount += 1;
    }

    public void SetIsLastDifficultyNew(bool active)
    {
        classData.isLastDifficultyNew = active;
    }

    public void AddXP(int xp)
    {
        // The level rises by one per full 1000 of old plus new XP, capped at 20, and must be
        // computed before xpAmount is overwritten. For example, level 3 with 800 XP plus 450 gives
        // 1250: level 4 with 250 left. At the cap the remainder is still stored.
        classData.level = Mathf.Min(20, classData.level + Mathf.FloorToInt((classData.xpAmount + xp) / 1000));
        classData.xpAmount = (classData.xpAmount + xp) % 1000;
    }

    public int GetXP()
    {
        return classData.xpAmount;
    }

    public bool IsXPMax()
    {
        return classData.level == 20;
    }

    public void SetMaxDifficultyCompleted(int maxDifficulty)
    {
        // Every completion is appended, duplicates included.
        classData.difficultyCompletedList.Add(maxDifficulty);

        // Raising the global record triggers a recheck of all unlock conditions.
        if(maxDifficulty > globalStats.stats.maxDifficultyCompleted)
        {
            globalStats.stats.maxDifficultyCompleted = maxDifficulty;
            globalStats.CheckAllUnlockConditions(true);
        }

        // Completing difficulty N unlocks N+1, flagged new only when it passes the stored maximum:
        // with max 2, completing 2 unlocks 3 and marks it new, while completing 1 changes nothing,
        // and Max keeps the value from dropping.
        if(maxDifficulty + 1 > classData.maxDifficultyUnlocked)
        {
            classData.isLastDifficultyNew = true;
        }

        classData.maxDifficultyUnlocked = Mathf.Max(maxDifficulty + 1, classData.maxDifficultyUnlocked);

        SaveJSON();
    }

    public int GetMaxDifficultyUnlocked()
    {
        return classData.maxDifficultyUnlocked;
    }

    [Header("Conditions")]
    [SerializeField] private UnlockCondition[] unlockConditions = new UnlockCondition[0];

    public void SetGlobalStats(GlobalStatsSO statsSO)
    {
        globalStats = statsSO;
    }

    public bool CanUnlock(GlobalStatsSO stats)
    {
        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition condition = unlockConditions[i];
            // Null entries are skipped, and an empty array means the class is unlockable.
            if (condition != null && !condition.IsMet(stats))
                return false;
        }
        return true;
    }

    public UnlockCondition[] GetUnlockConditions()
    {
        return unlockConditions;
    }

    public string GetConditionDescription()
    {
        string desc = "";

        for (int i = 0; i < unlockConditions.Length; i++)
        {
            UnlockCondition cond = unlockConditions[i];
            if (cond == null) continue;

            // Descriptions are joined with line breaks; with no conditions the result is empty.
            if (desc != "") desc += "\n";
            desc += cond.GetDescription();
        }

        return desc;
    }
}
