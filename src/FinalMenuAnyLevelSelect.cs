/*
 * Drives a level picker built from a mode scroller (0 scenario, 1 arena challenge, 2 UGC level)
 * plus widgets for each mode. LateUpdate polls the scrollers and the static FinalMenuUGCLevels
 * selection flags. It toggles which widgets show, refreshes the chosen level's title and, once
 * SteamManager is initialized, the challenge details. SelectUGCLevel and CloseSelectUGCLevel move
 * input between this panel's parent group and a subscribed-levels panel. GetLevelName,
 * SetToCurrentLevel and LoadLevel translate between scroller state and level names; LoadLevel acts
 * only for a multiplayer host and publishes the choice as session info before loading.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Beebyte.Obfuscator;

public class FinalMenuAnyLevelSelect : MonoBehaviour
{
	public FinalMenuScrollerButton scrollerMode;
	public FinalMenuScrollerButton scrollerScenario;
	public FinalMenuScrollerButton scrollerChallenge;
	public ChallengeOption challengeDetails;
	public FinalMenuStandardButton buttonUGC;

	public Text ugcLevelName;
	public GameObject subscribedUGCPanel;
	/// <summary>
	/// Set by SelectUGCLevel and cleared by CloseSelectUGCLevel; LateUpdate reads it to close the
	/// panel once a level is picked.
	/// </summary>
	[NonSerialized] public bool ugcPanelShowing;

	int previousMode = -1;
	int previousScenario = -1;
	/// <summary>
	/// Starting at -1 makes the first comparison differ from any non-negative index, so details
	/// load on the first frame SteamManager is initialized.
	/// </summary>
	int previousChallenge = -1;
	
	void OnEnable()
	{
		// Syncing previousMode here stops LateUpdate from repeating the SetVisibleButtons call
		// made on the next line.
		this.previousMode = this.scrollerMode.index;
		SetVisibleButtons();

		// The subscribed-levels panel starts invisible and ignores input until SelectUGCLevel
		// opens it.
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().alpha = 0f;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().interactable = false;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;

		ugcLevelName.text = "";
		// Aligns the UGC button horizontally with the mode scroller while keeping its own vertical
		// position.
		buttonUGC.GetComponent<RectTransform>().anchoredPosition = new Vector2(scrollerMode.GetComponent<RectTransform>().anchoredPosition.x, buttonUGC.GetComponent<RectTransform>().anchoredPosition.y);
	}
	
	void LateUpdate()
	{
		// check for mode change
		if (this.previousMode != this.scrollerMode.index)
		{
			this.previousMode = this.scrollerMode.index;
			SetVisibleButtons();
		}

		// A static handshake raised by SetToCurrentLevel and consumed here. A pick closes the open
		// panel, refreshes the shown title and lowers the flag, so each selection is handled once.
		if (FinalMenuUGCLevels.NewLevelSelected)
		{
			if (ugcPanelShowing)
			{
				CloseSelectUGCLevel();
			}
			if (FinalMenuUGCLevels.SelectedLevel != null)
			{
				ugcLevelName.text = FinalMenuUGCLevels.SelectedLevel.title;
			}
			else
			{
				ugcLevelName.text = "";
			}
			FinalMenuUGCLevels.NewLevelSelected = false;
		}
		// Challenge details are built only while SteamManager reports initialized; until then
		// previousChallenge lags behind, so the refresh runs as soon as it is.
		if (SteamManager.Initialized && previousChallenge != scrollerChallenge.index)
		{
			previousChallenge = scrollerChallenge.index;
			SetupChallengeDetails(previousChallenge);
		}
	}

	public bool IsUGCLevel()
	{
		return this.scrollerMode.index == 2;
	}

	/// <summary>
	/// Defaults are arenaId -1 and ugcId 0. Mode 2 yields the selected level's title and published
	/// file id, or "LevelEditorPlay" when none is selected. Mode 1 yields "Arena" with the
	/// challenge index as arenaId. Any other mode maps the scenario index to a base scene name.
	/// </summary>
	public string GetLevelName(out int arenaId, out ulong ugcId)
	{
		arenaId = -1;
		ugcId = 0;
		string name = null;
		if (this.scrollerMode.index == 2)
		{
			name = "LevelEditorPlay";
			// UGC level
			if (FinalMenuUGCLevels.SelectedLevel != null)
			{
				ugcId = FinalMenuUGCLevels.SelectedLevel.publishedFileId.m_PublishedFileId;
				name = FinalMenuUGCLevels.SelectedLevel.title;
			}
		}		
		else if (this.scrollerMode.index == 1)
		{
			name = "Arena";
			arenaId = scrollerChallenge.index;
		}
		else
		{
			name = PaintTheTownRed.BaseSceneNameFromLevelIndex(this.scrollerScenario.index);
		}
		return name;
	}	

	/// <summary>
	/// The play-mode suffix is stripped first so the base name can be classed as an arena or a
	/// scenario. A name that is neither is treated as UGC and restored from the last played UGC
	/// level.
	/// </summary>
	public void SetToCurrentLevel()
	{
		int suffix;
		string baseName = PaintTheTownRed.StripPlayModeSuffix(GameManager.CurrentLevel, out suffix);

		if (PaintTheTownRed.IsArena(baseName))
		{
			this.scrollerMode.Index = 1;
			if (Arena.CurrentChallenge != null)
			{
				this.scrollerChallenge.Index = GameManager.GetChallengeIndex(Arena.CurrentChallenge);
			}
		}
		else if (PaintTheTownRed.IsScenario(baseName))
		{
			this.scrollerMode.Index = 0;
			
			scrollerScenario.Index = PaintTheTownRed.LevelIndexFromSceneName(baseName);
		}
		else // UGC
		{
			this.scrollerMode.Index = 2;
			FinalMenuUGCLevels.SelectedLevel = GameManager.LastPlayedUGCLevel;
			// Raising the flag makes the next LateUpdate show this level's title.
			FinalMenuUGCLevels.NewLevelSelected = true;
		}
		// Refreshes visibility now rather than waiting for LateUpdate to notice the mode change.
		SetVisibleButtons();
	}

	/// <summary>
	/// Only the multiplayer host loads. The level name and arena id (-1 outside arena mode) are
	/// sent as session info before the load starts.
	/// </summary>
	public void LoadLevel()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			DifficultyManager.SetMode(true);
			int arenaId;
			string name;
			if (this.scrollerMode.index == 2)
			{
				arenaId = -1;
				name = null;
				if (FinalMenuUGCLevels.SelectedLevel != null)
				{
					name = FinalMenuUGCLevels.SelectedLevel.title;
					ServerListManager.thisServer.levelName = name;
					ServerListManager.thisServer.levelInfo = -1;
					NetworkManager.SendSessionInfo();

					// UGC levels start only here and only when one is selected; otherwise nothing
					// loads.
					GameManager.PlayUGCLevel(FinalMenuUGCLevels.SelectedLevel);
				}
			}
			else
			{
				if (this.scrollerMode.index == 0)
				{
					// Scenario
					arenaId = -1;
					// Scenario indices map to fixed scene names. Any index other than 0, 1 or 2,
					// including a negative one, falls through to PirateCove.
					if (this.scrollerScenario.index == 0)
					{
						name = "BikerBar";
					}
					else if (this.scrollerScenario.index == 1)
					{
						name = "Disco";
					}
					else if (this.scrollerScenario.index == 2)
					{
						name = "Prison";
					}
					else
					{
						name = "PirateCove";
					}
				}
				else if (this.scrollerMode.index == 1)
				{
					// Arena
					arenaId = this.scrollerChallenge.index;
					name = "Arena";
				}
				else  // UGC
				{
					name = null;
					arenaId = -1;
				}
				
				ServerListManager.thisServer.levelName = name;
				ServerListManager.thisServer.levelInfo = arenaId;
				NetworkManager.SendSessionInfo();
				
				int playMode;
				// When the name carries no suffix, the stripped name equals the original and play
				// mode 0 is used. For example, "Disco" loads as "Disco" plus the suffix for mode
				// 0.
				string strippedName = PaintTheTownRed.StripPlayModeSuffix(name, out playMode);
				if (name == strippedName)
				{
					playMode = 0;
				}
				
				GameManager.LoadLevel(strippedName + PaintTheTownRed.GetPlayModeSuffix(playMode), false, arenaId, 0L);
			}
		}
	}

	/// <summary>
	/// Each widget shows only for its own mode, so a mode index outside 0 to 2 hides them all.
	/// </summary>
	void SetVisibleButtons()
	{
		this.scrollerScenario.gameObject.SetActive(this.scrollerMode.index == 0);
		this.scrollerChallenge.gameObject.SetActive(this.scrollerMode.index == 1);
		this.challengeDetails.gameObject.SetActive(this.scrollerMode.index == 1);
		this.buttonUGC.gameObject.SetActive(this.scrollerMode.index == 2);
		this.ugcLevelName.gameObject.SetActive(this.scrollerMode.index == 2);
	}

	void SetupChallengeDetails(int challengeIndex)
	{
		this.challengeDetails.challenge = GameManager.GetChallenge(challengeIndex);
		this.challengeDetails.Setup();
	}

	[SkipRename]
	public void SelectUGCLevel()
	{
		ugcPanelShowing = true;

		transform.parent.GetComponent<CanvasGroup>().interactable = false;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().alpha = 1f;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().interactable = true;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
		this.subscribedUGCPanel.GetComponent<FinalMenuTransition>().TransitionOn();

		FinalMenuScrollerButton firstSelectable = this.subscribedUGCPanel.GetComponentInChildren<FinalMenuScrollerButton>();
		if (firstSelectable)
		{
			InputSystem.SelectUIObject(firstSelectable.gameObject);
		}
	}

	[SkipRename]
	public void CloseSelectUGCLevel()
	{
		ugcPanelShowing = false;

		transform.parent.GetComponent<CanvasGroup>().interactable = true;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().interactable = false;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
		this.subscribedUGCPanel.GetComponent<FinalMenuTransition>().TransitionOff();

		InputSystem.SelectUIObject(buttonUGC.gameObject);
	}
}
