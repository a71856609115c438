/*
 * Unlock condition on the total gold gained. It exposes a threshold check, progress text for the
 * localized entry's arg1 and a fill ratio computed from the serialized stats asset.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/GainGold")]
public class GainGoldCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredGoldGained;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Equal to the target counts as met.
        return globalStats.stats.goldGained >= requiredGoldGained;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 150 of 500 gold gives 30, so arg1 is "150/500 (30%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.goldGained / requiredGoldGained * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.goldGained}/{requiredGoldGained} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // The ratio is not clamped: 600 of 500 returns 1.2.
        return (float)globalStats.stats.goldGained / requiredGoldGained;
    }
}
