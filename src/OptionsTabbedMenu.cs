/*
 * Runs a three-tab options screen whose tabs are toggles. MenuOptionSelected reads which toggle is
 * on and shows only that tab's objects. menuArea 0 is the tab row and 1 is inside a tab: button 16
 * moves in and button 17 moves back out, or returns to the base menu from the tab row.
 * SetForMenuArea adjusts tab navigation, tab labels and the close button to the current input mode
 * and area, and Update keeps a valid controller selection.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionsTabbedMenu : MonoBehaviour
{
	public GameObject[] gameAndInputObjects;

	public GameObject[] graphicsObjects;

	public GameObject[] soundObjects;

	public Toggle toggleGameAndInput;

	public Toggle toggleGraphics;

	public Toggle toggleSound;

	private Text toggleGameAndInputText;

	private Text toggleGraphicsText;

	private Text toggleSoundText;

	public GameObject gameAndInputFirstSelect;

	public GameObject graphicsFirstSelect;

	public GameObject soundFirstSelect;

	public GameObject selectButton;

	public GameObject backButton;

	public GameObject closeButton;

	/// <summary>
	/// Index of the tab whose objects are shown: -1 for none, otherwise 0 for game/input, 1 for
	/// graphics, 2 for sound.
	/// </summary>
	private int selectedTab = -1;

	private int menuArea;

	/// <summary>
	/// Cached so SetForMenuArea runs again when input switches between controller and
	/// mouse/keyboard.
	/// </summary>
	private bool controllerFocused;

	private BaseMenu baseMenu;

	private void OnEnable()
	{
		this.menuArea = 0;
		this.baseMenu = UnityEngine.Object.FindObjectOfType<BaseMenu>();
		ObjectUtils.DeactivateGameobjects(this.gameAndInputObjects);
		ObjectUtils.DeactivateGameobjects(this.graphicsObjects);
		ObjectUtils.DeactivateGameobjects(this.soundObjects);
		this.toggleGameAndInput.isOn = false;
		this.toggleGraphics.isOn = false;
		this.toggleSound.isOn = false;
		InputSystem.SelectUIObject(this.toggleGameAndInput.gameObject);
		// The label texts are fetched before MenuOptionSelected and SetForMenuArea, which set
		// their enabled state.
		this.toggleGameAndInputText = this.toggleGameAndInput.GetComponentInChildren<Text>();
		this.toggleGraphicsText = this.toggleGraphics.GetComponentInChildren<Text>();
		this.toggleSoundText = this.toggleSound.GetComponentInChildren<Text>();
		this.MenuOptionSelected(-1);
		this.controllerFocused = InputSystem.ControllerFocused;
		this.SetForMenuArea();
	}

	private void Update()
	{
		// Button 16 only moves from the tab row into a tab; it does not check that a tab is on.
		if (InputSystem.GetButtonDown(16))
		{
			if (this.menuArea == 0)
			{
				this.menuArea = 1;
				this.SetForMenuArea();
				Debug.Log("Update()");
			}
		}
		else if (this.backButton.activeInHierarchy && InputSystem.GetButtonDown(17))
		{
			if (this.menuArea == 1)
			{
				this.menuArea = 0;
				// Puts controller focus back on the toggle of the tab being left, then turns every
				// toggle off and restores the tab row.
				if (this.toggleGameAndInput.isOn)
				{
					InputSystem.SelectUIObject(this.toggleGameAndInput.gameObject);
				}
				else if (this.toggleGraphics.isOn)
				{
					InputSystem.SelectUIObject(this.toggleGraphics.gameObject);
				}
				else
				{
					InputSystem.SelectUIObject(this.toggleSound.gameObject);
				}
				this.toggleGameAndInput.isOn = false;
				this.toggleGraphics.isOn = false;
				this.toggleSound.isOn = false;
				this.SetForMenuArea();
			}
			else if (this.baseMenu)
			{
				this.baseMenu.SetMenuArea("Base");
			}
		}
		if (this.controllerFocused != InputSystem.ControllerFocused)
		{
			this.controllerFocused = InputSystem.ControllerFocused;
			this.SetForMenuArea();
		}
		if (this.controllerFocused)
		{
			// Reselects when nothing valid is selected, or when focus is still on a tab toggle
			// while inside a tab. Inside a tab the first control of the open tab is chosen; if no
			// toggle is on, nothing is selected.
			if (InputSystem.SelectedUIObject() == null || !InputSystem.SelectedUIObject().activeInHierarchy || (this.menuArea == 1 && (InputSystem.SelectedUIObject() == this.toggleGameAndInput.gameObject || InputSystem.SelectedUIObject() == this.toggleGraphics.gameObject || InputSystem.SelectedUIObject() == this.toggleSound.gameObject)))
			{
				if (this.menuArea == 0)
				{
					InputSystem.SelectUIObject(this.toggleGameAndInput.gameObject);
				}
				else if (this.toggleGameAndInput.isOn)
				{
					InputSystem.SelectUIObject(this.gameAndInputFirstSelect);
				}
				else if (this.toggleGraphics.isOn)
				{
					InputSystem.SelectUIObject(this.graphicsFirstSelect);
				}
				else if (this.toggleSound.isOn)
				{
					InputSystem.SelectUIObject(this.soundFirstSelect);
				}
			}
		}
		else if (this.menuArea == 0 && InputSystem.SelectedUIObject() != null)
		{
			InputSystem.SelectUIObject(null);
		}
	}

	/// <summary>
	/// The index argument is not used; the open tab comes from the toggles, and the objects change
	/// only when that differs from selectedTab.
	/// </summary>
	[SkipRename]
	public void MenuOptionSelected(int index)
	{
		int selectedToggleIndex = this.GetSelectedToggleIndex();
		if (selectedToggleIndex != this.selectedTab)
		{
			this.selectedTab = selectedToggleIndex;
			if (this.selectedTab == 0)
			{
				ObjectUtils.DeactivateGameobjects(this.graphicsObjects);
				ObjectUtils.DeactivateGameobjects(this.soundObjects);
				ObjectUtils.ActivateGameobjects(this.gameAndInputObjects);
			}
			else if (this.selectedTab == 1)
			{
				ObjectUtils.DeactivateGameobjects(this.gameAndInputObjects);
				ObjectUtils.DeactivateGameobjects(this.soundObjects);
				ObjectUtils.ActivateGameobjects(this.graphicsObjects);
			}
			else if (this.selectedTab == 2)
			{
				ObjectUtils.DeactivateGameobjects(this.gameAndInputObjects);
				ObjectUtils.DeactivateGameobjects(this.graphicsObjects);
				ObjectUtils.ActivateGameobjects(this.soundObjects);
			}
			else
			{
				ObjectUtils.DeactivateGameobjects(this.gameAndInputObjects);
				ObjectUtils.DeactivateGameobjects(this.graphicsObjects);
				ObjectUtils.DeactivateGameobjects(this.soundObjects);
			}
			this.SetForMenuArea();
		}
	}

	/// <summary>
	/// If several toggles are on, the first in game/input, graphics, sound order wins.
	/// </summary>
	private int GetSelectedToggleIndex()
	{
		if (this.toggleGameAndInput.isOn)
		{
			return 0;
		}
		if (this.toggleGraphics.isOn)
		{
			return 1;
		}
		if (this.toggleSound.isOn)
		{
			return 2;
		}
		return -1;
	}

	private void SetForMenuArea()
	{
		// With a controller inside a tab, tab navigation is off and only the open tab's label
		// shows. The close button appears only with mouse/keyboard.
		if (this.controllerFocused)
		{
			if (this.menuArea == 0)
			{
				this.SetToggleNavigation(UnityEngine.UI.Navigation.Mode.Automatic);
				this.toggleGameAndInputText.enabled = true;
				this.toggleGraphicsText.enabled = true;
				this.toggleSoundText.enabled = true;
			}
			else
			{
				this.SetToggleNavigation(UnityEngine.UI.Navigation.Mode.None);
				this.toggleGameAndInputText.enabled = this.toggleGameAndInput.isOn;
				this.toggleGraphicsText.enabled = this.toggleGraphics.isOn;
				this.toggleSoundText.enabled = this.toggleSound.isOn;
			}
			this.closeButton.SetActive(false);
		}
		else
		{
			this.SetToggleNavigation(UnityEngine.UI.Navigation.Mode.Automatic);
			this.toggleGameAndInputText.enabled = true;
			this.toggleGraphicsText.enabled = true;
			this.toggleSoundText.enabled = true;
			this.closeButton.SetActive(true);
		}
	}

	/// <summary>
	/// Navigation is a struct, so each copy is changed and assigned back to its toggle.
	/// </summary>
	private void SetToggleNavigation(UnityEngine.UI.Navigation.Mode navMode)
	{
		UnityEngine.UI.Navigation navigation = this.toggleGameAndInput.navigation;
		navigation.mode = navMode;
		this.toggleGameAndInput.navigation = navigation;
		navigation = this.toggleGraphics.navigation;
		navigation.mode = navMode;
		this.toggleGraphics.navigation = navigation;
		navigation = this.toggleSound.navigation;
		navigation.mode = navMode;
		this.toggleSound.navigation = navigation;
	}

	[SkipRename]
	public void CloseMenu()
	{
		// Without a BaseMenu, the SettingsUI in the parents closes the settings instead.
		if (this.baseMenu)
		{
			this.baseMenu.SetMenuArea(this.baseMenu.defaultMenuArea);
		}
		else
		{
			base.GetComponentInParent<SettingsUI>().CloseSettings();
		}
	}
}
