/*
 * Unlock condition that is met once the count of items thrown in the trash reaches a configured
 * requirement. It reports progress as localized count-and-percent text and as a fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;


[CreateAssetMenu(menuName = "Conditions/ThrowInTrashItems")]
public class ThrowItemInTrashCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredItemThrownCount;

    /// <summary>
    /// Reads the stats passed in, not the serialized globalStats field that the other two methods
    /// read.
    /// </summary>
    public override bool IsMet(GlobalStatsSO globalStats)
    {
        return globalStats.stats.thrownInTrashItemCount >= requiredItemThrownCount;
    }

    public override string GetDescription()
    {
        var localizedString = new LocalizedString(description.TableReference, description.TableEntryReference);
        // With 3 of 4 items thrown, 3/4f*100 = 75, which gives arg1 the text "3/4 (75%)".
        int percent = Mathf.RoundToInt(globalStats.stats.thrownInTrashItemCount / (float) requiredItemThrownCount * 100);
        localizedString.Add("arg1", new StringVariable()
            { Value = $"{globalStats.stats.thrownInTrashItemCount}/{requiredItemThrownCount} ({percent}%)" });
        return localizedString.GetLocalizedString();
    }

    public override float GetFillAmount()
    {
        return globalStats.stats.thrownInTrashItemCount / (float) requiredItemThrownCount;
    }
}
