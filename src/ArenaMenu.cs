/*
 * Builds the arena menu. It creates a scrollable list with one selectable option per arena
 * challenge, keeps the single-player and coop toggles in step with the network state, points the
 * leaderboard at the chosen challenge and starts the arena level. Start registers
 * ArenaMenuAreaActivated with BaseMenu, lays out the options and wires each toggle to
 * ChallengeTogglePressed. Update swaps the mode toggles and shows or hides Play. SetMultiplayer
 * only acts when its argument matches the toggle that is on, and it always clears the static
 * StartInCoop flag afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ArenaMenu : MonoBehaviour
{
	#region STATIC VARIABLES
	/// <summary>
	/// Start and ArenaMenuAreaActivated read this flag to force coop on. SetMultiplayer resets it
	/// after every call, so it only affects the next mode setup.
	/// </summary>
	public static bool StartInCoop = false;
	#endregion

	public GameObject challengeOptionPrefab;
	public RectTransform challengeAreaContent;
	public ToggleGroup challengeOptionsToggleGroup;

	public GameObject backButton;
	public GameObject deselectLevelButton;

	public GameObject[] singlePlayerObjects;
	public GameObject[] coopObjects;

	public Toggle toggleSingle;
	public Toggle toggleCoop;
	public Toggle toggleLeaderboardGlobal;
	public Toggle toggleLeaderboardFriends;
	public Button playButton;

	private List<Toggle> challengeToggles = new List<Toggle> ();
	/// <summary>
	/// Index into challengeToggles, starting at 0. The leaderboard takes it plus one, as a
	/// one-based challenge number.
	/// </summary>
	private int selectedChallenge;

	public LeaderboardMenu leaderboardMenu;

	private MultiplayerMenu multiplayerMenu;
	private BaseMenu baseMenu;
	private BaseMenu.MenuArea arenaMenuArea;

	/// <summary>
	/// Layout units: each option takes optionHeight + buffer = 192 vertically, below a top offset
	/// of 7.
	/// </summary>
	private float topOffset = 7;
	private float buffer = 7;
	private float optionHeight = 185;

	Vector3 Vector3One = new Vector3(1,1,1);
	
	private void Start ()
	{
		baseMenu = FindObjectOfType<BaseMenu> ();
		arenaMenuArea = baseMenu.GetMenuArea ("ArenaFirst");
		baseMenu.AddActivateCallback (arenaMenuArea, ArenaMenuAreaActivated);
		multiplayerMenu = FindObjectOfType<MultiplayerMenu> ();

		int numChallenges = GameManager.NumChallenges ();

		// Content height for the scroll area; for example, 3 challenges give 3 * (185 + 7) + 7 =
		// 583.
		challengeAreaContent.sizeDelta = new Vector2 (0, numChallenges * (optionHeight + buffer) + topOffset);

		if (toggleLeaderboardGlobal.isOn) {
			leaderboardMenu.SetDisplayType (LeaderboardMenu.DisplayType.Global);
		} else if (toggleLeaderboardFriends.isOn) {
			leaderboardMenu.SetDisplayType (LeaderboardMenu.DisplayType.Friends);
		}
		leaderboardMenu.ShowLeaderboardForArenaChallenge (selectedChallenge + 1);

		if (StartInCoop) {
			toggleCoop.isOn = true;
			toggleSingle.isOn = false;
		} else {
			toggleCoop.isOn = NetworkManager.IsMultiplayer;
			toggleSingle.isOn = !NetworkManager.IsMultiplayer;
		}
		// This must follow the toggle assignments, because SetMultiplayer ignores a mode whose
		// toggle is off.
		SetMultiplayer ((StartInCoop || NetworkManager.IsMultiplayer) ? 1 : 0);

		for (int i = 0; i < numChallenges; i++) {
			GameObject newChallengeOption = (GameObject)Instantiate (challengeOptionPrefab);
			RectTransform rectTransform = newChallengeOption.GetComponent<RectTransform> ();
			rectTransform.SetParent (challengeAreaContent);
			rectTransform.localScale = Vector3One;
			// Option i has its top at -(i * 192 + 7), so option 0 sits at -7 and option 1 at -199,
			// inset 10 on x.
			rectTransform.localPosition = new Vector3 (10, -(i * (optionHeight + buffer) + topOffset), 0);
			rectTransform.sizeDelta = new Vector2 (challengeAreaContent.sizeDelta.x - 20, optionHeight);

			ChallengeOption option = newChallengeOption.GetComponent<ChallengeOption>();
			option.challenge = GameManager.GetChallenge(i);
			option.Setup();

			Toggle optionToggle = newChallengeOption.GetComponentInChildren<Toggle>();
			challengeToggles.Add(optionToggle);

			// A fresh event replaces any listeners stored on the prefab's toggle, so
			// ChallengeTogglePressed is its only handler.
			Toggle.ToggleEvent newEvent = new Toggle.ToggleEvent();
			newEvent.AddListener(ChallengeTogglePressed);
			optionToggle.onValueChanged = newEvent;
			optionToggle.group = challengeOptionsToggleGroup;
		}
		// selectedChallenge is already 0, so this call finds no change and does not reload the
		// leaderboard shown above.
		if (challengeToggles.Count > 0) {
			challengeToggles [0].isOn = true;
			ChallengeTogglePressed (true);
		}
	}

	/// <summary>
	/// Runs each time BaseMenu activates the ArenaFirst area. It repeats Start's mode setup so the
	/// toggles match StartInCoop or the current network state.
	/// </summary>
	private void ArenaMenuAreaActivated ()
	{
		if (StartInCoop) {
			toggleCoop.isOn = true;
			toggleSingle.isOn = false;
		} else {
			toggleCoop.isOn = NetworkManager.IsMultiplayer;
			toggleSingle.isOn = !NetworkManager.IsMultiplayer;
		}

		SetMultiplayer ((StartInCoop || NetworkManager.IsMultiplayer) ? 1 : 0);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ChallengeTogglePressed (bool toggleOn)
	{
		// The toggleOn argument is ignored. The loop takes the first toggle that is on and reloads
		// the leaderboard only when that index changed; if no toggle is on, the selection stays as
		// it was.
		for (int i = 0; i < challengeToggles.Count; i++) {
			if (challengeToggles [i].isOn) {
				if (selectedChallenge != i) {
					selectedChallenge = i;
					leaderboardMenu.ShowLeaderboardForArenaChallenge (selectedChallenge + 1); 
				}
				break;
			}
		}
	}

	private void Update ()
	{
		// True when a multiplayer session exists but coop is off. The swap below then turns coop
		// on, the same as pressing button 25.
		bool forceSolo =
			!toggleCoop.isOn &&
			NetworkManager.IsMultiplayer;

		if (forceSolo || InputSystem.GetButtonDown (25)) {
			bool coop = toggleCoop.isOn;
			toggleSingle.isOn = coop;
			toggleCoop.isOn = !coop;

			// Passes 1 when coop was off and is now on, and 0 otherwise, which matches the new
			// toggle states that SetMultiplayer checks.
			SetMultiplayer (!coop ? 1 : 0);
		}

		// In coop, only a host sees Play, and only with more than one player, all connected, and
		// no scene loading.
		if (toggleCoop.isOn) {
			playButton.gameObject.SetActive (NetworkManager.IsMultiplayerAndHost &&
				!NetSceneManager.Instance.IsLoading () &&
				NetworkManager.Instance.numPlayers > 1 &&
				NetworkManager.AllPlayersConnected);
		} else {
			playButton.gameObject.SetActive (true);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void SetMultiplayer (int multiplayer)
	{
		if (multiplayer == 0 && toggleSingle.isOn) {
			ObjectUtils.DeactivateGameobjects (coopObjects);
			multiplayerMenu.SetVisibilityOfCoopElements (false);
			ObjectUtils.ActivateGameobjects (singlePlayerObjects);

			// Switching to single player closes any open network session.
			if (NetworkManager.Instance.IsConnected) {
				Debug.Log ("ArenaMenu.SetMultiplayer disconnecting existing game session");
				NetworkManager.Instance.Disconnect ();
			}
		} else if (multiplayer == 1 && toggleCoop.isOn) {
			ObjectUtils.DeactivateGameobjects (singlePlayerObjects);
			ObjectUtils.ActivateGameobjects (coopObjects);
			multiplayerMenu.SetVisibilityOfCoopElements (true);
		}
		StartInCoop = false;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void SetLeaderboardDisplayType (int blah)
	{
		if (toggleLeaderboardGlobal.isOn) {
			// The leaderboard reloads only when SetDisplayType returns true; the int argument is
			// unused.
			if (leaderboardMenu.SetDisplayType (LeaderboardMenu.DisplayType.Global)) {
				leaderboardMenu.ShowLeaderboardForArenaChallenge (selectedChallenge + 1);
			}
		} else if (toggleLeaderboardFriends.isOn) {
			if (leaderboardMenu.SetDisplayType (LeaderboardMenu.DisplayType.Friends)) {
				leaderboardMenu.ShowLeaderboardForArenaChallenge (selectedChallenge + 1);
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void Play ()
	{
		DifficultyManager.SetMode (true);
		// Resets the fight index so the arena starts from its first fight.
		Arena.CurrentFightIndex = 0;

		if (NetworkManager.IsSinglePlayer) {
			if (selectedChallenge < 0) {
				selectedChallenge = 0;
			}
			Arena.CurrentChallenge = GameManager.GetChallenge (selectedChallenge);
			GameManager.LoadLevel ("Arena", false, selectedChallenge);
		} else {
			// In a session the level info comes from the server entry, not from selectedChallenge.
			GameManager.LoadLevel ("Arena", false, ServerListManager.thisServer.levelInfo);
		}
	}
}
