// Stand-in for I2 Localization's LocalizationManager (I2.Loc). It knows the game's 27 languages (the names and codes of
// the game's language source) and holds no term table, so every term is "not found" and the game shows the term itself.
// Current language starts as English; it changes only to a known language. Nothing is remembered across runs.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static readonly string[] mLanguages =
		{
			"English", "Russian", "German", "Chinese (Simplified)", "Chinese (Traditional)", "French", "Portuguese (Brazil)",
			"Korean", "Japanese", "Italian", "Turkish", "Arabic", "Swedish", "Norwegian", "Danish", "Polish", "Spanish",
			"Finnish", "Dutch (Netherlands)", "Portuguese", "Greek", "Hungarian", "Romanian", "Bulgarian", "Thai", "Czech",
			"Ukrainian"
		};

		static readonly string[] mCodes =
		{
			"en", "ru", "de", "zh-CN", "zh-TW", "fr", "pt-BR", "ko", "ja", "it", "tr", "ar", "sv", "nb", "da", "pl", "es",
			"fi", "nl-NL", "pt", "el", "hu", "ro", "bg", "th", "cs", "uk"
		};

		static string mCurrentLanguage = "English";
		static string mCurrentLanguageCode = "en";

		public static string CurrentLanguage
		{
			get { return mCurrentLanguage; }
			set
			{
				string language = GetSupportedLanguage(value);
				if (!string.IsNullOrEmpty(language) && language != mCurrentLanguage)
				{
					SetLanguageAndCode(language, GetLanguageCode(language), true);
				}
			}
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			return new List<string>(mLanguages);
		}

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
		{
			return IndexOf(Language, AllowDiscartingRegion) >= 0;
		}

		public static string GetSupportedLanguage(string Language, bool ignoreDisabled = false)
		{
			int index = IndexOf(Language, true);
			return (index >= 0) ? mLanguages[index] : string.Empty;
		}

		public static string GetLanguageCode(string Language)
		{
			int index = IndexOf(Language, false);
			return (index >= 0) ? mCodes[index] : string.Empty;
		}

		public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
		{
			if (!Force && mCurrentLanguage == LanguageName && mCurrentLanguageCode == LanguageCode) return;
			mCurrentLanguage = LanguageName;
			mCurrentLanguageCode = LanguageCode;
		}

		// No term table: nothing is translated.
		public static bool TryGetTermTranslation(string Term, out string Translation)
		{
			Translation = null;
			return false;
		}

		// The exact name first, then (if allowed) the name without its "(region)" part.
		static int IndexOf(string language, bool allowDiscardingRegion)
		{
			if (string.IsNullOrEmpty(language)) return -1;
			int index = Array.IndexOf(mLanguages, language);
			if (index >= 0 || !allowDiscardingRegion) return index;
			string bare = WithoutRegion(language);
			for (int i = 0; i < mLanguages.Length; ++i)
			{
				if (string.Equals(WithoutRegion(mLanguages[i]), bare, StringComparison.OrdinalIgnoreCase)) return i;
			}
			return -1;
		}

		static string WithoutRegion(string language)
		{
			int paren = language.IndexOf('(');
			return (paren > 0 ? language.Substring(0, paren) : language).Trim();
		}
	}
}
