/*
 * Unlock condition that is met when the highest completed difficulty reaches the required level.
 * It also formats that progress as localized text and as a fill ratio read from the serialized
 * stats asset.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/CompleteDifficultyX")]
public class CompleteDifficultyXCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredDifficulty;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        return globalStats.stats.maxDifficultyCompleted >= requiredDifficulty;
    }

    public override string GetDescription()
    {
        // A negative stored value shows as 0 in the text, but the fill amount below still uses the
        // raw value.
        int difficulty = Mathf.Max(0, globalStats.stats.maxDifficultyCompleted);
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: difficulty 2 of 3 gives 66.67, which rounds to 67%.
        int percentage = Mathf.RoundToInt((float)difficulty / requiredDifficulty * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{difficulty}/{requiredDifficulty} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // With a raw value of -1 and a requirement of 3, this returns about -0.33.
        return (float)globalStats.stats.maxDifficultyCompleted / requiredDifficulty;
    }
}
