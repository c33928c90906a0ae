/*
 * Runs the main menu: a column of mode toggles on the left panel, a set of named menu areas that
 * switch which objects are active and which control has focus, a looping two-image background
 * scroll, and a list of buttons built from installed Workshop levels. OnEnable hides every panel,
 * enters the default area and makes that base area clear all toggles whenever it is activated
 * again. MenuOptionSelected reads the toggle states, shows one group of objects and calls
 * SetMenuArea, while Update steps between areas through each area's next and previous names on
 * submit or cancel. The level list is rebuilt by UpdateUGCLevelList each time the subscribed level
 * set changes, and each generated button calls LoadLevel with its entry index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine.UI;
using Beebyte.Obfuscator;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class BaseMenu : MonoBehaviour {
	public const string ScenarioMenuAreaName = "ScenarioLevelSelect";
	public const string ArenaMenuAreaName = "ArenaFirst";
	public const string WorkshopMenuAreaName = "WorkshopFirst";
	
	const string BigButtonSound = "MenuBigButton";
	const string ErrorSound = "MenuError";
	
	/// <summary>
	/// Indices returned by GetSelectedToggleIndex and compared against selectedIndex; -1 means no
	/// toggle is on.
	/// </summary>
	public const int ButtonIndex_Scenarios = 0;
	const int ButtonIndex_Beneath = 1;
	public const int ButtonIndex_Arena = 2;
	const int ButtonIndex_LevelEditor = 3;
	const int ButtonIndex_Workshop = 4;
	const int ButtonIndex_Options = 5;
	const int ButtonIndex_Credits = 6;
	
	/// <summary>
	/// Set to 0 for scenarios, 1 for arena and 2 for the "BeneathFirst" area, and back to -1 when
	/// nothing is selected; the other modes leave it unchanged.
	/// </summary>
	public static int CurrentMenuGameMode = -1;
	
	public string defaultMenuArea = "Base";
	public MenuArea[] menuAreas;
	MenuArea currentMenuArea;
	/// <summary>
	/// Reset to 0 by SetMenuArea and counted up once per Update, so submit and cancel are ignored
	/// for the first three Update calls on a new area.
	/// </summary>
	int numFramesOnMenuArea;
	const int MinFramesOnMenuArea = 2;
	MenuArea baseMenuArea;
	
	/// <summary>
	/// One screen of the menu, found by name; previous and next name the areas that cancel and
	/// submit move to, and activateObjects are shown only while the area is current.
	/// </summary>
	[System.Serializable]
	public class MenuArea
	{
		public string name;
		public string previous;
		public string next;
		public GameObject firstSelection;
		public GameObject onControllerSelect;
		public bool nextMenuWithA = false;
		public bool previousMenuWithB = false;
		public GameObject[] activateObjects;
		
		public ActivateMenuArea activateCallback;
		public delegate void ActivateMenuArea();
		
		public DeactivateMenuArea deactivateCallback;
		public delegate void DeactivateMenuArea();
	}
	
	public GameObject[] scenariosObjects;
	public GameObject[] beneathObjects;
	public GameObject[] arenaObjects;
	public GameObject[] levelEditorObjects;
	public GameObject[] workshopObjects;
	public GameObject[] optionsObjects;
	public GameObject[] creditsObjects;
	
	public CanvasGroup leftPanelGroup;
	CanvasGroup scenariosCanvasGroup;
	CanvasGroup beneathCanvasGroup;
	CanvasGroup arenaCanvasGroup;
	CanvasGroup levelEditorCanvasGroup;
	CanvasGroup workshopCanvasGroup;
	CanvasGroup optionsCanvasGroup;
	CanvasGroup creditsCanvasGroup;
	
	public Toggle scenariosToggle;
	public Toggle beneathToggle;
	public Toggle arenaToggle;
	public Toggle levelEditorToggle;
	public Toggle workshopToggle;
	public Toggle optionsToggle;
	public Toggle creditsToggle;
	public Button quitButton;
	
	public Texture2D[] backgroundImages;
	public RawImage background1;
	public RawImage background2;
	
	/// <summary>
	/// The toggle index last handled by MenuOptionSelected, so repeat calls with the same toggle
	/// state do nothing.
	/// </summary>
	int selectedIndex = -1;
	bool controllerFocused;
	
	void OnEnable()
	{
		GameManager.InMenu = true;
		controllerFocused = InputSystem.ControllerFocused;
		
		// Filled before UpdateUGCLevelList runs below, because that method reads it to mark
		// unplayed levels.
		playedLevels = new List<ulong>();
		playedLevels.AddRange(JALVIRIOSteamUGC.GetPlayedLevelsArray());
		
		JALVIRIOSteamUGC.RegisterSubscribedLevelChange(UpdateUGCLevelList);
		UpdateUGCLevelList();
		
		ObjectUtils.DeactivateGameobjects(scenariosObjects);
		ObjectUtils.DeactivateGameobjects(beneathObjects);
		ObjectUtils.DeactivateGameobjects(arenaObjects);
		ObjectUtils.DeactivateGameobjects(levelEditorObjects);
		ObjectUtils.DeactivateGameobjects(workshopObjects);
		ObjectUtils.DeactivateGameobjects(optionsObjects);
		ObjectUtils.DeactivateGameobjects(creditsObjects);
		
		// Runs before the base area's activateCallback is assigned, so BaseActivated is not
		// invoked on this first entry.
		SetMenuArea(defaultMenuArea);
		
		baseMenuArea = currentMenuArea;
		// Assigned rather than added, so any callback already stored on the base area is replaced
		// each time the menu is enabled.
		currentMenuArea.activateCallback = this.BaseActivated;
		int count = menuAreas.Length;
		for(int i = 0; i < count; i++)
		{
			// The default area's objects were just activated by SetMenuArea, so only the other
			// areas are hidden.
			if(menuAreas[i] != currentMenuArea)
				ObjectUtils.DeactivateGameobjects(menuAreas[i].activateObjects);
		}
		
		if(controllerFocused && currentMenuArea.onControllerSelect != null){
			EventSystem.current.SetSelectedGameObject(currentMenuArea.onControllerSelect);
		}
		
		scenariosCanvasGroup = scenariosToggle.GetComponent<CanvasGroup>();
		beneathCanvasGroup = beneathToggle.GetComponent<CanvasGroup>();
		arenaCanvasGroup = arenaToggle.GetComponent<CanvasGroup>();
		levelEditorCanvasGroup = levelEditorToggle.GetComponent<CanvasGroup>();
		workshopCanvasGroup = workshopToggle.GetComponent<CanvasGroup>();
		optionsCanvasGroup = optionsToggle.GetComponent<CanvasGroup>();
		creditsCanvasGroup = creditsToggle.GetComponent<CanvasGroup>();
		
		// A lobby id set from the command line is joined once and then cleared so a later enable
		// does not join again.
		if(SteamNetworkManager.CommandLineLobbyId != SteamNetworkManager.NullID){
			SteamNetworkManager.JoinLobby(SteamNetworkManager.CommandLineLobbyId);
			SteamNetworkManager.CommandLineLobbyId = SteamNetworkManager.NullID;
		}
	}
	
	void OnDisable()
	{
		// Pairs with the registration in OnEnable so a disabled menu does not rebuild its level
		// list.
		JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(UpdateUGCLevelList);
	}
	
	Color background1Colour = Color.white;
	Color background2Colour = new Color(1f,1f,1f,0f);
	public Vector3 backgroundStartPos = new Vector3(100f,0f,0f);
	public Vector3 backgroundEndPos = new Vector3(-100f,0f,0f);
	public float backgroundScrollTime = 10f;
	public float backgroundCrossfadeTime = 3f;
	
	/// <summary>
	/// Loops the two background images: the shown image slides from the midpoint to
	/// backgroundEndPos while the hidden one slides from backgroundStartPos to the midpoint, and in
	/// the last backgroundCrossfadeTime seconds they crossfade before swapping roles.
	/// </summary>
	IEnumerator Start()
	{
		float crossFadeSpeed = 1f / backgroundCrossfadeTime;
		float scrollSpeedRecip = 1f / backgroundScrollTime;
		bool onImage1 = true;
		while(enabled)
		{
			bool crossfading = false;
			float t = backgroundScrollTime;
			float cT = 0f;
			while(t > 0f)
			{
				// With the defaults (10 s scroll, 3 s fade) fading starts once t drops below 3,
				// and cT rises by deltaTime/3 per frame, so it reaches 1 close to t = 0.
				if(!crossfading && t < backgroundCrossfadeTime)
				{
					crossfading = true;
				}
				
				if(crossfading)
				{
					cT += Time.deltaTime * crossFadeSpeed;
					if(cT >= 1f)
					{
						cT = 1f;
						crossfading = false;
					}
					// The outgoing image uses the square root of the remaining fraction and the
					// incoming one the square of cT, so both stay partly dim mid-fade: at cT = 0.5
					// the alphas are about 0.71 and 0.25.
					background1Colour.a = onImage1 ? Mathf.Pow((1f - cT),0.5f) : Mathf.Pow(cT,2f);
					background2Colour.a = !onImage1 ? Mathf.Pow((1f - cT),0.5f) : Mathf.Pow(cT,2f);
					background1.color = background1Colour;
					background2.color = background2Colour;
				}
				
				t -= Time.deltaTime;
				if(t < 0f)
				{
					t = 0f;
				}
				// t/10*0.5 runs from 0.5 to 0 with the defaults, taking the shown image from the
				// midpoint (0,0,0) to (-100,0,0); the second lerp runs from 1 to 0.5, taking the
				// other image from (100,0,0) to the midpoint.
				Vector3 pos1 = Vector3.Lerp(backgroundEndPos,backgroundStartPos,t * scrollSpeedRecip * 0.5f);
				Vector3 pos2 = Vector3.Lerp(backgroundEndPos,backgroundStartPos,t * scrollSpeedRecip * 0.5f + 0.5f);
				background1.transform.localPosition = onImage1 ? pos1 : pos2;
				background2.transform.localPosition = !onImage1 ? pos1 : pos2;
				yield return null;
			}
			
			// After the swap both images are snapped to their start states, so any leftover fade
			// or rounding from the frame loop does not carry into the next cycle.
			onImage1 = !onImage1;
			
			background1Colour.a = onImage1 ? 1f : 0f;
			background2Colour.a = !onImage1 ? 1f : 0f;
			background1.color = background1Colour;
			background2.color = background2Colour;
			background1.transform.localPosition = onImage1 ? Vector3.Lerp(backgroundEndPos,backgroundStartPos,0.5f) : Vector3.Lerp(backgroundEndPos,backgroundStartPos,1f);
			background2.transform.localPosition = !onImage1 ? Vector3.Lerp(backgroundEndPos,backgroundStartPos,0.5f) : Vector3.Lerp(backgroundEndPos,backgroundStartPos,1f);
		}
	}
	
	void Update()
	{
		// Skipping input for the first frames on an area keeps the same press that opened it from
		// also moving on to the next or previous area.
		if(numFramesOnMenuArea > MinFramesOnMenuArea)
		{
			if(currentMenuArea.nextMenuWithA && InputSystem.GetButtonDown(InputSystem.ActionUISubmit))
			{
				Debug.Log("NextMenuArea()");
				NextMenuArea();
			}
			if(currentMenuArea.previousMenuWithB && InputSystem.GetButtonDown(InputSystem.ActionUICancel))
			{
				PreviousMenuArea();
			}
		}
		downloadingLevelsText.enabled = JALVIRIOSteamUGC.IsDownloadingLevel;
		numFramesOnMenuArea++;
		
		// Panel dimming and navigation are rebuilt only when the input mode changes, not every
		// frame.
		if(controllerFocused != InputSystem.ControllerFocused)
		{
			controllerFocused = InputSystem.ControllerFocused;
			SetLeftPanelGroups();
		}
		
		// When a controller is in use and focus has been lost or sits on an inactive object, focus
		// returns to the area's controller target so navigation never stalls.
		if(controllerFocused && currentMenuArea.onControllerSelect != null){
			if(EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
			{
				EventSystem.current.SetSelectedGameObject(currentMenuArea.onControllerSelect);
			}
		}
		
		// While in multiplayer, any area other than scenarios or arena forces the scenarios toggle
		// back on.
		if(NetworkManager.IsMultiplayer && currentMenuArea.name != ScenarioMenuAreaName && currentMenuArea.name != ArenaMenuAreaName){
			scenariosToggle.isOn = true;
		}
		
		if(IsCurrentMenuArea(WorkshopMenuAreaName)){
			// Polls the subscribed levels while the workshop area is open: every 15 s while a
			// download is running, otherwise every 7.5 s, starting 1 s after the first visit.
			checkWorkshopTime -= Time.deltaTime;
			if(checkWorkshopTime < 0f){
				checkWorkshopTime = JALVIRIOSteamUGC.IsDownloadingLevel ? 15f : 7.5f;
				JALVIRIOSteamUGC.GetSubscribedLevels();
			}
			
			// Cycles one to three dots once per second of real time; at 7.4 s, 7 % 3 = 1 gives two
			// dots.
			int frameTime = Mathf.FloorToInt(Time.realtimeSinceStartup) % 3;
			if(frameTime == 0){
				downloadingLevelsText.text = "Downloading levels.";
			}
			else if(frameTime == 1){
				downloadingLevelsText.text = "Downloading levels..";
			}
			else if(frameTime == 2){
				downloadingLevelsText.text = "Downloading levels...";
			}
		}
	}
	
	public bool IsCurrentMenuArea(MenuArea area)
	{
		// Compares by reference, so two areas with the same name are still different areas.
		return (currentMenuArea == area);
	}
	
	public bool IsCurrentMenuArea(string name)
	{
		// Null-safe, unlike the reference overload, so it can be called before the first area is
		// set.
		return (currentMenuArea != null && currentMenuArea.name == name);
	}
	
	public void SwitchToScenarios()
	{
		scenariosToggle.isOn = true;
		EventSystem.current.SetSelectedGameObject(null);
	}
	
	public void SwitchToArena()
	{
		arenaToggle.isOn = true;
		EventSystem.current.SetSelectedGameObject(null);
	}
	
	[SkipRename]
	public void MenuOptionSelected(int index)
	{
		int newSelected = GetSelectedToggleIndex();
		if(newSelected != selectedIndex)
		{
			selectedIndex = newSelected;
			HideAllMenuObjects();
			if(selectedIndex == ButtonIndex_Scenarios)
			{
				JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(scenariosObjects);
				SetMenuArea(ScenarioMenuAreaName);
				CurrentMenuGameMode = ButtonIndex_Scenarios;
				
				// Records which toggle should take focus when the base area is entered again.
				baseMenuArea.firstSelection = scenariosToggle.gameObject;
			}
			else if(selectedIndex == ButtonIndex_Beneath)
			{
				JALVIRIOSoundManager.PlayOneShot2D(ErrorSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(beneathObjects);
				SetMenuArea("BeneathFirst");
				CurrentMenuGameMode = 2;
				
				baseMenuArea.firstSelection = beneathToggle.gameObject;
			}
			else if(selectedIndex == ButtonIndex_Arena)
			{
				JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(arenaObjects);
				SetMenuArea(ArenaMenuAreaName);
				CurrentMenuGameMode = 1;
				
				baseMenuArea.firstSelection = arenaToggle.gameObject;
			}
			else if(selectedIndex == ButtonIndex_LevelEditor)
			{
				// Starts loading the editor scene before the sound and panel setup that follows.
				GameManager.LoadLevel("LevelEditor");
				JALVIRIOSoundManager.PlayOneShot2D(ErrorSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(levelEditorObjects);
				SetMenuArea("LevelEditorFirst");
				
				baseMenuArea.firstSelection = levelEditorToggle.gameObject;
			}
			else if(selectedIndex == ButtonIndex_Workshop)
			{
				JALVIRIOSoundManager.PlayOneShot2D(ErrorSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(workshopObjects);
				SetMenuArea(WorkshopMenuAreaName);
				
				baseMenuArea.firstSelection = workshopToggle.gameObject;
			}
			else if(selectedIndex == ButtonIndex_Options)
			{
				JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(optionsObjects);
				SetMenuArea("OptionsFirst");
				
				baseMenuArea.firstSelection = optionsToggle.gameObject;
			}
			else if(selectedIndex == ButtonIndex_Credits)
			{
				JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
				ObjectUtils.ActivateGameobjects(creditsObjects);
				SetMenuArea("CreditsFirst");
				
				baseMenuArea.firstSelection = creditsToggle.gameObject;
			}
			else
			{
				SetMenuArea(defaultMenuArea);
				CurrentMenuGameMode = -1;
			}
			SetLeftPanelGroups();
		}
	}
	
	[SkipRename]
	public void Quit()
	{
		JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound,JALVIRIOMath.Vector3Zero,JALVIRIOSoundManager.SoundType.Effect);
		GameManager.Quit();
	}
	
	/// <summary>
	/// Checks toggles in a fixed order and returns the first one that is on, or -1 if none is.
	/// </summary>
	int GetSelectedToggleIndex()
	{
		if(scenariosToggle.isOn)
		{
			return ButtonIndex_Scenarios;
		}
		else if(beneathToggle.isOn)
		{
			return ButtonIndex_Beneath;
		}
		else if(arenaToggle.isOn)
		{
			return ButtonIndex_Arena;
		}
		else if(levelEditorToggle.isOn)
		{
			return ButtonIndex_LevelEditor;
		}
		else if(workshopToggle.isOn)
		{
			return ButtonIndex_Workshop;
		}
		else if(optionsToggle.isOn)
		{
			return ButtonIndex_Options;
		}
		else if(creditsToggle.isOn)
		{
			return ButtonIndex_Credits;
		}
		return -1;
	}

	void HideAllMenuObjects()
	{
		ObjectUtils.DeactivateGameobjects(scenariosObjects);
		ObjectUtils.DeactivateGameobjects(arenaObjects);
		ObjectUtils.DeactivateGameobjects(beneathObjects);
		ObjectUtils.DeactivateGameobjects(levelEditorObjects);
		ObjectUtils.DeactivateGameobjects(workshopObjects);
		ObjectUtils.DeactivateGameobjects(optionsObjects);
		ObjectUtils.DeactivateGameobjects(creditsObjects);
	}
	
	/// <summary>
	/// An empty or null next name makes SetMenuArea do nothing, so an area without a successor
	/// stays current.
	/// </summary>
	public void NextMenuArea()
	{
		SetMenuArea(currentMenuArea.next);
	}
	
	public void PreviousMenuArea()
	{
		SetMenuArea(currentMenuArea.previous);
	}
	
	/// <summary>
	/// Order matters: the old area's objects are hidden and its deactivate callback runs first,
	/// then the new area's objects are shown and its activate callback runs, and currentMenuArea
	/// changes last, so an activate callback still sees the previous area as current. A null or
	/// empty name is ignored; an unknown name logs an error and leaves the current area in place.
	/// </summary>
	public void SetMenuArea(string menuAreaName)
	{
		if(!string.IsNullOrEmpty(menuAreaName))
		{
			MenuArea foundArea = GetMenuArea(menuAreaName);
			if(foundArea != null)
			{
				if(currentMenuArea != null)
				{
					ObjectUtils.DeactivateGameobjects(currentMenuArea.activateObjects);
					if(currentMenuArea.deactivateCallback != null)
					{
						currentMenuArea.deactivateCallback();
					}
				}
				
				ObjectUtils.ActivateGameobjects(foundArea.activateObjects);
				if(foundArea.activateCallback != null)
				{
					foundArea.activateCallback();
				}
				EventSystem.current.SetSelectedGameObject(foundArea.firstSelection);
				currentMenuArea = foundArea;
				numFramesOnMenuArea = 0;
			}
			else
			{
				Debug.LogError("Attempted to go to MenuArea that doesnt exist: " + menuAreaName);
			}
		}
	}
	
	/// <summary>
	/// Adds to the area's existing callbacks rather than replacing them.
	/// </summary>
	public void AddActivateCallback(MenuArea menuArea, MenuArea.ActivateMenuArea callback)
	{
		menuArea.activateCallback += callback;
	}
	
	/// <summary>
	/// Linear search by name; with duplicate names the first entry wins, and null is returned if
	/// none matches.
	/// </summary>
	public MenuArea GetMenuArea(string name)
	{
		MenuArea foundArea = null;
		int count = menuAreas.Length;
		for(int i = 0; i < count; i++)
		{
			if(menuAreas[i].name == name)
			{
				foundArea = menuAreas[i];
				break;
			}
		}
		return foundArea;
	}
	
	[SkipRename]
	void BaseActivated()
	{
		HideAllMenuObjects();
		scenariosToggle.isOn = false;
		beneathToggle.isOn = false;
		arenaToggle.isOn = false;
		levelEditorToggle.isOn = false;
		workshopToggle.isOn = false;
		optionsToggle.isOn = false;
		creditsToggle.isOn = false;
	}

	/// <summary>
	/// With a controller, the left panel is dimmed to 0.2 and only the selected toggle's canvas
	/// group ignores that parent, so it alone stays fully visible; with no selection the panel
	/// returns to full alpha. Without a controller everything is shown at full alpha.
	/// </summary>
	void SetLeftPanelGroups()
	{
		if(InputSystem.ControllerFocused)
		{
			leftPanelGroup.alpha = 0.2f;
			scenariosCanvasGroup.ignoreParentGroups = false;
			beneathCanvasGroup.ignoreParentGroups = false;
			arenaCanvasGroup.ignoreParentGroups = false;
			levelEditorCanvasGroup.ignoreParentGroups = false;
			workshopCanvasGroup.ignoreParentGroups = false;
			optionsCanvasGroup.ignoreParentGroups = false;
			creditsCanvasGroup.ignoreParentGroups = false;

			// Vertical navigation is enabled only while no mode is selected, so a controller can
			// move through the left column; once a mode is open the column is locked to keep focus
			// inside that panel.
			if(selectedIndex == -1)
			{
				var nav = scenariosToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				scenariosToggle.navigation = nav;
				
				nav = beneathToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				beneathToggle.navigation = nav;
				
				nav = arenaToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				arenaToggle.navigation = nav;
				
				nav = levelEditorToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				levelEditorToggle.navigation = nav;
				
				nav = workshopToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				workshopToggle.navigation = nav;
				
				nav = optionsToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				optionsToggle.navigation = nav;
				
				nav = creditsToggle.navigation;
				nav.mode = Navigation.Mode.Vertical;
				creditsToggle.navigation = nav;
				
				nav = quitButton.navigation;
				nav.mode = Navigation.Mode.Vertical;
				quitButton.navigation = nav;
			}
			else
			{
				var nav = scenariosToggle.navigation;
				nav.mode = Navigation.Mode.None;
				scenariosToggle.navigation = nav;
				
				nav = beneathToggle.navigation;
				nav.mode = Navigation.Mode.None;
				beneathToggle.navigation = nav;
				
				nav = arenaToggle.navigation;
				nav.mode = Navigation.Mode.None;
				arenaToggle.navigation = nav;
				
				nav = levelEditorToggle.navigation;
				nav.mode = Navigation.Mode.None;
				levelEditorToggle.navigation = nav;
				
				nav = workshopToggle.navigation;
				nav.mode = Navigation.Mode.None;
				workshopToggle.navigation = nav;
				
				nav = optionsToggle.navigation;
				nav.mode = Navigation.Mode.None;
				optionsToggle.navigation = nav;
				
				nav = creditsToggle.navigation;
				nav.mode = Navigation.Mode.None;
				creditsToggle.navigation = nav;
				
				nav = quitButton.navigation;
				nav.mode = Navigation.Mode.None;
				quitButton.navigation = nav;
			}
			
			if(selectedIndex == ButtonIndex_Scenarios)
			{
				scenariosCanvasGroup.ignoreParentGroups = true;
			}
			else if(selectedIndex == ButtonIndex_Beneath)
			{
				beneathCanvasGroup.ignoreParentGroups = true;
			}
			else if(selectedIndex == ButtonIndex_Arena)
			{
				arenaCanvasGroup.ignoreParentGroups = true;
			}
			else if(selectedIndex == ButtonIndex_LevelEditor)
			{
				levelEditorCanvasGroup.ignoreParentGroups = true;
			}
			else if(selectedIndex == ButtonIndex_Workshop)
			{
				workshopCanvasGroup.ignoreParentGroups = true;
			}
			else if(selectedIndex == ButtonIndex_Options)
			{
				optionsCanvasGroup.ignoreParentGroups = true;
			}
			else if(selectedIndex == ButtonIndex_Credits)
			{
				creditsCanvasGroup.ignoreParentGroups = true;
			}
			else
			{
				leftPanelGroup.alpha = 1f;
			}
		}
		else
		{
			leftPanelGroup.alpha = 1f;
			scenariosCanvasGroup.ignoreParentGroups = false;
			beneathCanvasGroup.ignoreParentGroups = false;
			arenaCanvasGroup.ignoreParentGroups = false;
			levelEditorCanvasGroup.ignoreParentGroups = false;
			workshopCanvasGroup.ignoreParentGroups = false;
			optionsCanvasGroup.ignoreParentGroups = false;
			creditsCanvasGroup.ignoreParentGroups = false;
			
			var nav = scenariosToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			scenariosToggle.navigation = nav;
			
			nav = beneathToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			beneathToggle.navigation = nav;
			
			nav = arenaToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			arenaToggle.navigation = nav;
			
			nav = levelEditorToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			levelEditorToggle.navigation = nav;
			
			nav = workshopToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			workshopToggle.navigation = nav;
			
			nav = optionsToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			optionsToggle.navigation = nav;
			
			nav = creditsToggle.navigation;
			nav.mode = Navigation.Mode.Vertical;
			creditsToggle.navigation = nav;
			
			nav = quitButton.navigation;
			nav.mode = Navigation.Mode.Vertical;
			quitButton.navigation = nav;
		}
	}
	
	[SkipRename]
	public void ButtonOpenWorkshop()
	{
		GameManager.OpenURL("http://steamcommunity.com/app/337320/workshop/");
	}
	
	/// <summary>
	/// Seconds until the next subscribed-level poll in the workshop area.
	/// </summary>
	float checkWorkshopTime = 1f;
	
	public RectTransform scrollContent;
	public GameObject templateButton;
	
	/// <summary>
	/// Shown only while a level download is running; its dot animation is set in Update.
	/// </summary>
	public Text downloadingLevelsText;
	
	public GameObject[] buttons;
	
	/// <summary>
	/// Published file ids of levels already played; levels not in this list get a "~ " prefix.
	/// </summary>
	List<ulong> playedLevels;
	
	[SkipRename]
	public void UpdateUGCLevelList()
	{
		string[] levelNames = new string[JALVIRIOSteamUGC.InstalledLevels.Count];
		bool[] enableButtons = new bool[JALVIRIOSteamUGC.InstalledLevels.Count];
		
		int count = 0;
		
		for(int i = 0; i < JALVIRIOSteamUGC.InstalledLevels.Count; i++)
		{
			if(JALVIRIOSteamUGC.InstalledLevels[i].IsAvailable())
			{
				if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.UpToDate || JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate){
					byte version;
					string levelName = LevelEditor.GetLevelNameFromFile(JALVIRIOSteamUGC.InstalledLevels[i].levelFile,out version);
					
					// A version byte of 0 and any version newer than the editor are both treated
					// as unplayable.
					if(version <= LevelEditor.CurrentVersion && version != 0)
					{
						levelNames[count] = (playedLevels.IndexOf(JALVIRIOSteamUGC.InstalledLevels[i].publishedFileId.m_PublishedFileId) < 0 ? "~ " : string.Empty) + levelName;
						enableButtons[count] = true;
					}
					else
					{
						levelNames[count] = "[" + LocalisationManager.Translate("From Newer Version") + "] " + levelName;
						enableButtons[count] = false;
					}
					count ++;
				}
				else if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles)
				{
					string levelName = JALVIRIOSteamUGC.InstalledLevels[i].title;
					levelNames[count] = "[" + LocalisationManager.Translate("Level Files Missing") + "] " + levelName;
					enableButtons[count] = false;
					count ++;
				}
				else if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.Downloading)
				{
					string levelName = JALVIRIOSteamUGC.InstalledLevels[i].title;
					levelNames[count] = "[" + LocalisationManager.Translate("Downloading Level") + "] " + levelName;
					enableButtons[count] = false;
					count ++;
				}
			}
			else
			{
				levelNames[count] = null;
				enableButtons[count] = false;
				count ++;
			}
		}
		
		SetupLevelButtons(levelNames,enableButtons,count);
	}
	
	/// <summary>
	/// Vertical step between generated buttons; the scroll height below uses the same 45 units.
	/// </summary>
	float offsetY = -45f;
	
	/// <summary>
	/// Destroys the previous buttons and clones templateButton for each non-null label, placing the
	/// n-th clone offsetY*n below the template, so the fourth clone sits 135 units lower. The array
	/// is sized to count, but only the first buttonI slots are filled.
	/// </summary>
	public void SetupLevelButtons(string[] levelNames,bool[] enableButtons,int count)
	{
		// Destroy old button objects
		for(int i = 0; i < buttons.Length; i++){
			Destroy(buttons[i]);
		}
		
		buttons = new GameObject[count];
		
		int buttonI = 0;
		for(int i = 0; i < count; i++)
		{
			if(levelNames[i] != null){
				RectTransform templateRect = templateButton.GetComponent<RectTransform>();
				
				buttons[buttonI] = (GameObject)Instantiate(templateButton);
				
				RectTransform rect = buttons[buttonI].GetComponent<RectTransform>();
				buttons[buttonI].SetActive(true);
				buttons[buttonI].GetComponentInChildren<Text>().text = levelNames[i];
				rect.SetParent(templateRect.parent);
				
				Vector2 newSize = templateRect.anchoredPosition;
				newSize.y += offsetY * buttonI;
				rect.anchoredPosition = newSize;
				
				rect.sizeDelta = templateRect.sizeDelta;
				rect.right = templateRect.right;
				rect.localScale = templateRect.localScale;
				
				Button buttonComp = buttons[buttonI].GetComponent<Button>();
				buttonComp.interactable = enableButtons[i];
				
				Button.ButtonClickedEvent onClick = new Button.ButtonClickedEvent();
				// The loop variable is copied because a for-loop variable is shared by every
				// lambda, which would otherwise all see the final value of i.
				int thisI = i;
				onClick.AddListener(()=>{LoadLevel(thisI);});
				buttonComp.onClick = onClick;
				
				buttonI ++;
			}
		}
		// Set scroll size
		Vector2 size = scrollContent.GetComponent<RectTransform>().sizeDelta;
		// Content height fits every placed button plus 20 units of padding: 4 buttons give 4 * 45
		// + 20 = 200.
		size.y = buttonI * 45f + 20f;
		scrollContent.GetComponent<RectTransform>().sizeDelta = size;
	}
	
	
	[SkipRename]
	public void LoadLevel(int index)
	{
		if(JALVIRIOSteamUGC.InstalledLevels[index].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles ||
			JALVIRIOSteamUGC.InstalledLevels[index].state == JALVIRIOSteamUGC.UGCInstalled.State.Downloading)
		{
			return;
		}
		
		// These static LevelEditor fields hold the level file and its name for the
		// "LevelEditorPlay" scene loaded below.
		LevelEditor.TestingLevel = false;
		LevelEditor.LevelFileToPlay = JALVIRIOSteamUGC.InstalledLevels[index].levelFile;
		byte levelVersion;
		LevelEditor.LoadingLevelName = LevelEditor.GetLevelNameFromFile(LevelEditor.LevelFileToPlay,out levelVersion);
		
		// Uses the same version rule as UpdateUGCLevelList, so a level shown as disabled there is
		// also refused here.
		if(levelVersion == 0 || levelVersion > LevelEditor.CurrentVersion)
		{
			Debug.LogError("Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of Paint the Town Red.\n" +
				"Current Editor Version: " + LevelEditor.CurrentVersion + ", Level Editor Version: " + levelVersion);
		}
		else if(LevelEditor.LevelFileToPlay != null)
		{
			Debug.Log("Setting level as played: " + JALVIRIOSteamUGC.InstalledLevels[index].title);
			// The id is recorded both through JALVIRIOSteamUGC and in GameManager.PlayedUGCLevels
			// before the play scene starts loading.
			JALVIRIOSteamUGC.SetLevelAsPlayed(JALVIRIOSteamUGC.InstalledLevels[index].publishedFileId.m_PublishedFileId);
			GameManager.PlayedUGCLevels.Add (JALVIRIOSteamUGC.InstalledLevels[index].publishedFileId.m_PublishedFileId);
			GameManager.LoadLevel("LevelEditorPlay");
		}
		else
		{
			Debug.LogError("Could not find subscribed level file");
		}
	}
}
