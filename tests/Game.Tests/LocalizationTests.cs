/*
 * Checks that a localized animator raises only the selected locale's flag on its animator; the
 * test wires the component's private fields by hand, then selects French before calling it.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

public class LocalizationTests : EngineTest
{
    /// <summary>
    /// First throws when no available locale has the given code, so a misspelt code fails the test
    /// at once.
    /// </summary>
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

        Assert.True(AnimatorFlag(animator, "fr"));
        Assert.False(AnimatorFlag(animator, "en"));
    }
}
