/*
 * Unlock condition that is met once the perfect-puzzle count reaches a target. It exposes that
 * progress as localized "count/target (percent)" text and as an unclamped fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/CompletePerfectPuzzle")]
public class CompletePerfectPuzzle : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredPerfectPuzzle;

    /// <summary>
    /// Uses the stats argument; the description and the fill use the serialized field instead.
    /// </summary>
    public override bool IsMet(GlobalStatsSO globalStats)
    {
        return globalStats.stats.perfectPuzzleCount >= requiredPerfectPuzzle;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 3 of 8 gives 37.5, and RoundToInt rounds that half to the even value, showing
        // 38%.
        int percentage = Mathf.RoundToInt((float)globalStats.stats.perfectPuzzleCount / requiredPerfectPuzzle * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.perfectPuzzleCount}/{requiredPerfectPuzzle} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // A target of zero makes this float division return infinity, or NaN when the count is
        // also zero.
        return (float)globalStats.stats.perfectPuzzleCount / requiredPerfectPuzzle;
    }
}
