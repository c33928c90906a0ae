/*
 * Drives the scenario level select and setup screens. It pages through level articles, switches
 * between single-player and co-op layouts and between standard and challenge play modes, keeps the
 * leaderboard on the selected level, and starts the chosen level. Start finds BaseMenu and
 * MultiplayerMenu and registers callbacks for the two menu areas, and the other methods rely on it
 * having run. Update polls InputSystem each frame for the shortcut buttons and controller paging.
 * SetPlayMode and SetMultiplayer act only when the matching toggle is on, so callers set the
 * toggles first.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioMenu : MonoBehaviour
{
	public RectTransform mainLevelPanel;
	/// <summary>
	/// Widths written to mainLevelPanel's sizeDelta.x for the single-player and co-op layouts.
	/// </summary>
	const float MainLevelPanelWidthSP = 860f;
	const float MainLevelPanelWidthMP = 1050f;

	public GameObject[] singlePlayerObjects;
	public GameObject[] coopObjects;
	public Toggle toggleSingle;
	public Toggle toggleCoop;

	public GameObject[] standardObjects;
	public GameObject[] challengeObjects;
	public GameObject[] standardObjectsInLevelSetup;
	public GameObject[] challengeObjectsInLevelSetup;
	public Toggle toggleStandard;
	public Toggle toggleChallenge;

	public Button playButton;
	public Selectable playButtonStandardLeftSelect;
	public Selectable playButtonChallengeLeftSelect;

	public CanvasGroup bottomCanvasGroup;

	public int selectedLevel;
	public int selectedPlayMode;

	/// <summary>
	/// Starts at -1, so the first SetSelectedLevel always asks the leaderboard for a level.
	/// </summary>
	private int previouslySelectedLevel = -1;

	public RawImage mainArticle;

	public Image leftArticle;
	public Image leftArticle2;
	public Image rightArticle;
	public Image rightArticle2;
	public CanvasGroup leftArticleGroup;
	public CanvasGroup rightArticleGroup;

	public GameObject[] levelArticles;
	public Sprite[] levelSideArticles;
	public Sprite blankSideArticle;

	public Image leftArticleArrow;
	public Image rightArticleArrow;

    /// <summary>
    /// Static; it is read in Start and on each activation of the level select area to force the
    /// co-op toggle on.
    /// </summary>
    public static bool StartInCoop = false;

	public Toggle toggleLeaderboardGlobal;
	public Toggle toggleLeaderboardFriends;
	public LeaderboardMenu leaderboardMenu;

	private MultiplayerMenu multiplayerMenu;

	/// <summary>
	/// While the stick is held, the level changes again once more than 0.5 seconds have passed
	/// since the last change; a fresh push past the dead zone changes it at once.
	/// </summary>
	private const float MinTimeBetweenLevelSelectChanges = 0.5f;
	private float lastLevelChangeTime = -10f;

	public GameObject chooseDifficulty;

	private void Start()
	{
		baseMenu = FindObjectOfType<BaseMenu>();
		isControllerFocused = InputSystem.ControllerFocused;

		multiplayerMenu = FindObjectOfType<MultiplayerMenu>();

		levelSelectMenuArea = baseMenu.GetMenuArea("ScenarioLevelSelect");
		baseMenu.AddActivateCallback(levelSelectMenuArea, LevelSelectMenuAreaActivated);

		levelSetupMenuArea = baseMenu.GetMenuArea("ScenarioSetup");
		baseMenu.AddActivateCallback(levelSetupMenuArea, LevelSetupMenuAreaActivated);

		// The leaderboard type follows whichever toggle is on at start; with neither on, it is
		// left as it was.
		if (toggleLeaderboardGlobal.isOn)
		{
			leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Global);
		}
		else if (toggleLeaderboardFriends.isOn)
		{
			leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Friends);
		}

        // The toggles are set before SetMultiplayer because it ignores a mode whose toggle is off.
        if (StartInCoop)
        {
            toggleCoop.isOn = true;
            toggleSingle.isOn = false;
        }
        else
        {
            toggleCoop.isOn = NetworkManager.IsMultiplayer;
            toggleSingle.isOn = !NetworkManager.IsMultiplayer;
        }

		SetMultiplayer((StartInCoop == true || NetworkManager.IsMultiplayer) ? 1 : 0);
		SetSelectedLevel();
		// Runs after SetSelectedLevel, which may already have forced standard mode for a level
		// without challenge mode, and brings the toggles into line with selectedPlayMode.
		ForceSetPlayMode(selectedPlayMode);
	}

	bool isControllerFocused;
	float previousHorizontalInput;

	private void Update()
	{
		// If a network session is multiplayer but the co-op toggle is off, the code below flips to
		// co-op this frame as if the shortcut had been pressed.
		bool forceCoop = false;
		if (!toggleCoop.isOn && NetworkManager.IsMultiplayer)
			forceCoop = true;

		if(forceCoop || InputSystem.GetButtonDown(InputSystem.ActionUIToggleMultiplayer))
		{
			// The toggles are swapped and SetMultiplayer gets the new mode; switching to single
			// player also disconnects any live connection.
			bool isCoop = toggleCoop.isOn;
			toggleSingle.isOn = isCoop;
			toggleCoop.isOn = !isCoop;

			SetMultiplayer(isCoop ? 0 : 1);
		}
        if (InputSystem.GetButtonDown(InputSystem.ActionUITogglePlayMode))
        {
			// The play-mode shortcut only swaps the two toggles, and only while the setup area is
			// current.
			if(baseMenu.IsCurrentMenuArea(levelSetupMenuArea)) {
				if(toggleStandard.isOn)
				{
					toggleStandard.isOn = false;
					toggleChallenge.isOn = true;
				}
				else
				{
					toggleChallenge.isOn = false;
					toggleStandard.isOn = true;
				}
			}
        }

		if (toggleCoop.isOn)
		{
			// In co-op, Play is shown only to a host that is not loading a scene, has more than
			// one player, and has every player connected.
			playButton.gameObject.SetActive((NetworkManager.IsMultiplayerAndHost && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers > 1 && NetworkManager.AllPlayersConnected));
		}
		else
		{
			playButton.gameObject.SetActive(true);
		}

		bool inLevelSelect = baseMenu.IsCurrentMenuArea("ScenarioLevelSelect");
		isControllerFocused = InputSystem.ControllerFocused;
		// The difficulty prompt is hidden only while a controller is focused in level select, and
		// SetActive is called only when its state has to change.
		if(!chooseDifficulty.activeSelf && ((isControllerFocused && !inLevelSelect) || (!isControllerFocused)))
		{
			chooseDifficulty.SetActive(true);
		}
		else if(chooseDifficulty.activeSelf && isControllerFocused && inLevelSelect)
		{
			chooseDifficulty.SetActive(false);
		}

		if(isControllerFocused && inLevelSelect)
		{
			float axis = InputSystem.GetAxis(InputSystem.ActionUIHorizontal);
			// With the stick resting at 0, a push to -0.8 selects the previous level at once; if
			// the stick is then held, it repeats after 0.5 seconds.
			if(Time.time - lastLevelChangeTime > MinTimeBetweenLevelSelectChanges ||
			   (Mathf.Abs(axis) > 0.25f && Mathf.Abs(previousHorizontalInput) <= 0.25f))
			{
				if(axis < -0.25f)
				{
					SelectPreviousLevel();
				}
				else if(axis > 0.25f)
				{
					SelectNextLevel();
				}
			}
			previousHorizontalInput = axis;

			// While the controller pages levels, the bottom panel is faded to 0.05 alpha and
			// cannot be used.
			bottomCanvasGroup.alpha = 0.05f;
			bottomCanvasGroup.interactable = false;
		}
		else
		{
			bottomCanvasGroup.alpha = 1f;
			bottomCanvasGroup.interactable = true;
			// Reset so that the next controller entry into level select counts as a fresh push.
			previousHorizontalInput = 0f;
		}
	}

    /// <summary>
    /// Resets the single-player and co-op state each time the level select area opens, in the same
    /// way as Start.
    /// </summary>
    private void LevelSelectMenuAreaActivated()
    {
        if (StartInCoop)
        {
            toggleCoop.isOn = true;
            toggleSingle.isOn = false;
        }
        else
        {
            toggleCoop.isOn = NetworkManager.IsMultiplayer;
            toggleSingle.isOn = !NetworkManager.IsMultiplayer;
        }

        SetMultiplayer((StartInCoop == true || NetworkManager.IsMultiplayer) ? 1 : 0);
    }

    private void LevelSetupMenuAreaActivated()
    {
		SetPlayMode(selectedPlayMode);
    }

	[Beebyte.Obfuscator.SkipRename]
	public void SelectPreviousLevel()
    {
		// Clamps at the first level instead of wrapping.
		selectedLevel--;
		if(selectedLevel < 0)
		{
			selectedLevel = 0;
		}
		
		SetSelectedLevel();
    }

	[Beebyte.Obfuscator.SkipRename]
	public void SelectNextLevel()
    {
		// Clamps at the last level instead of wrapping.
		selectedLevel++;
		if(selectedLevel >= levelArticles.Length)
		{
			selectedLevel = levelArticles.Length - 1;
		}

		SetSelectedLevel();
    }

	private BaseMenu baseMenu;
	private BaseMenu.MenuArea levelSelectMenuArea;
	private BaseMenu.MenuArea levelSetupMenuArea;

	/// <summary>
	/// Only the selected level article is shown. Each side shows up to two neighbours and blanks
	/// beyond the ends; for level 1 of 5, the left side shows level 0 and a blank, and the right
	/// side shows levels 2 and 3. levelSideArticles is indexed like levelArticles.
	/// </summary>
	private void SetSelectedLevel()
    {
		int levels = levelArticles.Length;
		for(int index = 0; index < levels; index++)
		{
			levelArticles[index].SetActive(selectedLevel == index);
		}

		if(selectedLevel > 0)
		{
			leftArticle.sprite = levelSideArticles[selectedLevel-1];

			if(selectedLevel > 1)
			{
				leftArticle2.sprite = levelSideArticles[selectedLevel-2];
			}
			else
			{
				leftArticle2.sprite = blankSideArticle;
			}

			leftArticleArrow.enabled = true;
			leftArticleGroup.interactable = true;
		}
		else
		{
			leftArticleArrow.enabled = false;
			leftArticle.sprite = blankSideArticle;
			leftArticle2.sprite = blankSideArticle;
			leftArticleGroup.interactable = false;
		}

		if(selectedLevel < levels-1)
		{
			rightArticle.sprite = levelSideArticles[selectedLevel+1];

			if(selectedLevel < levels-2)
			{
				rightArticle2.sprite = levelSideArticles[selectedLevel+2];
			}
			else
			{
				rightArticle2.sprite = blankSideArticle;
			}

			rightArticleArrow.enabled = true;
			rightArticleGroup.interactable = true;
		}
		else
		{
			rightArticleArrow.enabled = false;
			rightArticle.sprite = blankSideArticle;
			rightArticle2.sprite = blankSideArticle;
			rightArticleGroup.interactable = false;
		}

		// Restarts the stick repeat timer that Update checks.
		lastLevelChangeTime = Time.time;

		// The leaderboard is reloaded only when the level actually changed.
		if(previouslySelectedLevel != selectedLevel)
		{
			leaderboardMenu.ShowLeaderboardForLevel(selectedLevel);
		}
		previouslySelectedLevel = selectedLevel;

		// For levels without challenge mode, the challenge toggle is hidden and standard mode is
		// forced.
		if(PaintTheTownRed.DoesLevelHaveChallengeMode(selectedLevel))
		{
			toggleChallenge.gameObject.SetActive(true);
		}
		else
		{
			toggleChallenge.gameObject.SetActive(false);
			ForceSetPlayMode(PaintTheTownRed.PlayMode_Standard);
		}
	}

	/// <summary>
	/// Sets the toggles before calling SetPlayMode, which ignores a mode whose toggle is off; any
	/// value other than standard is treated as challenge.
	/// </summary>
	public void ForceSetPlayMode(int playMode)
	{
		if(playMode == PaintTheTownRed.PlayMode_Standard)
		{
			toggleStandard.isOn = true;
			toggleChallenge.isOn = false;
		}
		else
		{
			toggleChallenge.isOn = true;
			toggleStandard.isOn = false;
		}

		SetPlayMode(playMode);
	}

    [Beebyte.Obfuscator.SkipRename]
	public void SetPlayMode(int playMode)
    {
		// selectedPlayMode is stored even if neither branch runs. Setup-only objects for the other
		// mode are always deactivated, but those for this mode are activated only while the setup
		// area is current.
		bool inLevelSetup = baseMenu.IsCurrentMenuArea(levelSetupMenuArea);
		selectedPlayMode = playMode;
		if(playMode == PaintTheTownRed.PlayMode_Standard && toggleStandard.isOn)
		{
			ObjectUtils.DeactivateGameobjects(challengeObjects);
			ObjectUtils.DeactivateGameobjects(challengeObjectsInLevelSetup);
			ObjectUtils.ActivateGameobjects(standardObjects);
			if(inLevelSetup)
			{
				ObjectUtils.ActivateGameobjects(standardObjectsInLevelSetup);
			}

			// Navigation is a struct, so it is copied, edited and assigned back for the change to
			// take effect.
			Navigation playButtonNav = playButton.navigation;
			playButtonNav.selectOnLeft = playButtonStandardLeftSelect;
			playButton.navigation = playButtonNav;
		}
		else if(playMode == PaintTheTownRed.PlayMode_Challenge && toggleChallenge.isOn)
		{
			ObjectUtils.DeactivateGameobjects(standardObjects);
			ObjectUtils.DeactivateGameobjects(standardObjectsInLevelSetup);
			ObjectUtils.ActivateGameobjects(challengeObjects);
			if(inLevelSetup)
			{
				ObjectUtils.ActivateGameobjects(challengeObjectsInLevelSetup);
			}

			Navigation playButtonNav = playButton.navigation;
			playButtonNav.selectOnLeft = playButtonChallengeLeftSelect;
			playButton.navigation = playButtonNav;
		}
	}

    [Beebyte.Obfuscator.SkipRename]
	public void SetMultiplayer(int multiplayer)
    {
		// 0 means single player and 1 means co-op; other values, or a value whose toggle is off,
		// do nothing.
		if(multiplayer == 0 && toggleSingle.isOn)
		{
			ObjectUtils.DeactivateGameobjects(coopObjects);
			multiplayerMenu.SetVisibilityOfCoopElements(false);
			ObjectUtils.ActivateGameobjects(singlePlayerObjects);

			mainLevelPanel.sizeDelta = new Vector2(MainLevelPanelWidthSP, mainLevelPanel.sizeDelta.y);

			// Choosing single player ends any existing network connection.
			if(NetworkManager.Instance.IsConnected)
			{
				Debug.Log("ScenarioMenu.SetMultiplayer disconnecting existing game session");
				NetworkManager.Instance.Disconnect();
			}
		}
		else if(multiplayer == 1 && toggleCoop.isOn)
		{
			ObjectUtils.DeactivateGameobjects(singlePlayerObjects);
			multiplayerMenu.SetVisibilityOfCoopElements(true);
			ObjectUtils.ActivateGameobjects(coopObjects);

			mainLevelPanel.sizeDelta = new Vector2(MainLevelPanelWidthMP, mainLevelPanel.sizeDelta.y);
		}
	}

    [Beebyte.Obfuscator.SkipRename]
	public void SetLeaderboardDisplayType(int blah)
	{
		// Whichever leaderboard toggle is on decides the type; with neither on, nothing happens.
		if(toggleLeaderboardGlobal.isOn)
		{
			if(leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Global))
			{
				// new type so refresh
				leaderboardMenu.ShowLeaderboardForLevel(selectedLevel);
			}
		}
		else if(toggleLeaderboardFriends.isOn)
		{
			if(leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Friends))
			{
				// new type so refresh
				leaderboardMenu.ShowLeaderboardForLevel(selectedLevel);
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void Play()
	{
		// Single player loads the level name built from the selected level and play mode, with
		// DifficultyManager set to challenge mode only for challenge play.
		if(!NetworkManager.IsMultiplayer)
		{

			if(selectedPlayMode == PaintTheTownRed.PlayMode_Challenge)
			{
				DifficultyManager.SetMode(true);
			}
			else
			{
				DifficultyManager.SetMode(false);
			}

			GameManager.LoadLevel(PaintTheTownRed.GetLevelName(selectedLevel, selectedPlayMode));
		}
		else if(NetworkManager.IsMultiplayerAndHost)
		{
			// A host loads the level named in this server's listing with DifficultyManager mode
			// set to true; a client that is not the host does nothing here.
			DifficultyManager.SetMode(true);
			string serverLevel = ServerListManager.thisServer.levelName;
			int playmode;
			string strippedLevel = PaintTheTownRed.StripPlayModeSuffix(serverLevel, out playmode);
			// When the name carries no play-mode suffix, it comes back unchanged and play mode 0
			// is used.
			if(serverLevel == strippedLevel)
			{
				playmode = 0;
			}

			GameManager.LoadLevel(strippedLevel + PaintTheTownRed.GetPlayModeSuffix(playmode));
		}
	}
	
	public string SelectedPlayModeSuffix()
	{
		// Any mode other than standard gives the challenge suffix.
		if(selectedPlayMode == PaintTheTownRed.PlayMode_Standard)
		{
			return "-Standard";
		}
		else
		{
			return "-Challenge";
		}
	}
}
