/*
 * Unlock condition that is met once the won-game count reaches the configured requirement,
 * reporting progress as localized text and as a fill ratio.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

[CreateAssetMenu(menuName = "Conditions/WinXGames")]
public class WinXGamesCondition : UnlockCondition
{
    [SerializeField] private GlobalStatsSO globalStats;
    [SerializeField] private int requiredWonGames;

    /// <summary>
    /// Checks the stats passed in, while GetDescription and GetFillAmount read the serialized
    /// globalStats field instead.
    /// </summary>
    public override bool IsMet(GlobalStatsSO globalStats)
    {
        return globalStats.stats.successGameCount >= requiredWonGames;
    }

    public override string GetDescription()
    {
        var localizedString = new LocalizedString(description.TableReference, description.TableEntryReference);
        // The percent is rounded to the nearest whole number: 2 of 3 wins gives 66.67, shown as
        // "2/3 (67%)".
        int percent = Mathf.RoundToInt(globalStats.stats.successGameCount / (float) requiredWonGames * 100);
        localizedString.Add("arg1",
            new StringVariable()
                { Value = $"{globalStats.stats.successGameCount}/{requiredWonGames} ({percent}%)" });
        return localizedString.GetLocalizedString();
    }

    public override float GetFillAmount()
    {
        return globalStats.stats.successGameCount / (float) requiredWonGames;
    }
}
