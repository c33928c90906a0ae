/*
 * Runs the main menu, a newspaper carousel on a microfiche scroller where each entry names a
 * level, plus options and quit. Start shows the newspaper of the last played level, resets the
 * time scale and starts the loop sound two seconds later. PreviousLevel and NextLevel move
 * levelIndex within the array and scroll to it, and PlayLevel loads the selected level.
 * ShowOptions spawns the settings UI and disables the main canvas, and Update restores
 * interactivity and selection on the first frame after that UI is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {
	const string BigButtonSound = "MenuBigButton";
	const string ErrorSound = "MenuError";

	const string LevelBikerBar = "BikerBar";
	const string LevelDisco = "Disco";
	const string LevelPrison = "Prison";
	const string LevelPirateCove = "PirateCove";
	const string LevelSandbox = "Sandbox";

	public const int PirateCove_LevelIndex = 3;

	public CanvasGroup mainCanvasGroup;

	public GameObject settingsUI;
	public Transform settingsUIParent;
	GameObject settingsUIInstance;

	public RawImage panelObscure;

	public MicroficheScroller scroller;

	public Text testSteamName;
	public Text buildIDText;

	public Renderer playButtonHighlight;

	public AudioSource audioBackground;
	public AudioSource audioMicroficheLoop;
	public AudioSource audioMicroficheStartup;

	[System.Serializable]
	public class LevelNewspaper {
		public Texture levelImage;
		public string levelName = LevelBikerBar;
		public float timeToScrollFromPrevious = 2f;
		public float timeToScrollFromNext = 2f;
	}

	public LevelNewspaper[] newspapers;
	public int levelIndex;

	MicroficheScroller microficheScroller;

	void OnEnable() {
		GameManager.InMenu = true;

		microficheScroller = Object.FindObjectOfType<MicroficheScroller>();
	}

	IEnumerator Start() {
		PaintTheTownRed.ReadBuildInfo();

		// Indices 1 to 4 are fixed here and must match the newspaper order; any other last level
		// keeps the serialized levelIndex and the scroller's starting image.
		if(GameManager.LastGameLevel == LevelDisco) {
			levelIndex = 1;
			scroller.SetToImage(newspapers[levelIndex].levelImage);
		} else if(GameManager.LastGameLevel == LevelPrison) {
			levelIndex = 2;
			scroller.SetToImage(newspapers[levelIndex].levelImage);
		} else if(GameManager.LastGameLevel == LevelPirateCove) {
			levelIndex = 3;
			scroller.SetToImage(newspapers[levelIndex].levelImage);
		} else if(GameManager.LastGameLevel == LevelSandbox) {
			levelIndex = 4;
			scroller.SetToImage(newspapers[levelIndex].levelImage);
		}

		TimeScaleManager.SetTimeScale(1f, 0f);
		
		yield return new WaitForSeconds(2f);

		audioMicroficheLoop.Play();
	}

	void Update() {
		// The play highlight shows only while not scrolling and when levelIndex is below 5, the
		// same limit PlayLevel uses, so entries from index 5 on can be browsed but not played.
		playButtonHighlight.enabled = !microficheScroller.isScrolling && levelIndex < 5 ;

		panelObscure.enabled = (settingsUIInstance != null);

		// settingsWasShowing holds the previous frame's state, so the canvas is re-enabled once,
		// on the first frame the settings instance is null again.
		if(settingsUIInstance != null) {
		} else if(settingsWasShowing) {
			mainCanvasGroup.interactable = true;

			InputSystem.SelectFirstUIObject();
		}

		settingsWasShowing = (settingsUIInstance != null);
	}

	bool settingsWasShowing;

	public void PlayLevel() {
		if(levelIndex < 5) {
			GameManager.LoadLevel(newspapers[levelIndex].levelName, false, -1, 0);

			JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
			
			scroller.audioScrollLoop.enabled = false;
		} else {
			JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	public void PreviousLevel() {
		if(levelIndex > 0) {
			levelIndex--;

			// Moving back uses the target's timeToScrollFromNext, because the scroller reaches it
			// from the next entry; the bool is false going back and true going forward.
			scroller.ScrollToImage(newspapers[levelIndex].levelImage, newspapers[levelIndex].timeToScrollFromNext, false);

			JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
		} else {
			JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	public void NextLevel() {
		if(levelIndex < newspapers.Length - 1) {
			levelIndex++;

			scroller.ScrollToImage(newspapers[levelIndex].levelImage, newspapers[levelIndex].timeToScrollFromPrevious, true);

			JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
		} else {
			JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	public void ShowOptions() {
		mainCanvasGroup.interactable = false;

		panelObscure.enabled = true;

		settingsUIInstance = GameObject.Instantiate(settingsUI);

		var settingsUITransform = settingsUIInstance.transform;

		settingsUITransform.SetParent(settingsUIParent);

		settingsUITransform.localPosition = new Vector3();
		settingsUITransform.localScale = new Vector3(1, 1, 1);

		// Selection moves into the new settings UI so that input focus starts on its first item.
		InputSystem.SelectUIObject(settingsUIInstance.GetComponent<SettingsUI>().firstSelectedItem);

		JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
	}

	public void Quit() {
		JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

		GameManager.Quit();
	}
}
