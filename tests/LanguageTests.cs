// Language choice: the game's language table matched to the localisation package, and the terms shown.
using System;
using I2.Loc;
using UnityEngine;
using Xunit;

public class LanguageTests : GameTest, IDisposable
{
	public LanguageTests()
	{
		LocalizationManager.CurrentLanguage = "English"; // as a new process starts
	}

	void IDisposable.Dispose()
	{
		LocalizationManager.CurrentLanguage = "English";
		Dispose();
	}

	[Fact]
	public void LanguagesAreListedAndTheChosenOneIsUsed()
	{
		new GameObject("Localisation").AddComponent<LocalisationManager>();
		Host.Step();
		Assert.Equal(27, LocalisationManager.NumLanguages);
		Assert.Equal("German", LocalisationManager.LanguageNames[2]);
		Assert.Equal("Deutsch (German)", LocalisationManager.TranslatedLanguageNames[2]);
		Assert.Equal("English", LocalisationManager.CurrentLanguage);

		Assert.True(LocalisationManager.SetLanguage(2));
		Assert.Equal("German", LocalisationManager.CurrentLanguage);
	}

	[Fact]
	public void SteamNamesTermsAndOutOfRangeChoices()
	{
		Assert.Equal("Chinese (Simplified)", LocalisationManager.ConvertSteamLanguageString("schinese"));
		Assert.Equal("Chinese (Traditional)", LocalisationManager.ConvertSteamLanguageString("TChinese"));
		Assert.Equal("german", LocalisationManager.ConvertSteamLanguageString("german"));
		Assert.Equal("PRESET", LocalisationManager.Translate("PRESET")); // no translation: the term itself

		new GameObject("Localisation").AddComponent<LocalisationManager>();
		Assert.False(LocalisationManager.SetLanguage(0)); // already English
		Assert.False(LocalisationManager.SetLanguage(27));
		Assert.True(LocalisationManager.SetLanguage(3));
		Assert.Equal("Chinese (Simplified)", LocalisationManager.CurrentLanguage);
	}
}
