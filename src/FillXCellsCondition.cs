/*
 * Unlock condition on the total number of filled cells. It gives a threshold check, localized
 * "count/target (percent)" text and an unclamped fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/FillXCells")]
public class FillXCellsCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredFillCells;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Inclusive check against the stats argument, not the serialized field.
        return globalStats.stats.completedCellCount >= requiredFillCells;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 250 of 1000 cells gives 25, shown as "250/1000 (25%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.completedCellCount / requiredFillCells * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.completedCellCount}/{requiredFillCells} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // A target of zero makes this float division return infinity.
        return (float)globalStats.stats.completedCellCount / requiredFillCells;
    }
}
