/*
 * Sets one animator bool, named by the current locale's string for an entry, after clearing the
 * bools named by that entry in every available locale, so only the current language's parameter is
 * true.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class LocalizeAnimator : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private LocalizedString localizeID;

    public void SetLocalizeBool()
    {
        var locales = LocalizationSettings.AvailableLocales.Locales;
        foreach (var locale in locales)
        {
            string localeValue = LocalizationSettings.StringDatabase.GetLocalizedString(localizeID.TableReference, localizeID.TableEntryReference, locale);
            animator.SetBool(localeValue, false);
        }

        animator.SetBool(localizeID.GetLocalizedString(), true);
    }
}
