/*
 * Waits for Unity Localization to initialize, then applies the saved locale code, or stores the
 * current locale's code when the saved one is missing or unknown. It then fills the dropdown with
 * each language's name, written in that language, with the current one first. SelectLanguage maps
 * the chosen text back to a locale, selects it and saves its code.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class LocaleDropdown : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField] private SettingsSO settingsSO;
    [SerializeField] private LocalizedString ID_Language;

    void Start()
    {
        StartCoroutine(InitLocalization());
    }


    private IEnumerator InitLocalization()
    {
        var op = LocalizationSettings.InitializationOperation;
        // Yielding the initialization operation suspends the coroutine until localization is
        // ready, so the locales can be read afterwards.
        yield return op;

        if (LocalizationSettings.AvailableLocales == null || LocalizationSettings.AvailableLocales.Locales == null)
        {
            Debug.LogError("AvailableLocales non initialise");
            yield break;
        }

        LoadSettings();
    }

    private void LoadSettings()
    {
        string savedLocaleCode = settingsSO.cloudSettingsData.localeCode;

        Locale targetLocale = null;
        var availableLocales = LocalizationSettings.AvailableLocales.Locales;

        if (!string.IsNullOrEmpty(savedLocaleCode))
        {
            // The match ignores case, so a saved "EN" matches a locale coded "en".
            targetLocale = availableLocales.FirstOrDefault(l =>
                l.Identifier.Code.Equals(savedLocaleCode, StringComparison.OrdinalIgnoreCase)
            );
        }

        if (targetLocale != null)
        {
            LocalizationSettings.SelectedLocale = targetLocale;
        }
        else
        {
            // A missing or unmatched code is replaced in memory by the current locale's code; only
            // SelectLanguage writes it to disk.
            settingsSO.cloudSettingsData.localeCode = LocalizationSettings.SelectedLocale.Identifier.Code;
        }

        SetDropdown();
    }

    public void SetDropdown()
    {
        dropdown.ClearOptions();

        var locale = LocalizationSettings.SelectedLocale;
        // Looks up the same entry in the given locale, so each option shows the language's own
        // name.
        string nativeName = LocalizationSettings.StringDatabase.GetLocalizedString(ID_Language.TableReference, ID_Language.TableEntryReference, locale);

        // The current locale is always option 0, and the others follow in the order of the
        // available locales.
        dropdown.options.Add(new TMP_Dropdown.OptionData(nativeName));

        foreach (var availableLocale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (availableLocale != locale)
            {
                string otherNativeName = LocalizationSettings.StringDatabase.GetLocalizedString(ID_Language.TableReference, ID_Language.TableEntryReference, availableLocale);

                dropdown.options.Add(new TMP_Dropdown.OptionData(otherNativeName));
            }
        }

        dropdown.RefreshShownValue();
    }

    public void SelectLanguage()
    {
        var currentLocale = LocalizationSettings.SelectedLocale;

        foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (locale != currentLocale)
            {
                string otherNativeName = LocalizationSettings.StringDatabase.GetLocalizedString(ID_Language.TableReference, ID_Language.TableEntryReference, locale);

                // Matches by display text and skips the current locale, so picking option 0 keeps
                // the locale; if two locales share a name, the first one wins.
                if (dropdown.options[dropdown.value].text == otherNativeName)
                {
                    LocalizationSettings.SelectedLocale = locale;
                    break;
                }
            }
        }

        // The code is saved even when the selection did not change.
        settingsSO.cloudSettingsData.localeCode = LocalizationSettings.SelectedLocale.Identifier.Code;
        settingsSO.SaveJSON();
    }
}
