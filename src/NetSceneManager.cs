/*
 * Coordinates multiplayer level changes between a host and its clients through TNet remote calls
 * keyed by number. The host's LoadLevel draws a start slot for each player and sends RFC 230 to
 * every client, then LateUpdate holds the host's own load until each client has reported back
 * through that same RFC. Once the host's scene loads, it tells clients it is done and, after a
 * short delay, sends each client its slot through RFC 233. Clients load on command and may first
 * fetch a user-made level from Steam or ask the host for the file through RFC 235, while
 * levelToLoad and timeWaiting hold the pending-load state and a timer on each side.
 */
using Beebyte.Obfuscator;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TNet;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetSceneManager : MonoBehaviour
{
	/// <summary>
	/// The TNObject on this same GameObject, fetched in OnEnable; every remote call in this class
	/// is sent through it.
	/// </summary>
	[NonSerialized]
	public TNObject tnObject;

	public static NetSceneManager Instance;

	/// <summary>
	/// A non-empty value means a load is pending, and IsLoading reports this. The host clears it
	/// once it starts its own load; a client clears it in BeginLevel, on cancel or on timeout.
	/// </summary>
	private string levelToLoad;

	/// <summary>
	/// Seconds of unscaled time spent waiting, compared against 35 on the host and 40 on a client.
	/// Subtracting from it grants extra time: a host loading a user-made level starts at -20, so it
	/// times out after 55 seconds.
	/// </summary>
	private float timeWaiting;

	/// <summary>
	/// The packet ID sent to clients for the coming level. It is 256 when the current ID is 0, and
	/// 0 otherwise.
	/// </summary>
	private uint newLevelID;

	/// <summary>
	/// Host only: clients that have not yet reported a finished load. LateUpdate starts the host's
	/// own load only once this list is empty.
	/// </summary>
	private List<NetworkManager.NetPlayer> waitingOnPlayers = new List<NetworkManager.NetPlayer>(4);

	/// <summary>
	/// Host only: clients that have already been sent the level file during this load, so a
	/// repeated request is refused. LoadLevel empties it.
	/// </summary>
	private List<NetworkManager.NetPlayer> clientLevelTransfers = new List<NetworkManager.NetPlayer>(4);

	/// <summary>
	/// The Steam published file ID a client is waiting to receive; zero means no download is
	/// pending.
	/// </summary>
	public static ulong WaitingForLevelDownload = 0uL;

	/// <summary>
	/// Counts Steam download retries; after the third, the client also asks the host for the file.
	/// </summary>
	private static int NumDownloadReattempts;

	private const float MaxWaitTime = 35f;

	private const float ClientMaxWaitTime = 40f;

	public const string TempDownloadedLevelFile = "TempLevelTransfer.lev";

	/// <summary>
	/// The file must be strictly smaller than this (128 KiB) to be sent; TransferUGCLevel repeats
	/// the same literal.
	/// </summary>
	private const int MaxLevelFileSizeToTransfer = 131072;

	private void OnEnable()
	{
		// The most recently enabled instance becomes the shared one.
		Instance = this;
		tnObject = base.GetComponent<TNObject>();
		SceneManager.sceneLoaded += SceneLoaded;
		SceneManager.sceneUnloaded += SceneUnloaded;
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= SceneLoaded;
		SceneManager.sceneUnloaded -= SceneUnloaded;
	}

	/// <summary>
	/// Runs on the host after its scene has loaded. It waits a frame, 0.1 s of real time and
	/// another frame; real time is used because the time scale may be 0 during a load.
	/// </summary>
	private IEnumerator HostBeginLevelDelay()
	{
		yield return null;
		yield return new WaitForSecondsRealtime(0.1f);
		yield return null;
		TimeScaleManager.SetTimeScale(1f);
		// Each non-null player gets a distinct random slot from 0 to 3 by redrawing taken slots.
		// These slots are drawn anew here and are independent of those picked in LoadLevel.
		bool[] spaceOccupied = new bool[4];
		for (int j = 0; j < NetworkManager.Instance.numPlayers; j++)
		{
			NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[j];
			if (netPlayer != null)
			{
				int num;
				do
				{
					num = UnityEngine.Random.Range(0, 4);
				}
				while (spaceOccupied[num]);
				spaceOccupied[num] = true;
				if (netPlayer.self)
				{
					PlayerStartPositions.SetToPosition(EntityManager.MainPlayer, num);
					continue;
				}
				// The remote player's model is moved locally so the host sees it in place at once;
				// the client moves its own player when it gets RFC 233 with the same slot.
				if ((bool)netPlayer.netPlayerModel)
				{
					PlayerStartPositions.SetToPosition(netPlayer.netPlayerModel.GetTransform(), num);
				}
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Specific, false, netPlayer.implementationObject, tnObject, 233, (byte)num);
			}
		}
		if (!GameManager.IsArena)
		{
			PTTRPlayer.CanControl = true;
		}
		LoadingScreen.Hide();
		Debug.Log((object)"Sending Begin Level");
		NetworkManager.MakeAllHandshakesCurrent();
	}

	[SkipRename]
	private void SceneLoaded(Scene scene, LoadSceneMode sceneMode)
	{
		// On the host, any scene load starts the begin sequence. RFC 230 goes out with
		// hostLoadComplete true and no level IDs, and slot 255, which clients ignore. Control
		// stays off until HostBeginLevelDelay turns it back on.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			PTTRPlayer.CanControl = false;
			NetworkManager.MakeAllHandshakesCurrent();
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 230, -1, -1, 0uL, -1, false, NetworkManager.PlayerID, true, (int)NetworkManager.CurrentLevelPacketID, byte.MaxValue);
			LoadingScreen.Show();
			LoadingScreen.Instance.SetLevelNameInTexts(string.Empty);
			timeWaiting = 0f;
			TimeScaleManager.SetTimeScale(1f);
			StartCoroutine(HostBeginLevelDelay());
		}
		else if (NetworkManager.IsMultiplayerAndNotHost)
		{
			// A client reacts only to the scene it was told to load; any other scene drops the
			// pending load.
			if (scene.name == levelToLoad)
			{
				PTTRPlayer.CanControl = false;
				NetworkManager.MakeAllHandshakesCurrent();
				SteamNetworkManager.LeaveLobby();
				// Reports this client's load to the host with its own PlayerID. The host's
				// LoadLevelCommand passes that ID to ClientLoadedLevel.
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, 230, -1, -1, 0uL, -1, false, NetworkManager.PlayerID, false, 0, byte.MaxValue);
				LoadingScreen.Show();
				if (levelToLoad == "LevelEditorPlay")
				{
					LoadingScreen.NetWait(LevelEditor.LoadingLevelName);
					// User-made levels start the timer at -25, giving the client 65 seconds
					// instead of 40.
					timeWaiting = -25f;
				}
				else
				{
					LoadingScreen.NetWait(levelToLoad);
					timeWaiting = 0f;
				}
			}
			else
			{
				levelToLoad = null;
			}
		}
	}

	[SkipRename]
	private void SceneUnloaded(Scene scene)
	{
	}

	/// <summary>
	/// Host only. Chooses the level kind, fills waitingOnPlayers, freezes time and sends RFC 230 to
	/// each client. The actual scene load happens later in LateUpdate.
	/// </summary>
	public void LoadLevel(string levelName, int arenaChallenge = -1, ulong ugcId = 0uL)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			int playMode;
			string text = PaintTheTownRed.StripPlayModeSuffix(levelName, out playMode);
			clientLevelTransfers.Clear();
			waitingOnPlayers.Clear();
			// The host waits on every connected player except itself, and only the first entry
			// marked self is removed.
			waitingOnPlayers.AddRange(NetworkManager.Instance.connectedPlayers);
			for (int i = 0; i < waitingOnPlayers.Count; i++)
			{
				if (waitingOnPlayers[i].self)
				{
					waitingOnPlayers.RemoveAt(i);
					break;
				}
			}
			timeWaiting = 0f;
			int scenarioId = -1;
			int num = -1;
			ulong num2 = 0uL;
			// A scenario keeps the full name, suffix included. An arena always loads "Arena", with
			// a negative challenge index defaulting to 0. Anything else is treated as a user-made
			// level identified by ugcId.
			if (PaintTheTownRed.IsScenario(text))
			{
				scenarioId = PaintTheTownRed.GetScenarioID(text);
				levelToLoad = levelName;
				if (SteamManager.Initialized)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}
			}
			else if (PaintTheTownRed.IsArena(text))
			{
				num = arenaChallenge;
				levelName = "Arena";
				DifficultyManager.SetMode(true);
				Arena.CurrentFightIndex = 0;
				if (num < 0)
				{
					num = 0;
				}
				Arena.CurrentChallenge = GameManager.GetChallenge(num);
				levelToLoad = levelName;
				if (SteamManager.Initialized)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}
			}
			else
			{
				num2 = ugcId;
				levelToLoad = "LevelEditorPlay";
				timeWaiting -= 20f;
			}
			if (!GameManager.InMenu)
			{
				// Gameplay is frozen while clients load, unless the menu is showing.
				TimeScaleManager.SetTimeScale(0f);
			}
			newLevelID = ((NetworkManager.CurrentLevelPacketID == 0) ? 256u : 0u);
			JALVIRIOAnalytics.LogUnityEvent("CoopLevelStart", new Dictionary<string, object>
			{
				{
					"LevelName",
					levelName
				},
				{
					"GameTime",
					Time.unscaledTime
				}
			});
			JALVIRIOAnalytics.LogGoogleEvent("CoopLevelStart", levelName, (int)Time.unscaledTime);
			Debug.Log((object)"Sending level load");
			// Same rejection draw as in HostBeginLevelDelay. The host keeps its own slot, and each
			// client receives its slot in the last argument of RFC 230.
			bool[] array = new bool[4];
			for (int j = 0; j < NetworkManager.Instance.numPlayers; j++)
			{
				NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[j];
				if (netPlayer == null)
				{
					continue;
				}
				int num3;
				do
				{
					num3 = UnityEngine.Random.Range(0, 4);
				}
				while (array[num3]);
				array[num3] = true;
				if (!netPlayer.self)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Specific, false, netPlayer.implementationObject, tnObject, 230, scenarioId, num, num2, playMode, false, 0uL, false, (int)newLevelID, (byte)num3);
					Debug.Log((object)("SENDING RFC_LoadLevel " + num3));
				}
				else
				{
					PlayerStartPositions.StartPositionIndex = num3;
				}
			}
		}
		else
		{
			Debug.Log((object)"Shouldnt be called");
		}
	}

	public void ClientLoadedUGCLevel()
	{
	}

	/// <summary>
	/// Clearing levelToLoad makes LateUpdate stop waiting and never start the load.
	/// </summary>
	public void CancelLoadLevel()
	{
		levelToLoad = null;
		timeWaiting = 0f;
	}

	public bool IsLoading()
	{
		return !string.IsNullOrEmpty(levelToLoad);
	}

	private void LateUpdate()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (string.IsNullOrEmpty(levelToLoad))
			{
				return;
			}
			// While clients are still loading, the timer counts unscaled time because the game may
			// be frozen at time scale 0.
			if (waitingOnPlayers.Count > 0)
			{
				timeWaiting += Time.unscaledDeltaTime;
				if (timeWaiting > 35f)
				{
					Debug.LogWarning((object)("Timed out waiting for clients to load level: " + levelToLoad + ". Disconnecting."));
					levelToLoad = null;
					timeWaiting = 0f;
					WaitingForLevelDownload = 0uL;
					LoadingScreen.Hide();
					// The cancel flag makes every client disconnect and return to the menu too.
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 230, -1, -1, 0uL, -1, true, 0uL, false, 0, byte.MaxValue);
					NetworkManager.Instance.Disconnect();
					if (!GameManager.InMenu)
					{
						GameManager.LoadMenu(true);
					}
				}
				else if ((bool)LoadingScreen.Instance)
				{
					// Shows a countdown for the last 10 seconds. For example, timeWaiting 28
					// leaves 7 seconds, so the bar is 1 - 0.7 = 0.3 with no text; at 31, 4 seconds
					// remain and the text reads "Timing out...".
					float num = 35f - timeWaiting;
					if (num < 10f)
					{
						LoadingScreen.ShowTimeout();
						LoadingScreen.SetTimeoutBar(1f - Mathf.Clamp01(num * 0.1f));
						if (num < 5f)
						{
							LoadingScreen.SetTimeoutText("Timing out...");
						}
						else
						{
							LoadingScreen.SetTimeoutText(string.Empty);
						}
					}
					else
					{
						LoadingScreen.HideTimeout();
					}
				}
				return;
			}
			// Every client has reported, so the host switches to the new packet ID, which should
			// now equal the newLevelID sent earlier.
			NetworkManager.SwapCurrentLevelPacketID();
			if (NetworkManager.CurrentLevelPacketID != newLevelID)
			{
				Debug.LogError((object)"NetworkManager.CurrentLevelPacketID != newLevelID ???");
			}
			TimeScaleManager.SetTimeScale(0.9f);
			TimeScaleManager.DesiredTimeScale = 1f;
			SteamNetworkManager.LeaveLobby();
			DifficultyManager.SetMode(true);
			GameManager.LoadLevel(levelToLoad, true, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);
			// Cleared once the load has started so this branch does not run again next frame.
			levelToLoad = null;
		}
		else
		{
			if (!NetworkManager.IsMultiplayerAndNotHost)
			{
				return;
			}
			// The client timer advances only while a load is pending.
			if (levelToLoad != null)
			{
				timeWaiting += Time.unscaledDeltaTime;
			}
			// Polls a pending download. DownloadedLevel is filled either by Steam or by
			// TransferUGCLevel writing the host's file, and either one triggers the load.
			if (WaitingForLevelDownload > 0)
			{
				if (JALVIRIOSteamUGC.DownloadedLevel != null)
				{
					Debug.Log((object)("Download Complete. Loading: " + JALVIRIOSteamUGC.DownloadedLevel.title));
					DifficultyManager.SetMode(true);
					LevelEditor.LoadingLevelName = JALVIRIOSteamUGC.DownloadedLevel.title;
					GameManager.LoadLevel(levelToLoad, false, -1, JALVIRIOSteamUGC.DownloadedLevel.publishedFileId.m_PublishedFileId);
					WaitingForLevelDownload = 0uL;
				}
				else if (JALVIRIOSteamUGC.DownloadedLevelStaging != null)
				{
					LoadingScreen.SetDownloadBar(1f);
				}
				else
				{
					// Retries the Steam download only when it is not already running, at most
					// three times. The third retry also sends the host a one-byte RFC 235 asking
					// for the file directly.
					if (NumDownloadReattempts < 3 && !JALVIRIOSteamUGC.IsItemDownloading(WaitingForLevelDownload))
					{
						JALVIRIOSteamUGC.DownloadLevel((PublishedFileId_t)WaitingForLevelDownload, true, false);
						NumDownloadReattempts++;
						if (NumDownloadReattempts == 3)
						{
							NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, 235, new byte[1]);
						}
					}
					LoadingScreen.SetDownloadBar(JALVIRIOSteamUGC.GetDownloadProgress(WaitingForLevelDownload));
				}
			}
			if (timeWaiting > 40f)
			{
				Debug.LogWarning((object)("Timed out waiting for host/clients to load level: " + levelToLoad + ". Disconnecting."));
				levelToLoad = null;
				timeWaiting = 0f;
				WaitingForLevelDownload = 0uL;
				LoadingScreen.Hide();
				NetworkManager.Instance.Disconnect();
				if (!GameManager.InMenu)
				{
					GameManager.LoadMenu(true);
				}
			}
			else if ((bool)LoadingScreen.Instance)
			{
				NetworkManager.MakeAllHandshakesCurrent();
				float num2 = 40f - timeWaiting;
				if (num2 < 10f)
				{
					LoadingScreen.ShowTimeout();
					LoadingScreen.SetTimeoutBar(1f - Mathf.Clamp01(num2 * 0.1f));
					if (num2 < 5f)
					{
						LoadingScreen.SetTimeoutText("Timing out...");
					}
					else
					{
						LoadingScreen.SetTimeoutText(string.Empty);
					}
				}
				else
				{
					LoadingScreen.HideTimeout();
				}
			}
		}
	}

	[RFC(231)]
	public void LevelWon()
	{
		// Guards against handling the win twice or handling it on an inactive object.
		if (GameManager.HasWon || !base.gameObject.activeInHierarchy)
		{
			return;
		}
		GameManager.HasWon = true;
		LevelProgression.Instance.StartWinRoutine();
		if (SteamManager.Initialized)
		{
			JALVIRIOSteamUGC.StopAllPlaytimeTracking();
		}
		string text = SceneManager.GetActiveScene().name;
		if (GameManager.IsUGC && LevelEditor.TestingLevel && (bool)LevelEditorPlay.Instance)
		{
			LevelEditorPlay.Instance.LevelWon();
		}
		if (NetworkManager.IsSinglePlayer && DifficultyManager.ChallengeMode)
		{
			// Best times are recorded only in single-player challenge mode.
			Stats.SetTimeStatForLevelIfImproved(PaintTheTownRed.LevelIndexFromSceneName(text), GameManager.LevelTimeInCombat);
		}
		string name = (NetworkManager.IsSinglePlayer ? "LevelWon" : "MPLevelWon");
		JALVIRIOAnalytics.LogUnityEvent(name, new Dictionary<string, object>
		{
			{
				"LevelName",
				text
			},
			{
				"GameTime",
				GameManager.LevelTimeInCombat
			}
		});
		JALVIRIOAnalytics.LogGoogleEvent(NetworkManager.IsSinglePlayer ? "LevelWon" : "MPLevelWon", text, (int)GameManager.LevelTimeInCombat);
	}

	[RFC(233)]
	private void BeginLevel(byte startingPosition)
	{
		PlayerStartPositions.SetToPosition(EntityManager.MainPlayer, startingPosition);
		EntityManager.MainPlayer.SendPositionAsTeleport();
		if (!GameManager.IsArena)
		{
			PTTRPlayer.CanControl = true;
		}
		LoadingScreen.Hide();
		TimeScaleManager.SetTimeScale(1f);
		levelToLoad = null;
		Debug.Log((object)"Received Begin Level");
	}

	[RFC(230)]
	private void LoadLevelCommand(int scenarioID, int arenaID, ulong otherID, int playMode, bool cancel, ulong playerID, bool hostLoadComplete, int levelID, byte startPositionIndex)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (playerID >= 0)
			{
				ClientLoadedLevel(playerID);
				// Each client report grants the host three more seconds before timing out.
				timeWaiting -= 3f;
			}
			else
			{
				Debug.LogError((object)"LoadLevelCommand received packet without playerID");
			}
		}
		else
		{
			if (!NetworkManager.IsMultiplayerAndNotHost)
			{
				return;
			}
			// 255 means no slot was sent, so the current start position is kept.
			if (startPositionIndex < byte.MaxValue)
			{
				PlayerStartPositions.StartPositionIndex = startPositionIndex;
			}
			Debug.Log((object)"Received LoadLevel from host");
			NetworkManager.CurrentLevelPacketID = (uint)levelID;
			if (cancel)
			{
				Debug.Log((object)"Host sent level load cancel. Disconnecting.");
				levelToLoad = null;
				NetworkManager.Instance.Disconnect();
				LoadingScreen.Hide();
				TimeScaleManager.SetTimeScale(1f);
				if (!GameManager.InMenu)
				{
					GameManager.LoadMenu(true);
				}
			}
			else if (hostLoadComplete)
			{
				Debug.Log((object)"Host load complete");
				NetworkManager.MakeAllHandshakesCurrent();
				timeWaiting = 0f;
			}
			else
			{
				WaitingForLevelDownload = 0uL;
				bool flag = true;
				if (scenarioID >= 0)
				{
					levelToLoad = PaintTheTownRed.GetLevelName(scenarioID, playMode);
				}
				else if (arenaID >= 0)
				{
					levelToLoad = "Arena";
					DifficultyManager.SetMode(true);
					Arena.CurrentFightIndex = 0;
					if (arenaID < 0)
					{
						arenaID = 0;
					}
					Arena.CurrentChallenge = GameManager.GetChallenge(arenaID);
				}
				else if (otherID > 0)
				{
					levelToLoad = "LevelEditorPlay";
					// When the level is not installed and subscribed, the client starts the Steam
					// download and at once also asks the host for the file; whichever arrives
					// first is used.
					JALVIRIOSteamUGC.UGCInstalled uGCInstalled = JALVIRIOSteamUGC.GetUGCInstalled(new PublishedFileId_t(otherID));
					if (uGCInstalled == null || !uGCInstalled.isSubscribed)
					{
						WaitingForLevelDownload = otherID;
						NumDownloadReattempts = 0;
						JALVIRIOSteamUGC.DownloadLevel(new PublishedFileId_t(otherID), true, true);
						NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, 235, new byte[1]);
					}
				}
				else
				{
					Debug.LogError((object)"No level ID sent to LoadLevelCommand");
					flag = false;
					levelToLoad = null;
					NetworkManager.Instance.Disconnect();
					LoadingScreen.Hide();
					TimeScaleManager.SetTimeScale(1f);
					if (!GameManager.InMenu)
					{
						GameManager.LoadMenu(true);
					}
				}
				// The flag is false only when no level ID came with the order, after the
				// disconnect above.
				if (flag)
				{
					if (WaitingForLevelDownload > 0)
					{
						Debug.Log((object)"Waiting for level download...");
						LoadingScreen.Show();
						LoadingScreen.Download();
					}
					else
					{
						Debug.Log((object)("Load: " + levelToLoad));
						DifficultyManager.SetMode(true);
						GameManager.LoadLevel(levelToLoad, false, arenaID, otherID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the first entry with a matching ID. An unknown ID leaves the list unchanged, and the
	/// logged count is then the full list size.
	/// </summary>
	private void ClientLoadedLevel(ulong playerID)
	{
		int count = waitingOnPlayers.Count;
		for (int i = 0; i < count; i++)
		{
			if (waitingOnPlayers[i].playerID == playerID)
			{
				waitingOnPlayers.RemoveAt(i);
				count--;
				break;
			}
		}
		Debug.Log((object)("ClientLoadedLevel " + playerID + ". Remaining count: " + count));
	}

	/// <summary>
	/// Lets the host stop waiting for a player who leaves in the middle of a load.
	/// </summary>
	public void RemoveWaitingPlayer(NetworkManager.NetPlayer netPlayer)
	{
		if (waitingOnPlayers.Contains(netPlayer))
		{
			waitingOnPlayers.Remove(netPlayer);
			Debug.Log((object)("RemoveWaitingPlayer. Remaining count: " + waitingOnPlayers.Count));
		}
	}

	public void MatchInfoSync()
	{
		// Counts outside 0 to 499 are sent as -1. Receivers ignore that and keep their own
		// remaining count, while the total is still sent.
		if (LevelProgression.EnemiesRemaining >= 0 && LevelProgression.EnemiesRemaining < 500)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 219, EntityManager.EveryoneIsAngry, (short)LevelProgression.EnemiesRemaining, (ushort)LevelProgression.TotalEnemies);
		}
		else
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 219, EntityManager.EveryoneIsAngry, (short)(-1), (ushort)LevelProgression.TotalEnemies);
		}
	}

	[RFC(219)]
	public void DoEntityManagerSync(bool everyoneIsAngry, short enemiesRemaining, ushort totalEnemies)
	{
		EntityManager.SetEveryoneIsAngryForClient(everyoneIsAngry);
		if (enemiesRemaining >= 0)
		{
			LevelProgression.SetClientEnemiesRemaining(enemiesRemaining, totalEnemies);
		}
	}

	[RFC(235)]
	public void TransferUGCLevel(byte[] compressedLevelBytes)
	{
		// On the host, an incoming RFC 235 is a request and its payload is ignored. On a client,
		// the payload is the level file itself.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (NetworkManager.Instance.CurrentPacketSender.implementationObject == null)
			{
				return;
			}
			if (!clientLevelTransfers.Contains(NetworkManager.Instance.CurrentPacketSender))
			{
				if (LevelEditor.LevelFileToPlay != null && File.Exists(LevelEditor.LevelFileToPlay))
				{
					byte[] array = File.ReadAllBytes(LevelEditor.LevelFileToPlay);
					// Files of 131072 bytes or more are refused. Each client gets the file at most
					// once per load, and each transfer grants the host 10 more seconds.
					if (array.Length < 131072)
					{
						clientLevelTransfers.Add(NetworkManager.Instance.CurrentPacketSender);
						timeWaiting -= 10f;
						Debug.Log((object)("Transferring UGC level to client: " + LevelEditor.LoadingLevelName));
						NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Specific, false, NetworkManager.Instance.CurrentPacketSender.implementationObject, tnObject, 235, array);
					}
					else
					{
						Debug.LogError((object)("Could not send level bytes to client. Level file is too large: " + array.Length + " bytes"));
					}
				}
				else
				{
					Debug.LogError((object)"Could not send level bytes to client. Could not find level file");
				}
			}
			else
			{
				Debug.LogError((object)("Already sending level to requesting client " + NetworkManager.Instance.CurrentPacketSender.playerName));
			}
		}
		else
		{
			if (!NetworkManager.IsMultiplayerAndNotHost || WaitingForLevelDownload <= 0)
			{
				return;
			}
			// The host's file is used only when Steam has produced neither a staged nor a finished
			// download. It is written to a temp file and wrapped as DownloadedLevel so that
			// LateUpdate loads it on its next poll.
			if (JALVIRIOSteamUGC.DownloadedLevelStaging == null && JALVIRIOSteamUGC.DownloadedLevel == null)
			{
				JALVIRIOSteamUGC.DownloadedLevel = new JALVIRIOSteamUGC.UGCInstalled();
				JALVIRIOSteamUGC.DownloadedLevel.publishedFileId = (PublishedFileId_t)WaitingForLevelDownload;
				string text = Path.Combine(SaveManager.LocalTempFilesDirectory(), "TempLevelTransfer.lev");
				File.WriteAllBytes(text, compressedLevelBytes);
				JALVIRIOSteamUGC.DownloadedLevel.levelFile = text;
				JALVIRIOSteamUGC.DownloadedLevel.title = NetworkManager.CurrentServerLevelName;
				Debug.Log((object)"Received level transfer from host and now loading it");
			}
			else
			{
				Debug.Log((object)"Received level transfer from host but we already got it from Steam");
			}
		}
	}
}
