using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

public class LocalizationTests : EngineTest
{
    private static void SelectLocale(string code)
    {
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.First(l => l.Identifier.Code == code);
    }

    [Fact]
    public void LocalizeAnimatorSetsOnlyTheSelectedLocalesBool()
    {
        LocalizeAnimator localize = SceneKit.Obj<LocalizeAnimator>("Logo", null);
        Animator animator = SceneKit.Add<Animator>(localize.gameObject);
        SceneKit.Set(localize, "animator", animator);
        SceneKit.Set(localize, "localizeID", new LocalizedString("Game", "localizeID"));

        SelectLocale("fr");
        localize.SetLocalizeBool();
        Assert.True(animator.GetBool("fr"));
        Assert.False(animator.GetBool("en"));

        SelectLocale("en");
        localize.SetLocalizeBool();
        Assert.True(animator.GetBool("en"));
        Assert.False(animator.GetBool("fr"));
    }

    [Fact]
    public void UnlockConditionDescriptionShowsProgressFromTheStats()
    {
        SelectLocale("en");
        UnlockCondition condition = Resources.Load<UnlockCondition>("UnlockCondition/CompletePuzzles10");
        Resources.Load<GlobalStatsSO>("GlobalStatsSO/GlobalStats").stats.completedPuzzleCount = 3;

        Assert.Equal("Complete 10 puzzles. 3/10 (30%)", condition.GetDescription());
    }
}
