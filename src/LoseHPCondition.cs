/*
 * Unlock condition on the lost-HP counter. It offers a threshold check, localized progress text
 * and a fill ratio read from the serialized stats asset.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/LoseHP")]
public class LoseHPCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredLoseHP;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Inclusive comparison against the stats argument.
        return globalStats.stats.loseHPCount >= requiredLoseHP;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 45 of 60 gives 75, shown as "45/60 (75%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.loseHPCount / requiredLoseHP * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.loseHPCount}/{requiredLoseHP} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // The ratio is not clamped, so exceeding the target gives values above 1.
        return (float)globalStats.stats.loseHPCount / requiredLoseHP;
    }
}
