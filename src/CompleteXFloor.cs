/*
 * Unlock condition on the completed-floor counter, used directly without the minus-one offset that
 * CompleteFloorXCondition applies. It provides the check, the localized progress text and the fill
 * ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/CompleteXFloor")]
public class CompleteXFloor : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredFloor;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Example: 5 completed floors meets a requirement of 5.
        return globalStats.stats.completedFloorCount >= requiredFloor;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // 1 of 3 gives 33.3, which shows as 33%.
        int percentage = Mathf.RoundToInt((float)globalStats.stats.completedFloorCount / requiredFloor * 100);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.completedFloorCount}/{requiredFloor} ({percentage}%)" });
        return desc.GetLocalizedString();
    }

    public override float GetFillAmount()
    {
        // Returns the raw ratio, so progress past the target gives values above 1.
        return (float)globalStats.stats.completedFloorCount / requiredFloor;
    }
}
