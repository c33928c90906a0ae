/*
 * Drives the in-game pause overlay. Each LateUpdate while paused it relabels the resume and
 * restart buttons around GIF creation and upload, routes the back/cancel button to whichever layer
 * is on top, and sets the overlay's opacity and interactivity. The settings pages and the control
 * mapper are opened from here. While either is open the pause panel is hidden, and the GIF maker
 * panel is hidden with it. The framesPaused and *WasShowing fields carry state from one frame to
 * the next, which lets the code act on the first paused frame and on the frame an overlay closes.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
	private const string buttonText_ResumeNormal = "RESUME";

	private const string buttonText_ResumeCreatingGIF = "WAITING FOR GIF...";

	private const string buttonText_RestartLevelNormal = "RESTART LEVEL";

	private const string buttonText_RestartLevelCreatingGIF = "WAITING FOR GIF...";

	private const string ButtonText_ReturnToEditor = "RETURN TO EDITOR";

	public FinalMenuStandardButton[] resumeButtonText;

	public FinalMenuStandardButton[] restartLevelButtonText;

	public FinalMenuStandardButton[] returnToMenuText;
	public GameObject restartButton;

	public GameObject settingsUIGraphics;

	public GameObject settingsUIAudio;

	public GameObject settingsUIInput;

	public Transform settingsUIParent;

	private GameObject settingsUIInstance;

	private CanvasGroup settingsUICanvasGroup;

	public CanvasGroup gifMakerGroup;

	private CanvasGroup canvasGroup;

	private int framesPaused;

	private bool settingsWasShowing;

	private bool controlMapperWasShowing;

	private void Start()
	{
		this.canvasGroup = base.GetComponent<CanvasGroup>();
		// When testing a user-made level from the editor, the quit buttons take the player back to
		// the editor (see QuitToMenu), so their labels are changed to match.
		if (GameManager.IsUGC && LevelEditor.TestingLevel)
		{
			for (int i = 0; i < this.returnToMenuText.Length; i++)
			{
				this.returnToMenuText[i].Label = LocalisationManager.Translate("RETURN TO EDITOR");
			}
		}
		// Multiplayer sessions get no restart option.
		if (NetworkManager.IsMultiplayer)
		{
			restartButton.SetActive(false);
		}
	}

	/// <summary>
	/// Counts frames spent paused. Frame 0 is the first frame after pausing, and any unpaused frame
	/// resets the count to zero.
	/// </summary>
	private void LateUpdate()
	{
		if (GameManager.Paused)
		{
			// This runs only on the first paused frame: the panel becomes usable and gets initial
			// focus for controller navigation.
			if (this.framesPaused == 0)
			{
				this.canvasGroup.blocksRaycasts = true;
				this.canvasGroup.interactable = true;
				InputSystem.SelectFirstUIObject();
			}
			this.framesPaused++;
			// A GIF still being encoded blocks both resume and restart. An upload in progress
			// blocks only restart, which matches the guard in RestartLevel.
			if (GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
			{
				for (int i = 0; i < this.resumeButtonText.Length; i++)
				{
					this.resumeButtonText[i].Label = LocalisationManager.Translate("WAITING FOR GIF...");
				}
				for (int j = 0; j < this.restartLevelButtonText.Length; j++)
				{
					this.restartLevelButtonText[j].Label = LocalisationManager.Translate("WAITING FOR GIF...");
				}
			}
			else
			{
				for (int k = 0; k < this.resumeButtonText.Length; k++)
				{
					this.resumeButtonText[k].Label = LocalisationManager.Translate("RESUME");
				}
				if (!DisplayReplayTextures.uploadingGIF)
				{
					for (int l = 0; l < this.restartLevelButtonText.Length; l++)
					{
						this.restartLevelButtonText[l].Label = LocalisationManager.Translate("RESTART LEVEL");
					}
				}
				else
				{
					for (int m = 0; m < this.restartLevelButtonText.Length; m++)
					{
						this.restartLevelButtonText[m].Label = LocalisationManager.Translate("WAITING FOR GIF...");
					}
				}
				// The back button is only read in this branch, so it does nothing while a GIF is
				// encoding. Requiring framesPaused > 1 ignores the button on the first paused
				// frame, so the press that opened the pause menu cannot close it again at once.
				// The topmost layer closes first: control mapper, then settings page, then the
				// pause itself.
				if (this.framesPaused > 1 && !ChatUI.WasTyping && InputSystem.GetButtonDown(20))
				{
					if (ControlMapperHelper.IsControlMapperOpen())
					{
						ControlMapperHelper.HideControlMapper();
					}
					else if (this.settingsUIInstance)
					{
						this.settingsUIInstance.GetComponent<FinalMenuOptionsClose>().DoClose();
					}
					else
					{
						GameManager.UnPause();
					}
				}
			}
			// The GIF maker is brought back once no overlay covers the pause menu. Opening an
			// overlay hides it (see OpenSettings and OpenInputSettings).
			if (!ControlMapperHelper.IsControlMapperOpen() && this.settingsUIInstance == null && this.IsGifMakerHidden())
			{
				this.ShowGifMaker();
			}
			// An open settings page or control mapper takes over the screen, so the pause panel
			// becomes invisible and can't be clicked.
			if (this.settingsUIInstance || ControlMapperHelper.IsControlMapperOpen())
			{
				this.canvasGroup.alpha = 0f;
				this.canvasGroup.blocksRaycasts = false;
				this.canvasGroup.interactable = false;
			}
			else
			{
				// These flags still hold last frame's values, so this is true only on the frame an
				// overlay has just closed. Focus is handed back to the pause panel at that point.
				if (this.settingsWasShowing || this.controlMapperWasShowing)
				{
					InputSystem.SelectFirstUIObject();
				}
				// While a GIF encodes or everyone is dead, the menu is dimmed to 40% and input is
				// blocked.
				if (GifEncode.CreatingGif || GameManager.AllDead)
				{
					this.canvasGroup.alpha = 0.4f;
					this.canvasGroup.blocksRaycasts = false;
					this.canvasGroup.interactable = false;
				}
				else
				{
					this.canvasGroup.alpha = 1f;
					this.canvasGroup.blocksRaycasts = true;
					this.canvasGroup.interactable = true;
				}
			}
			// These values are stored for the next frame's check of whether an overlay has just
			// closed.
			this.settingsWasShowing = SettingsUI.SettingsShowing;
			this.controlMapperWasShowing = ControlMapperHelper.IsControlMapperOpen();
		}
		else
		{
			// This runs only on the first unpaused frame after a pause.
			if (this.framesPaused > 0)
			{
				this.canvasGroup.blocksRaycasts = false;
				this.canvasGroup.interactable = false;
			}
			this.framesPaused = 0;
			if (!IsGifMakerHidden())
			{
				HideGifMaker();
			}
		}
	}

	[SkipRename]
	public void OpenSettings(GameObject settingsUI)
	{
		// Focus is cleared so nothing on the pause panel stays selected behind the new page.
		InputSystem.SelectUIObject(null);
		if (this.settingsUIInstance)
		{
			// The field is nulled straight away, so the check below sees no instance even though
			// the destroy takes effect at the end of the frame. If a GIF is encoding, the old page
			// is still removed but no new one is opened.
			UnityEngine.Object.Destroy(this.settingsUIInstance);
			this.settingsUIInstance = null;
		}
		if (!GifEncode.CreatingGif && !this.settingsUIInstance)
		{
			this.settingsUIInstance = UnityEngine.Object.Instantiate<GameObject>(settingsUI);
			Transform transform = this.settingsUIInstance.transform;
			transform.SetParent(this.settingsUIParent);
			// The page is snapped onto the parent with zero offset, unit scale and zero size
			// delta.
			transform.localPosition = default(Vector3);
			transform.localScale = new Vector3(1f, 1f, 1f);
			transform.GetComponent<RectTransform>().sizeDelta = default(Vector2);
			this.settingsUIInstance.GetComponent<CanvasGroup>().alpha = 1f;
			this.settingsUIInstance.GetComponent<CanvasGroup>().interactable = true;
			this.settingsUIInstance.GetComponent<CanvasGroup>().blocksRaycasts = true;
			this.settingsUIInstance.GetComponent<FinalMenuTransition>().TransitionOn();
			// The page's main-menu back behaviour is swapped for FinalMenuOptionsClose. The Back
			// button and LateUpdate's back-button handling (through DoClose) then close only this
			// page.
			FinalMenuBackToMainMenu component = this.settingsUIInstance.GetComponent<FinalMenuBackToMainMenu>();
			if (component)
			{
				UnityEngine.Object.Destroy(component);
			}
			FinalMenuOptionsClose finalMenuOptionsClose = this.settingsUIInstance.AddComponent<FinalMenuOptionsClose>();
			Transform transform2 = this.settingsUIInstance.transform.Find("BackButtonArea/ButtonBack");
			if (transform2)
			{
				JALVIRIOButton component2 = transform2.GetComponent<JALVIRIOButton>();
				component2.onClick.AddListener(new UnityEngine.Events.UnityAction(finalMenuOptionsClose.DoClose));
			}
			this.HideGifMaker();
		}
	}

	[SkipRename]
	public void OpenGraphicsOptions()
	{
		this.OpenSettings(this.settingsUIGraphics);
	}

	[SkipRename]
	public void OpenInputOptions()
	{
		this.OpenSettings(this.settingsUIInput);
	}

	[SkipRename]
	public void OpenAudioOptions()
	{
		this.OpenSettings(this.settingsUIAudio);
	}

	[SkipRename]
	public void OpenInputSettings()
	{
		// Ignored unless the game is paused. The open settings page is destroyed and the field is
		// not cleared. LateUpdate's check then depends on Unity treating a destroyed object as
		// false.
		if (GameManager.Paused)
		{
			ControlMapperHelper.ShowControlMapper();
			if (this.settingsUIInstance)
			{
				UnityEngine.Object.Destroy(this.settingsUIInstance);
			}
			this.HideGifMaker();
		}
	}

	[SkipRename]
	public void ResumeGame()
	{
		if (!GifEncode.CreatingGif)
		{
			GameManager.UnPause();
		}
	}

	[SkipRename]
	public void RestartLevel()
	{
		if (GameManager.Paused && !GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
		{
			GameManager.RestartLevel();
		}
	}

	[SkipRename]
	public void QuitToMenu()
	{
		if (GameManager.Paused)
		{
			// The player goes back to the editor only when testing a level in the
			// "LevelEditorPlay" scene. Every other case loads the main menu.
			if (LevelEditor.TestingLevel && SceneManager.GetActiveScene().name == "LevelEditorPlay")
			{
				GameManager.LoadLevelEditor();
			}
			else
			{
				GameManager.LoadMenu(true);
			}
		}
	}

	private void ShowGifMaker()
	{
		this.gifMakerGroup.alpha = 1f;
		this.gifMakerGroup.blocksRaycasts = true;
	}

	private void HideGifMaker()
	{
		this.gifMakerGroup.alpha = 0f;
		this.gifMakerGroup.blocksRaycasts = false;
	}

	/// <summary>
	/// Any alpha below 1 counts as hidden, so a part-faded panel is treated as hidden.
	/// </summary>
	private bool IsGifMakerHidden()
	{
		return this.gifMakerGroup.alpha < 1f;
	}
}
