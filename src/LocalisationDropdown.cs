/*
 * Fills a dropdown with the translated name of each language, selects the current language, and
 * applies the chosen index when the selection changes; it can also open a translation web page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LocalisationDropdown : MonoBehaviour {
	const string TranslationSite = "http://www.gamesite.example/paintthetownred/localization/";

	public Dropdown dropdown;

	void Start() {
		var selectedIndex = 0;
		var currentLanguage = LocalisationManager.CurrentLanguage;

		var numLanguages = LocalisationManager.NumLanguages;

		var optionsList = new List<Dropdown.OptionData>(numLanguages);

		for(int i = 0; i < numLanguages; ++i) {
			// Matching uses LanguageNames while the labels use TranslatedLanguageNames, so both
			// arrays must share one order; with no match, index 0 stays selected.
			if(currentLanguage == LocalisationManager.LanguageNames[i]) {
				selectedIndex = i;
			}

			optionsList.Add(new Dropdown.OptionData(LocalisationManager.TranslatedLanguageNames[i]));
		}

		dropdown.options = optionsList;
		dropdown.value = selectedIndex;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void DropdownChanged() {
		var i = dropdown.value;

		LocalisationManager.SetLanguage(i);
	}

	public void OpenTranslationSite() {
		GameManager.OpenURL(TranslationSite);
	}
}
