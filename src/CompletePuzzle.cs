/*
 * Unlock condition tied to the total number of completed puzzles. It offers a threshold check,
 * localized progress text and a fill ratio that the item and map-node unlock helpers can query.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/CompletePuzzle")]
public class CompletePuzzle : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredCompletedPuzzle;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Inclusive comparison: reaching exactly the target counts as met.
        return globalStats.stats.completedPuzzleCount >= requiredCompletedPuzzle;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 12 of 20 gives 60, so arg1 becomes "12/20 (60%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.completedPuzzleCount / requiredCompletedPuzzle * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.completedPuzzleCount}/{requiredCompletedPuzzle} ({percentage}%)" });
        return desc.GetLocalizedString();
    }

    public override float GetFillAmount()
    {
        // The ratio is not clamped and can exceed 1 once the target is passed.
        return (float)globalStats.stats.completedPuzzleCount / requiredCompletedPuzzle;
    }
}
