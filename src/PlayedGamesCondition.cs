/*
 * Unlock condition on the number of games played. It provides the threshold check, the localized
 * "count/target (percent)" text and an unclamped fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/PlayedGames")]
public class PlayedGamesCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredGames;

    public override bool IsMet(GlobalStatsSO globalStats)
    {
        // Reaching exactly the target counts as met.
        return globalStats.stats.gamePlayedCount >= requiredGames;
    }

    public override string GetDescription()
    {
        LocalizedString desc = new LocalizedString(description.TableReference, description.TableEntryReference);
        // Example: 7 of 10 games gives 70, so arg1 is "7/10 (70%)".
        int percentage = Mathf.RoundToInt((float)globalStats.stats.gamePlayedCount / requiredGames * 100f);
        desc.Add("arg1", new StringVariable() { Value = $"{globalStats.stats.gamePlayedCount}/{requiredGames} ({percentage}%)" });
        return desc.GetLocalizedString();
    }
    public override float GetFillAmount()
    {
        // A target of zero makes this return infinity, or NaN with no games played.
        return (float)globalStats.stats.gamePlayedCount / requiredGames;
    }
}
