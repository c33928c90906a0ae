// Language choice: the game's language table matched to the localisation package, and the terms shown.
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test sets the language back to English before and after, since LocalizationManager keeps it
/// in static state between tests.
/// </summary>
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

	static LocalisationDropdown MakeDropdown()
	{
		GameObject menu = new GameObject("Language");
		// The menu stays inactive until the dropdown is assigned, so the component wakes up with
		// it already set.
		menu.SetActive(false);
		LocalisationDropdown languages = menu.AddComponent<LocalisationDropdown>();
		languages.dropdown = new GameObject("Dropdown").AddComponent<Dropdown>();
		menu.SetActive(true);
		Host.Step();
		return languages;
	}

	[Fact]
	public void TheLanguageDropdownListsTheLanguagesAndSwitchesToTheChosenOne()
	{
		new GameObject("Localisation").AddComponent<LocalisationManager>();
		LocalisationDropdown languages = MakeDropdown();
		Assert.Equal(27, languages.dropdown.options.Count);
		Assert.Equal("Deutsch (German)", languages.dropdown.options[2].text);
		Assert.Equal(0, languages.dropdown.value);

		languages.dropdown.value = 2;
		languages.DropdownChanged();
		Assert.Equal("German", LocalisationManager.CurrentLanguage);
	}

	[Fact]
	public void SteamNamesTermsAndChoicesThatChangeNothing()
	{
		Assert.Equal("Chinese (Simplified)", LocalisationManager.ConvertSteamLanguageString("schinese"));
		Assert.Equal("Chinese (Traditional)", LocalisationManager.ConvertSteamLanguageString("TChinese"));
		// Only the Chinese names are mapped, regardless of case. Any other name comes back as
		// given.
		Assert.Equal("german", LocalisationManager.ConvertSteamLanguageString("german"));
		Assert.Equal("PRESET", LocalisationManager.Translate("PRESET")); // no translation: the term itself

		new GameObject("Localisation").AddComponent<LocalisationManager>();
		Host.Step(); // the start sets the language of the player's system (English here)
		// SetLanguage reports whether the language changed.
		Assert.False(LocalisationManager.SetLanguage(0)); // already English
		// 27 is one past the last of the 27 languages, so nothing changes.
		Assert.False(LocalisationManager.SetLanguage(27));
		Assert.True(LocalisationManager.SetLanguage(3));
		Assert.Equal(3, MakeDropdown().dropdown.value); // the menu opens on the language in use
	}
}
