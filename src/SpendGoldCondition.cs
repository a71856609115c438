/*
 * Unlock condition that tracks gold spent through the stats' loseGoldCount counter. It provides a
 * threshold check, localized progress text and a fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/SpendGold")]
public class SpendGoldCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredGoldSpent;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // The spent total is read from loseGoldCount; equal to the target counts as met.
        return globalStats.stats.loseGoldCount >= requiredGoldSpent;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 80 of 200 gold gives 40, shown as "80/200 (40%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.loseGoldCount / requiredGoldSpent * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.loseGoldCount}/{requiredGoldSpent} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // Not clamped, so spending past the target returns more than 1.
        return (float)globalStats.stats.loseGoldCount / requiredGoldSpent;
    }
}
