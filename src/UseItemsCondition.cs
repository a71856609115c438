/*
 * Unlock condition that is met once the used-item count reaches the configured requirement, with
 * progress shown as localized text and as a fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/UseItems")]
public class UseItemsCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredItemUsedCount;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        return globalStats.stats.usedItemCount >= requiredItemUsedCount;
    }

    public override string GetDescription()
    {
        // Each call builds a new LocalizedString from the description's table and entry, so arg1
        // goes into a fresh variable set rather than into the serialized field.
        var localizedString = new LocalizedString(description.TableReference, description.TableEntryReference);
        int percent = Mathf.RoundToInt(globalStats.stats.usedItemCount / (float) requiredItemUsedCount * 100);
        localizedString.Add("arg1", new StringVariable()
            { Value = $"{globalStats.stats.usedItemCount}/{requiredItemUsedCount} ({percent}%)" });
        return localizedString.GetLocalizedString();
    }

    public override float GetFillAmount()
    {
        // The result is not clamped: 15 uses against 10 required gives 1.5.
        return globalStats.stats.usedItemCount / (float) requiredItemUsedCount;
    }
}
