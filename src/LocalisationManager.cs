/*
 * Builds a fixed table of supported languages for the I2 localisation package and picks the
 * startup language. Awake fills static name, code and translated-name arrays that callers index by
 * position. Start converts a Steam-style language name to an I2 language name and applies it if I2
 * has it, once straight away and again two frames later when Steam is initialised. SetLanguage
 * switches by table index, and Translate looks terms up with the term itself as fallback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using System;

public class LocalisationManager : MonoBehaviour
{
    /// <summary>
    /// One row of the language table: the I2 language name, its code and the label shown for it.
    /// </summary>
    [Serializable]
    public class Language
    {
        public string languageName;
        public string languageCode;
        public string translatedName;

        public Language(string languageName, string languageCode, string translatedName)
        {
            this.languageName = languageName;
            this.languageCode = languageCode;
            this.translatedName = translatedName;
        }
    }

    /// <summary>
    /// Set by InitLanguages to the table length; it stays zero until Awake has run, so SetLanguage
    /// returns false before then.
    /// </summary>
    public static int NumLanguages = 0;
    private static Language[] Languages;
    public static string[] LanguageNames;
    public static string[] LanguageCodes;
    public static string[] TranslatedLanguageNames;

    public static string SystemLanguage = string.Empty;
    public static string[] SteamLanguages =
    {
        "brazilian",
        "bulgarian",
        "czech",
        "danish",
        "dutch",
        "english",
        "finnish",
        "french",
        "german",
        "greek",
        "hungarian",
        "italian",
        "japanese",
        "koreana",
        "norwegian",
        "polish",
        "portuguese",
        "romanian",
        "russian",
        "schinese",
        "spanish",
        "swedish",
        "tchinese",
        "thai",
        "turkish",
        "ukrainian"
    };


    void Awake()
    {
        InitLanguages();
    }

    /// <summary>
    /// Coroutine: the two yields put the Steam check two frames after the first assignment.
    /// </summary>
    IEnumerator Start()
    {
        SystemLanguage = "English";
        string language = ConvertSteamLanguageString(SystemLanguage);

        // Only a language that I2 reports as available is applied; otherwise the current one is
        // kept.
        if (!string.IsNullOrEmpty(language) && LocalizationManager.HasLanguage(language, true, true))
        {
            LocalizationManager.CurrentLanguage = language;
            Debug.Log("Force Set Localisation Language to: " + LocalizationManager.CurrentLanguage);
        }

        yield return null;
        yield return null;

        if (SteamManager.Initialized)
        {
            try
            {
                SystemLanguage = "English";
            }
            catch (Exception e)
            {
                Debug.Log("Steamworks failed to load and find language. " + e.Message);
            }

            if (!string.IsNullOrEmpty(SystemLanguage))
            {
                Debug.Log("Steam System Language: " + SystemLanguage);
                language = ConvertSteamLanguageString(SystemLanguage);

                if (!string.IsNullOrEmpty(language) && LocalizationManager.HasLanguage(language, true, true))
                {
                    LocalizationManager.CurrentLanguage = language;
                    Debug.Log("Set Localisation Language to: " + LocalizationManager.CurrentLanguage);
                }
            }
        }
    }

    public static string CurrentLanguage
    {
        get
        {
            return LocalizationManager.CurrentLanguage;
        }
    }

    /// <summary>
    /// Maps the two Steam Chinese codes to I2 names; any other input comes back unchanged, so names
    /// that already match an I2 language work as they are. Input must not be null because ToLower
    /// is called on it. Example: "SChinese" becomes "Chinese (Simplified)", while "english" stays
    /// "english".
    /// </summary>
    public static string ConvertSteamLanguageString(string steamlanguage)
    {
        string languageName = steamlanguage;

        steamlanguage = steamlanguage.ToLower();

        if (steamlanguage == "schinese")
        {
            languageName = "Chinese (Simplified)";
        }

        if (steamlanguage == "tchinese")
        {
            languageName = "Chinese (Traditional)";
        }

        return languageName;
    }

    /// <summary>
    /// Returns the I2 translation of term, or term itself when the lookup fails or yields an empty
    /// string.
    /// </summary>
    public static string Translate(string term)
    {
        string translation = term;

        if (LocalizationManager.TryGetTermTranslation(term, out translation))
        {
            if (string.IsNullOrEmpty(translation))
            {
                translation = term;
            }

            return translation;
        }
        else
        {
            if (string.IsNullOrEmpty(translation))
            {
                translation = term;
            }

            return translation;
        }
    }

    static void InitLanguages()
    {
        string currentLanguage = LocalizationManager.CurrentLanguage;
        List<string> i2Languages = LocalizationManager.GetAllLanguages();
        
        // Order here is the index used by LanguageNames, LanguageCodes, TranslatedLanguageNames
        // and SetLanguage.
        Languages = new Language[]
        {
            new Language("English", "en", "English (English)"),
            new Language("Russian", "ru", "Русский (Russian)"),
            new Language("German", "de", "Deutsch (German)"),
            new Language("Chinese (Simplified)", "zh-CN", "简体中文 (Simplified Chinese)"),
            new Language("Chinese (Traditional)", "zh-TW", "繁體中文 (Traditional Chinese)"),
            new Language("French", "fr", "Français (French)"),
            new Language("Portuguese (Brazil)", "pt-BR", "Português-Brasil (Portuguese-Brazil)"),
            new Language("Korean", "ko", "한국어 (Korean)"),
            new Language("Japanese", "ja", "日本語 (Japanese)"),
            new Language("Italian", "it", "Italiano (Italian)"),
            new Language("Turkish", "tr", "Türkçe (Turkish)"),
            new Language("Arabic", "ar", "العَرَبِية\u200E (Arabic)"),
            new Language("Swedish", "sv", "Svenska (Swedish)"),
            new Language("Norwegian", "nb", "Norsk (Norwegian)"),
            new Language("Danish", "da", "Dansk (Danish)"),
            new Language("Polish", "pl", "Polski (Polish)"),
            new Language("Spanish", "es", "Español (Spanish)"),
            new Language("Finnish", "fi", "Suomi (Finnish)"),
            new Language("Dutch (Netherlands)", "nl-NL", "Nederlands (Dutch)"),
            new Language("Portuguese", "pt", "Português (Portuguese)"),
            new Language("Greek", "el", "Ελληνικά (Greek)"),
            new Language("Hungarian", "hu", "Magyar (Hungarian)"),
            new Language("Romanian", "ro", "Română (Romanian)"),
            new Language("Bulgarian", "bg", "Български (Bulgarian)"),
            new Language("Thai", "th", "ไทย (Thai)"),
            new Language("Czech", "cs", "čeština (Czech)"),
            new Language("Ukrainian", "uk", "Українська (Ukrainian)")
        };

        NumLanguages = Languages.Length;

        // A mismatch is only logged; the arrays below are still built.
        if (i2Languages.Count != NumLanguages)
        {
            Debug.LogError("I2Languages.Count != NumLanguages : " + i2Languages.Count + " != " + NumLanguages);
        }

        LanguageNames = new string[NumLanguages];
        LanguageCodes = new string[NumLanguages];
        TranslatedLanguageNames = new string[NumLanguages];

        for (int i = 0; i < NumLanguages; i ++)
        {
            Language reference = Languages[i];

            // I2's names replace the table's only when I2 lists at least as many languages, and
            // they are matched by position, so the table order must follow I2's order. Codes and
            // translated names always come from the table.
            if (i2Languages.Count >= NumLanguages)
            {
                reference.languageName = i2Languages[i];
            }

            LanguageNames[i] = reference.languageName;
            LanguageCodes[i] = reference.languageCode;
            TranslatedLanguageNames[i] = reference.translatedName;
        }
    }

    /// <summary>
    /// Returns true only when I2 supports the chosen language and it differs from the current one;
    /// an index at or past NumLanguages returns false without changes.
    /// </summary>
    public static bool SetLanguage(int languageIndex)
    {
        bool hasChanged = false;

        if (languageIndex < NumLanguages)
        {
            // GetSupportedLanguage resolves the stored name to one I2 supports; an empty result
            // leaves the language unchanged.
            string language = LocalizationManager.GetSupportedLanguage(Languages[languageIndex].languageName);

            if (!string.IsNullOrEmpty(language))
            {
                if (LocalizationManager.CurrentLanguage != language)
                {
                    LocalizationManager.SetLanguageAndCode(language, LocalizationManager.GetLanguageCode(language), false);
                    hasChanged = true;
                }
            }
        }

        return hasChanged;
    }
}
