using System.Collections.Generic;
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

        // The animator's parameters, as its state machine reads them.
        Dictionary<string, bool> parameters = (Dictionary<string, bool>)SceneKit.Get(animator, "bools");
        Assert.Equal(new Dictionary<string, bool> { { "en", false }, { "fr", true } }, parameters);
    }
}
