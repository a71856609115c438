/*
 * Unlock condition that is met once the collected gold-cell total reaches a set target. It also
 * reports progress as localized text and as a fill ratio. IsMet reads the stats passed to it,
 * while the text and the fill read the serialized globalStats field.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/CollectXGoldCell")]
public class CollectXGoldCellsCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredGoldCells;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        return globalStats.stats.collectedGoldCellCount >= requiredGoldCells;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 30 of 40 cells gives 0.75 × 100 = 75, so arg1 becomes "30/40 (75%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.collectedGoldCellCount / requiredGoldCells * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.collectedGoldCellCount}/{requiredGoldCells} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // The ratio is not clamped, so 50 of 40 cells returns 1.25.
        return (float)globalStats.stats.collectedGoldCellCount / requiredGoldCells;
    }
}
