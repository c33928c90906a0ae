/*
 * Runs the multiplayer lobby menu every frame. It moves its main and bottom panels under whichever
 * of the arena or scenario parents is active, and shows one of three panels (server list, host
 * setup, joined-server info) according to NetworkManager's state. Outside a session it calls
 * ButtonRefresh every 15 seconds, which registers GotServerList to rebuild the server rows from
 * serverEntryTemplate. Inside a session it fills the info labels, follows level changes as a
 * client, and, as host, counts down an auto-start once the room is full. The static MaxPlayers and
 * InCoopMode are shared by every instance.
 */
using ArabicSupport;
using Beebyte.Obfuscator;
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiplayerMenu : MonoBehaviour
{
	private const float serverListOffsetY = -40f;

	private const float ConnectedPlayerListOffsetY = -40f;

	private const float RefreshServerFrequency = 15f;

	private const float AutoStartFullMatchAfterTime = 15f;

	/// <summary>
	/// Set by SetVisibilityOfCoopElements and read by DropdownServerTypeChanged to decide whether a
	/// level change also switches the menu area.
	/// </summary>
	private static bool InCoopMode = false;

	/// <summary>
	/// Boxed lobby id that JoinServer casts to CSteamID, so it must hold a CSteamID or null; any
	/// other boxed type makes the cast throw InvalidCastException.
	/// </summary>
	public static object JoinServerID;

	public GameObject[] activateWhenCoop;

	public GameObject serverListArea;

	public GameObject serverSetupArea;

	public GameObject serverInfoArea;

	public GameObject serverEntryTemplate;

	/// <summary>
	/// Rows cloned by PopulateServerList, one per entry of serverList; null after ClearServerList.
	/// </summary>
	private GameObject[] serverEntryObjects;

	public Transform serverListScrollContent;

	public GameObject playerListEntryTemplate;

	private GameObject[] playerListEntryObjects;

	/// <summary>
	/// Player count from the previous rebuild; Update rebuilds the player list when NetworkManager
	/// reports a different count.
	/// </summary>
	private int numPlayersInServer;

	public CanvasGroup quickJoinButtonGroup;

	public Text serverNameLabelText;

	public Text serverInfoServerName;

	public Text serverInfoPlayers;

	public Text serverInfoLevelName;

	public Dropdown serverInfoDropdownLevel;

	public Text findGameButtonText;

	public Text refreshButtonText;

	public Dropdown dropdownLevel;

	public Dropdown dropdownServerType;

	public GameObject findGameFail;

	public GameObject bottomServerInfo;

	public GameObject buttonMaxPlayersLess;

	public GameObject buttonMaxPlayersMore;

	public Text maxPlayersText;

	/// <summary>
	/// Last lobby list passed to GotServerList; set to an empty array when retrieval fails.
	/// </summary>
	public ServerInfo[] serverList = new ServerInfo[0];

	private bool allPlayersConnected = false;

	/// <summary>
	/// Player cap used when hosting, kept within 2..4 by Awake and the two max-player buttons;
	/// static, so a new menu instance starts with the last choice.
	/// </summary>
	private static int MaxPlayers = 2;

	/// <summary>
	/// IsMultiplayer from the previous frame, so the info labels are cleared on the first frame
	/// after leaving a session.
	/// </summary>
	private bool wasInMultiplayer = false;

	/// <summary>
	/// Starts at -100 so that the first out-of-session Update refreshes at once, because -100 &lt;
	/// realtimeSinceStartup - 15 for any time since startup.
	/// </summary>
	private float lastServerRefreshTime = -100f;

	/// <summary>
	/// Level name last shown in the info panel; on a client, a different server level name on a
	/// later frame counts as a level change.
	/// </summary>
	private string previousFrameServerLevelName = string.Empty;

	/// <summary>
	/// Seconds the host's room has been full with every player connected; set back to 0 whenever
	/// that stops, on leaving multiplayer, and when auto-start fires.
	/// </summary>
	private float timeWithFullPlayerCount = 0f;

	public Image autoStartImage;

	public Transform mainAreaTransform;

	public Transform mainAreaParentScenario;

	public Transform mainAreaParentArena;

	public Transform bottomAreaTransform;

	public Transform bottomAreaParentScenario;

	public Transform bottomAreaParentArena;

	/// <summary>
	/// At most one of these two flags is true; together they make the reparenting in Update happen
	/// once per switch, not every frame.
	/// </summary>
	private bool inScenarioArea = false;

	private bool inArenaArea = false;

	private BaseMenu baseMenu;

	private void Awake()
	{
		this.serverInfoServerName.text = string.Empty;
		this.serverInfoPlayers.text = string.Empty;
		this.serverInfoLevelName.text = string.Empty;
		this.timeWithFullPlayerCount = 0f;
		// Clamps the shared cap to 2..4 so the label and the +/- buttons start in range.
		if (MultiplayerMenu.MaxPlayers < 2)
		{
			MultiplayerMenu.MaxPlayers = 2;
		}
		else if (MultiplayerMenu.MaxPlayers > 4)
		{
			MultiplayerMenu.MaxPlayers = 4;
		}
		this.maxPlayersText.text = MultiplayerMenu.MaxPlayers.ToString();
		// Looked up once; the Update and DropdownServerTypeChanged paths that call baseMenu need a
		// BaseMenu in the scene.
		this.baseMenu = UnityEngine.Object.FindObjectOfType<BaseMenu>();
	}

	private void Update()
	{
		// The arena parent is tested first, so if both parents are active the panels go under the
		// arena one. SetParent keeps world position, then the main panel's anchoredPosition is
		// reset so it sits at its new parent's anchor; the bottom panel keeps its world position.
		if (!this.inArenaArea && this.mainAreaParentArena.gameObject.activeInHierarchy)
		{
			this.inScenarioArea = false;
			this.inArenaArea = true;
			this.mainAreaTransform.SetParent(this.mainAreaParentArena, true);
			((RectTransform)this.mainAreaTransform).anchoredPosition = Vector2.zero;
			this.bottomAreaTransform.SetParent(this.bottomAreaParentArena, true);
		}
		else if (!this.inScenarioArea && this.mainAreaParentScenario.gameObject.activeInHierarchy)
		{
			this.inScenarioArea = true;
			this.inArenaArea = false;
			this.mainAreaTransform.SetParent(this.mainAreaParentScenario, true);
			((RectTransform)this.mainAreaTransform).anchoredPosition = Vector2.zero;
			this.bottomAreaTransform.SetParent(this.bottomAreaParentScenario, true);
		}
		if (NetworkManager.IsMultiplayer)
		{
			if (!this.bottomServerInfo.activeSelf)
			{
				this.bottomServerInfo.SetActive(true);
			}
			// An empty level label means the info panel has not been filled for this session,
			// because Awake and leaving multiplayer both clear it; the block then runs until the
			// label gets text.
			bool flag = string.IsNullOrEmpty(this.serverInfoLevelName.text);
			if (flag)
			{
				string serverData = NetworkManager.GetServerData("serverName");
				this.serverInfoServerName.text = ((serverData == null) ? string.Empty : serverData);
				// Shows the server's player cap, not the current count.
				this.serverInfoPlayers.text = NetworkManager.CurrentServerMaxPlayers.ToString();
				string text = NetworkManager.CurrentServerLevelName;
				this.serverInfoLevelName.text = ((text == null) ? string.Empty : PaintTheTownRed.LevelNameForDisplay(text, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo));
				// The host changes the level through the dropdown, so the read-only label is
				// hidden for the host and shown for clients.
				this.serverInfoLevelName.enabled = !NetworkManager.IsHost;
				if (NetworkManager.IsHost)
				{
					string levelName = PaintTheTownRed.LevelNameForDisplay(text, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);
					this.serverInfoDropdownLevel.gameObject.SetActive(true);
					// Selects the option whose text equals the display name; if no option matches,
					// the dropdown keeps its current value.
					for (int i = 0; i < this.serverInfoDropdownLevel.options.Count; i++)
					{
						if (this.serverInfoDropdownLevel.options[i].text == levelName)
						{
							this.serverInfoDropdownLevel.value = i;
							break;
						}
					}
				}
				else
				{
					this.serverInfoDropdownLevel.gameObject.SetActive(false);
					// A client's menu follows the server: arena levels open the ArenaFirst area,
					// others the ScenarioLevelSelect area, unless that area is already current.
					if (PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !this.baseMenu.IsCurrentMenuArea("ArenaFirst"))
					{
						this.baseMenu.SwitchToArena();
					}
					else if (!PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !this.baseMenu.IsCurrentMenuArea("ScenarioLevelSelect"))
					{
						this.baseMenu.SwitchToScenarios();
					}
				}
				// Stored here so the client check below sees no change on this same frame.
				this.previousFrameServerLevelName = NetworkManager.CurrentServerLevelName;
			}
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				if (NetworkManager.CurrentServerLevelName != this.previousFrameServerLevelName)
				{
					this.previousFrameServerLevelName = NetworkManager.CurrentServerLevelName;
					this.serverInfoLevelName.text = ((this.previousFrameServerLevelName == null) ? string.Empty : PaintTheTownRed.LevelNameForDisplay(this.previousFrameServerLevelName, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo));
					if (PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !this.baseMenu.IsCurrentMenuArea("ArenaFirst"))
					{
						this.baseMenu.SwitchToArena();
					}
					else if (!PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !this.baseMenu.IsCurrentMenuArea("ScenarioLevelSelect"))
					{
						this.baseMenu.SwitchToScenarios();
					}
				}
			}
			else if (NetworkManager.IsHost)
			{
				// The auto-start countdown runs only while every player is connected and the count
				// equals the cap the host advertised.
				if (NetworkManager.AllPlayersConnected && NetworkManager.Instance.numPlayers == ServerListManager.thisServer.maxPlayers)
				{
					if (!this.autoStartImage.gameObject.activeSelf)
					{
						this.autoStartImage.gameObject.SetActive(true);
					}
					// num is the time left before this frame's increment and num2 the time left
					// after it, so each notice fires on the single frame that crosses 10 or 5.
					// Example: elapsed 4.98 to 5.01 gives num 10.02 and num2 9.99, so the
					// 10-second notice is sent once.
					float num = 15f - this.timeWithFullPlayerCount;
					this.timeWithFullPlayerCount += Time.deltaTime;
					float num2 = 15f - this.timeWithFullPlayerCount;
					this.autoStartImage.fillAmount = Mathf.Clamp01(this.timeWithFullPlayerCount / 15f);
					if (this.timeWithFullPlayerCount >= 15f)
					{
						// Reset before Play so the countdown starts again from 15 if the room
						// stays full.
						this.timeWithFullPlayerCount = 0f;
						// Which menu starts play follows the parent the panels were last moved
						// under in this Update.
						if (this.inArenaArea)
						{
							UnityEngine.Object.FindObjectOfType<ArenaMenu>().Play();
						}
						else
						{
							UnityEngine.Object.FindObjectOfType<ScenarioMenu>().Play();
						}
					}
					else
					{
						if (num > 10f && num2 <= 10f)
						{
							NetChat.AddChatNotification("Auto-start in 10 seconds", Color.yellow);
							NetworkManager.SendChatNotification("Auto-start in 10 seconds", (Color32)Color.yellow);
						}
						if (num > 5f && num2 <= 5f)
						{
							NetChat.AddChatNotification("Auto-start in 5 seconds", Color.yellow);
							NetworkManager.SendChatNotification("Auto-start in 5 seconds", (Color32)Color.yellow);
						}
					}
				}
				else
				{
					this.timeWithFullPlayerCount = 0f;
				}
			}
			// While in a session the info panel replaces the list and setup panels.
			if (!this.serverInfoArea.activeSelf)
			{
				this.serverListArea.SetActive(false);
				this.serverSetupArea.SetActive(false);
				this.serverInfoArea.SetActive(true);
			}
		}
		else if (!NetworkManager.IsMultiplayer)
		{
			if (this.bottomServerInfo.activeSelf)
			{
				this.bottomServerInfo.SetActive(false);
			}
			if (this.autoStartImage.gameObject.activeSelf)
			{
				this.autoStartImage.gameObject.SetActive(false);
			}
			this.timeWithFullPlayerCount = 0f;
			if (this.wasInMultiplayer)
			{
				this.serverInfoServerName.text = string.Empty;
				this.serverInfoLevelName.text = string.Empty;
				this.serverInfoPlayers.text = string.Empty;
			}
			// The automatic refresh below runs only when no download is in progress.
			if (ServerListManager.IsDownloadingList)
			{
				this.refreshButtonText.text = "REFRESHING...";
			}
			else
			{
				this.refreshButtonText.text = "REFRESH";
				// Uses realtime, so the 15-second interval ignores timeScale. The timer resets
				// even when ButtonRefresh sends no request (already connected, or Steam not
				// initialised), so the next try waits another 15 seconds.
				if (this.lastServerRefreshTime < Time.realtimeSinceStartup - 15f)
				{
					this.ButtonRefresh();
					this.lastServerRefreshTime = Time.realtimeSinceStartup;
				}
			}
			if (this.serverSetupArea.activeSelf)
			{
				// Hides "-" at the minimum of 2 and "+" at the maximum of 4. SetActive is called
				// only when the state has to change.
				if (MultiplayerMenu.MaxPlayers == 2 && this.buttonMaxPlayersLess.activeSelf)
				{
					this.buttonMaxPlayersLess.SetActive(false);
				}
				else if (MultiplayerMenu.MaxPlayers > 2 && !this.buttonMaxPlayersLess.activeSelf)
				{
					this.buttonMaxPlayersLess.SetActive(true);
				}
				if (MultiplayerMenu.MaxPlayers == 4 && this.buttonMaxPlayersMore.activeSelf)
				{
					this.buttonMaxPlayersMore.SetActive(false);
				}
				else if (MultiplayerMenu.MaxPlayers < 4 && !this.buttonMaxPlayersMore.activeSelf)
				{
					this.buttonMaxPlayersMore.SetActive(true);
				}
			}
		}
		if (NetworkManager.Instance.IsTryingToConnect)
		{
			string text2 = "SEARCHING";
			// The number of dots goes 1, 2, 3 over each 3-second cycle: at t = 7.4, 7.4 % 3 = 1.4,
			// which truncates to 1, plus 1 gives "SEARCHING..".
			int num3 = (int)(Time.realtimeSinceStartup % 3f) + 1;
			for (int j = 0; j < num3; j++)
			{
				text2 += ".";
			}
			this.findGameButtonText.text = text2;
		}
		else
		{
			this.findGameButtonText.text = "QUICK JOIN";
		}
		this.findGameFail.SetActive(!NetworkManager.Instance.IsTryingToConnect && NetworkManager.FailedToFindMatchOnLastAttempt);
		// In single player the player list is emptied and the server list panel comes back if the
		// info panel was showing.
		if (NetworkManager.IsSinglePlayer)
		{
			this.numPlayersInServer = 0;
			this.ClearPlayerList();
			if (this.serverInfoArea.activeSelf)
			{
				this.serverListArea.SetActive(true);
				this.serverSetupArea.SetActive(false);
				this.serverInfoArea.SetActive(false);
			}
		}
		else if (NetworkManager.Instance.numPlayers != this.numPlayersInServer || NetworkManager.PlayerConnectionStateChange)
		{
			this.numPlayersInServer = NetworkManager.Instance.numPlayers;
			this.PopulatePlayerList();
		}
		this.wasInMultiplayer = NetworkManager.IsMultiplayer;
	}

	/// <summary>
	/// Shows or hides the coop-only objects and records the mode for DropdownServerTypeChanged.
	/// </summary>
	public void SetVisibilityOfCoopElements(bool visible)
	{
		if (visible)
		{
			ObjectUtils.ActivateGameobjects(this.activateWhenCoop);
		}
		else
		{
			ObjectUtils.DeactivateGameobjects(this.activateWhenCoop);
		}
		MultiplayerMenu.InCoopMode = visible;
	}

	private void JoinServer()
	{
		if (MultiplayerMenu.JoinServerID != null)
		{
			SteamNetworkManager.JoinLobby((CSteamID)MultiplayerMenu.JoinServerID);
		}
		else
		{
			Debug.LogError("Could not find with server id " + MultiplayerMenu.JoinServerID);
		}
	}

	[SkipRename]
	public void ButtonMaxPlayersDecrease()
	{
		MultiplayerMenu.MaxPlayers--;
		if (MultiplayerMenu.MaxPlayers < 2)
		{
			MultiplayerMenu.MaxPlayers = 2;
		}
		this.maxPlayersText.text = MultiplayerMenu.MaxPlayers.ToString();
	}

	[SkipRename]
	public void ButtonMaxPlayersIncrease()
	{
		MultiplayerMenu.MaxPlayers++;
		if (MultiplayerMenu.MaxPlayers > 4)
		{
			MultiplayerMenu.MaxPlayers = 4;
		}
		this.maxPlayersText.text = MultiplayerMenu.MaxPlayers.ToString();
	}

	[SkipRename]
	public void ButtonQuickJoin()
	{
		if (!NetworkManager.Instance.IsTryingToConnect)
		{
			SteamNetworkManager.FindAndJoinClosestLobby();
		}
	}

	[SkipRename]
	public void ButtonHost()
	{
		this.serverListArea.SetActive(false);
		this.serverSetupArea.SetActive(true);
		this.serverInfoArea.SetActive(false);
		this.serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
	}

	[SkipRename]
	public void ButtonHostPublic()
	{
		// Copies the setup choice into the info dropdown before the info panel is activated. After
		// that, LevelNameFromDropdown reads the info dropdown, which now holds the same value.
		this.serverInfoDropdownLevel.value = this.dropdownLevel.value;
		this.serverListArea.SetActive(false);
		this.serverSetupArea.SetActive(false);
		this.serverInfoArea.SetActive(true);
		string text = this.serverNameLabelText.text.Trim();
		int num;
		// Sends the server type dropdown index as a byte, the trimmed name, the level name, the
		// cap and the arena id that LevelNameFromDropdown returned through num.
		NetworkManager.Instance.StartServer((byte)this.dropdownServerType.value, text, 1, this.LevelNameFromDropdown(out num), (ushort)MultiplayerMenu.MaxPlayers, null, num, 0uL);
	}

	/// <summary>
	/// Reads the info dropdown while the info panel is active and the setup dropdown otherwise,
	/// then maps the index to a level and an arena id.
	/// </summary>
	private string LevelNameFromDropdown(out int arenaId)
	{
		int index = (!this.serverInfoArea.activeSelf) ? this.dropdownLevel.value : this.serverInfoDropdownLevel.value;
		return MultiplayerMenu.GetLevelNameFromDropdownIndex(index, out arenaId);
	}

	/// <summary>
	/// Indices 0-3 map to scenario levels with arenaId -1. Indices 4 and 5 both return "Arena",
	/// with arenaId 0 and 1. Any other index falls back to BikerBar with -1.
	/// </summary>
	public static string GetLevelNameFromDropdownIndex(int index, out int arenaId)
	{
		arenaId = -1;
		if (index == 0)
		{
			return "BikerBar";
		}
		if (index == 1)
		{
			return "Disco";
		}
		if (index == 2)
		{
			return "Prison";
		}
		if (index == 3)
		{
			return "PirateCove";
		}
		if (index == 4)
		{
			arenaId = 0;
			return "Arena";
		}
		if (index == 5)
		{
			arenaId = 1;
			return "Arena";
		}
		return "BikerBar";
	}

	/// <summary>
	/// Reverse of GetLevelNameFromDropdownIndex after stripping the play-mode suffix. For example,
	/// ("Arena", 1) gives 5. BikerBar, unknown names and "Arena" with an id other than 0 or 1 all
	/// give 0.
	/// </summary>
	public static int LevelDropdownIndexFromLevelName(string levelName, int arenaID = -1)
	{
		int num;
		levelName = PaintTheTownRed.StripPlayModeSuffix(levelName, out num);
		if (levelName == "Disco")
		{
			return 1;
		}
		if (levelName == "Prison")
		{
			return 2;
		}
		if (levelName == "PirateCove")
		{
			return 3;
		}
		if (levelName == "Arena" && arenaID == 0)
		{
			return 4;
		}
		if (levelName == "Arena" && arenaID == 1)
		{
			return 5;
		}
		return 0;
	}

	[SkipRename]
	public void ButtonRefresh()
	{
		// Requests lobbies only when not connected and no download is running. The callback is
		// registered on every request so that results reach GotServerList. If Steam is not
		// initialised, no request is made.
		if (!NetworkManager.Instance.IsConnected && !ServerListManager.IsDownloadingList)
		{
			NetworkManager.ServerListCompleteCallback = new NetworkManager.ServerListCallback(this.GotServerList);
			if (SteamManager.Initialized)
			{
				SteamNetworkManager.FindLobbies();
			}
		}
	}

	[SkipRename]
	public void ButtonInvite()
	{
		SteamNetworkManager.ShowInviteDialog();
	}

	public void ButtonJoinServer()
	{
		this.JoinServer();
	}

	[SkipRename]
	public void ButtonDisconnect()
	{
		this.serverListArea.SetActive(true);
		this.serverSetupArea.SetActive(false);
		this.serverInfoArea.SetActive(false);
		Debug.Log("ButtonDisconnect");
		NetworkManager.Instance.Disconnect();
	}

	[SkipRename]
	public void ButtonCancel()
	{
		this.serverListArea.SetActive(true);
		this.serverSetupArea.SetActive(false);
		this.serverInfoArea.SetActive(false);
	}

	/// <summary>
	/// Reads the level and arena id from the active dropdown. A host in the info panel pushes them
	/// into thisServer, sets the arena challenge and broadcasts the session info; otherwise the
	/// setup dropdown is mirrored into the info dropdown.
	/// </summary>
	[SkipRename]
	public void DropdownServerTypeChanged()
	{
		int num = -1;
		string value = this.LevelNameFromDropdown(out num);
		if (this.serverInfoArea.activeSelf && NetworkManager.IsMultiplayerAndHost)
		{
			ServerListManager.thisServer.levelName = value;
			ServerListManager.thisServer.levelInfo = num;
			Arena.CurrentChallenge = GameManager.GetChallenge(num);
			NetworkManager.SendSessionInfo();
		}
		else
		{
			this.serverInfoDropdownLevel.value = this.dropdownLevel.value;
		}
		// In coop, an arena pick (id 0 or higher) switches to the arena area and a scenario pick
		// (-1) switches to scenarios, each setting that menu's StartInCoop first. The dropdown's
		// open "Dropdown List" child is destroyed so it goes at once rather than waiting for Hide
		// to finish.
		if (MultiplayerMenu.InCoopMode)
		{
			if (num >= 0 && !this.baseMenu.IsCurrentMenuArea("ArenaFirst"))
			{
				ArenaMenu.StartInCoop = true;
				this.dropdownLevel.Hide();
				this.baseMenu.SwitchToArena();
				Transform transform = this.dropdownLevel.transform.Find("Dropdown List");
				if (transform)
				{
					UnityEngine.Object.Destroy(transform.gameObject);
				}
			}
			else if (num < 0 && !this.baseMenu.IsCurrentMenuArea("ScenarioLevelSelect"))
			{
				ScenarioMenu.StartInCoop = true;
				this.dropdownLevel.Hide();
				this.baseMenu.SwitchToScenarios();
				Transform transform2 = this.dropdownLevel.transform.Find("Dropdown List");
				if (transform2)
				{
					UnityEngine.Object.Destroy(transform2.gameObject);
				}
			}
		}
	}

	[SkipRename]
	public void GotServerList(bool success, ServerInfo[] servers)
	{
		// On failure the stored list is emptied, but the rows already on screen are left as they
		// are, because PopulateServerList is not called.
		if (!success)
		{
			Debug.LogError("Failed to retrieve server list");
			this.serverList = new ServerInfo[0];
		}
		else
		{
			this.serverList = servers;
			this.PopulateServerList();
		}
	}

	/// <summary>
	/// Destroys the server rows and sets the scroll content height to the 20-unit padding used when
	/// the list is empty.
	/// </summary>
	private void ClearServerList()
	{
		if (this.serverEntryObjects != null)
		{
			for (int i = 0; i < this.serverEntryObjects.Length; i++)
			{
				UnityEngine.Object.Destroy(this.serverEntryObjects[i]);
			}
		}
		Vector2 sizeDelta = this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
		sizeDelta.y = 20f;
		this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		this.serverEntryObjects = null;
	}

	/// <summary>
	/// Each row is cloned from the template, placed under the template's parent and moved 40 units
	/// lower per index, copying the template's size, orientation and scale. The content height is
	/// count * 40 + 20; for example, 3 servers give 140.
	/// </summary>
	private void PopulateServerList()
	{
		this.ClearServerList();
		if (this.serverList != null)
		{
			int num = this.serverList.Length;
			this.serverEntryObjects = new GameObject[num];
			for (int i = 0; i < num; i++)
			{
				RectTransform component = this.serverEntryTemplate.GetComponent<RectTransform>();
				this.serverEntryObjects[i] = UnityEngine.Object.Instantiate<GameObject>(this.serverEntryTemplate);
				RectTransform component2 = this.serverEntryObjects[i].GetComponent<RectTransform>();
				this.serverEntryObjects[i].SetActive(true);
				component2.SetParent(component.parent);
				Vector2 anchoredPosition = component.anchoredPosition;
				anchoredPosition.y += -40f * (float)i;
				component2.anchoredPosition = anchoredPosition;
				component2.sizeDelta = component.sizeDelta;
				component2.right = component.right;
				component2.localScale = component.localScale;
				ServerEntryUI component3 = this.serverEntryObjects[i].GetComponent<ServerEntryUI>();
				string text = this.serverList[i].serverName;
				// A lobby on another version gets a red "Wrong Version" prefix, and Set receives
				// whether the versions match as its last argument.
				if (this.serverList[i].version != PaintTheTownRed.RuntimeVersion)
				{
					text = "<size=22><color=red>Wrong Version (" + this.serverList[i].version + ")</color></size> <size=18>" + text + "</size>";
				}
				component3.Set(text, this.serverList[i].levelName, this.serverList[i].numPlayers, this.serverList[i].maxPlayers, this.serverList[i].ping, this.serverList[i].data, this, this.serverList[i].version == PaintTheTownRed.RuntimeVersion);
			}
			Vector2 sizeDelta = this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
			sizeDelta.y = (float)num * 40f + 20f;
			this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		}
	}

	private void ClearPlayerList()
	{
		if (this.playerListEntryObjects != null)
		{
			for (int i = 0; i < this.playerListEntryObjects.Length; i++)
			{
				UnityEngine.Object.Destroy(this.playerListEntryObjects[i]);
			}
		}
		this.playerListEntryObjects = null;
	}

	/// <summary>
	/// Lays out rows the same way as PopulateServerList, reading connectedPlayers[0..numPlayers-1],
	/// so that array must hold at least numPlayers entries. Set receives true for each player not
	/// yet Connected, and allPlayersConnected ends true only if every player is Connected.
	/// </summary>
	private void PopulatePlayerList()
	{
		this.ClearPlayerList();
		this.allPlayersConnected = true;
		int numPlayers = NetworkManager.Instance.numPlayers;
		if (numPlayers > 0)
		{
			this.playerListEntryObjects = new GameObject[numPlayers];
			for (int i = 0; i < numPlayers; i++)
			{
				NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
				RectTransform component = this.playerListEntryTemplate.GetComponent<RectTransform>();
				this.playerListEntryObjects[i] = UnityEngine.Object.Instantiate<GameObject>(this.playerListEntryTemplate);
				RectTransform component2 = this.playerListEntryObjects[i].GetComponent<RectTransform>();
				this.playerListEntryObjects[i].SetActive(true);
				component2.SetParent(component.parent);
				Vector2 anchoredPosition = component.anchoredPosition;
				anchoredPosition.y += -40f * (float)i;
				component2.anchoredPosition = anchoredPosition;
				component2.sizeDelta = component.sizeDelta;
				component2.right = component.right;
				component2.localScale = component.localScale;
				ConnectedPlayerEntryUI component3 = this.playerListEntryObjects[i].GetComponent<ConnectedPlayerEntryUI>();
				component3.Set(netPlayer.playerName, netPlayer.state != NetworkManager.NetPlayer.State.Connected);
				if (netPlayer.state != NetworkManager.NetPlayer.State.Connected)
				{
					this.allPlayersConnected = false;
				}
			}
		}
	}
}
