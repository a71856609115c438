/*
 * Unlock condition that counts completed floors as the highest floor reached minus one. It is met
 * when that count reaches the required floor, and the same offset is used for the progress text
 * and the fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/CompleteFloor")]
public class CompleteFloorXCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredFloor;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Example: maxFloorReach 4 counts as 3 completed floors, so a requirement of 3 is met.
        return globalStats.stats.maxFloorReach -1 >= requiredFloor;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // The int 100 is promoted to float, so the rounding matches the other conditions: 2 of 5
        // gives 40%.
        int percentage = Mathf.RoundToInt((float)(globalStats.stats.maxFloorReach - 1) / requiredFloor * 100);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.maxFloorReach - 1}/{requiredFloor} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        return (float)(globalStats.stats.maxFloorReach - 1) / requiredFloor;
    }
}
