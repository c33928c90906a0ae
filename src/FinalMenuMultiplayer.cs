/*
 * Runs the coop lobby screen around a Steam lobby. Each Update frame shows or hides groups of UI
 * objects to match the network state, refreshes button labels, then branches on that state. A
 * client mirrors the server's level, mode and player cap. A host pushes scroller changes to the
 * lobby, republishes its level choice through CheckServerDetailsChanged, and counts down an
 * auto-start when the lobby is full. When offline, the screen re-requests the server list every 15
 * seconds. The server and player lists are rebuilt by destroying the old entries and cloning a
 * hidden template down a column. The static Instance and MaxPlayers keep their values across
 * component instances.
 */
using System;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class FinalMenuMultiplayer : MonoBehaviour
{
    /// <summary>
    /// Vertical step between cloned server entries: entry i sits 75 units times i below the
    /// template.
    /// </summary>
    private const float serverListOffsetY = -75f;
    /// <summary>
    /// Vertical step between cloned player entries: entry i sits 40 units times i below the
    /// template.
    /// </summary>
    private const float ConnectedPlayerListOffsetY = -40f;
    /// <summary>
    /// Seconds between automatic server-list requests while not in a session.
    /// </summary>
    private const float RefreshServerFrequency = 15f;

    /// <summary>
    /// Seconds a full and fully connected lobby waits before the host starts the level
    /// automatically.
    /// </summary>
    private const float AutoStartFullMatchAfterTime = 40f;

    private static bool InCoopMode = false;

    /// <summary>
    /// Stored as object so it can be null. JoinServer casts any non-null value to CSteamID, so it
    /// must hold a boxed CSteamID.
    /// </summary>
    public static object JoinServerID = null;

    public GameObject[] connectedObjects;
    public GameObject[] connectedObjectsHost;
    public GameObject[] connectedObjectsHostWithPlayers;
    public GameObject[] connectedObjectsClient;
    public GameObject[] connectedObjectsNotFull;
    public GameObject[] disconnectedObjects;
    public GameObject[] disconnectedObjectsHost;
    public GameObject[] disconnectedObjectsClient;
    public TabMenu tabMenu;
    public FinalMenuTransition userLevelsForCoop;
    public FinalMenuAnyLevelSelect anyLevelSelect;

    public GameObject serverEntryTemplate;
    private GameObject[] serverEntryObjects;
    public Transform serverListScrollContent;

    public GameObject playerListEntryTemplate;
    private GameObject[] playerListEntryObjects;
    private int numPlayersInServer;

    public Text serverNameLabelText;
    public Text serverInfoServerName;
    public Text serverInfoPlayers;
    public Text serverInfoLevelName;
    public Text serverInfoGameMode;
    public FinalMenuTransition verifyShowingTransition;
    public CanvasGroup loadingScreenDependentGroup;
    public GameObject downloadFailHint;

    public ChallengeOption challengeDetailsInfo;

    public FinalMenuStandardButton backButton;
    public FinalMenuStandardButton findGameButton;
    public FinalMenuStandardButton refreshButton;

    public FinalMenuScrollerButton serverTypeScroller;
    public FinalMenuScrollerButton maxPlayersScroller;
    private JALVIRIOButton serverTypeScrollerJALVIRIOButton;
    private JALVIRIOButton maxPlayersScrollerJALVIRIOButton;

    /// <summary>
    /// Starts as an empty array rather than null, and a failed download resets it to empty again.
    /// </summary>
    public ServerInfo[] serverList = new ServerInfo[0];
    /// <summary>
    /// -100 makes the refresh condition in Update true on the first offline frame, because -100
    /// &lt; t - 15 holds for any non-negative time t.
    /// </summary>
    private float lastServerRefreshTime = -100.0f;

    private bool allPlayersConnected = false;
    private bool wasInMultiplayer = false;
    private float timeWithFullPlayerCount = 0f;
    public Image autoStartImage;

    /// <summary>
    /// Last visibility index sent to the lobby, so the lobby type is changed only when the scroller
    /// moves.
    /// </summary>
    private int previousServerVisibility;
    private bool inScenarioArea = false;
    private bool inArenaArea = false;

    /// <summary>
    /// Kept between 2 and 4 by Awake. The scroller index is MaxPlayers - 2, so 3 players maps to
    /// index 1.
    /// </summary>
    private static int MaxPlayers = 2;
    private static FinalMenuMultiplayer Instance;

    /// <summary>
    /// Starts as empty rather than null, so even a null server level name differs once and triggers
    /// the first client update.
    /// </summary>
    private string previousFrameServerLevelName = string.Empty;

    void Awake()
    {
        // The most recently awakened instance is the one IsShowing reports on.
        Instance = this;

        // The auto-start countdown always begins from zero for a new instance.
        timeWithFullPlayerCount = 0f;

        if (MaxPlayers < 2)
        {
            MaxPlayers = 2;
        }
        else if (MaxPlayers > 4)
        {
            MaxPlayers = 4;
        }

        // Restores the last chosen player cap into the scroller, for example MaxPlayers 4 becomes
        // index 2.
        maxPlayersScroller.Index = MaxPlayers - 2;

        serverInfoLevelName.text = string.Empty;
        serverInfoGameMode.text = string.Empty;
        challengeDetailsInfo.gameObject.SetActive(false);

        serverTypeScrollerJALVIRIOButton = serverTypeScroller.GetComponent<JALVIRIOButton>();
        maxPlayersScrollerJALVIRIOButton = maxPlayersScroller.GetComponent<JALVIRIOButton>();

        serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
    }

    void OnDisable()
    {
        // Drops the list callback so a server list that arrives later does not call GotServerList
        // on this disabled component.
        NetworkManager.ServerListCompleteCallback = null;
    }

    public static bool IsShowing()
    {
        if (Instance)
        {
            return Instance.verifyShowingTransition.Showing;
        }

        return false;
    }

    /// <summary>
    /// Countdown to the next subscribed-level poll. The first poll happens about one second after
    /// Steam is initialized.
    /// </summary>
    private float checkWorkshopTime = 1f;

    void Update()
    {
        // Each group compares activeSelf before calling SetActive, so the state changes only on
        // frames where the network state actually flips.
        for (int i = 0; i < connectedObjects.Length; ++i)
        {
            if (connectedObjects[i].activeSelf != NetworkManager.IsMultiplayer)
            {
                connectedObjects[i].SetActive(NetworkManager.IsMultiplayer);
            }
        }

        for (int i = 0; i < connectedObjectsClient.Length; ++i)
        {
            if (connectedObjectsClient[i].activeSelf != NetworkManager.IsMultiplayerAndNotHost)
            {
                connectedObjectsClient[i].SetActive(NetworkManager.IsMultiplayerAndNotHost);
            }
        }

        for (int i = 0; i < connectedObjectsHost.Length; ++i)
        {
            if (connectedObjectsHost[i].activeSelf != NetworkManager.IsMultiplayerAndHost)
            {
                connectedObjectsHost[i].SetActive(NetworkManager.IsMultiplayerAndHost);
            }
        }

        // Host-only controls that appear only when nothing is loading, at least one other player
        // is present, and every player has finished connecting.
        for (int i = 0; i < connectedObjectsHostWithPlayers.Length; ++i)
        {
            if (connectedObjectsHostWithPlayers[i].activeSelf !=
                (NetworkManager.IsMultiplayerAndHost &&
                 !NetSceneManager.Instance.IsLoading() &&
                 NetworkManager.Instance.numPlayers > 1 &&
                 NetworkManager.AllPlayersConnected))
            {
                connectedObjectsHostWithPlayers[i].SetActive(NetworkManager.IsMultiplayerAndHost &&
                                                             !NetSceneManager.Instance.IsLoading() &&
                                                             NetworkManager.Instance.numPlayers > 1 &&
                                                             NetworkManager.AllPlayersConnected);
            }
        }

        for (int i = 0; i < disconnectedObjects.Length; ++i)
        {
            if (disconnectedObjects[i].activeSelf != !NetworkManager.IsMultiplayer)
            {
                disconnectedObjects[i].SetActive(!NetworkManager.IsMultiplayer);
            }
        }

        // A client tests the count against a fixed limit of 4, while the host tests it against the
        // maximum stored for its own server.
        for (int i = 0; i < connectedObjectsNotFull.Length; ++i)
        {
            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                if (connectedObjectsNotFull[i].activeSelf !=
                    (NetworkManager.IsMultiplayer && !NetSceneManager.Instance.IsLoading() &&
                     NetworkManager.Instance.numPlayers < 4))
                {
                    connectedObjectsNotFull[i].SetActive(NetworkManager.IsMultiplayer &&
                                                         !NetSceneManager.Instance.IsLoading() &&
                                                         NetworkManager.Instance.numPlayers < 4);
                }
            }
            else
            {
                if (connectedObjectsNotFull[i].activeSelf !=
                    (NetworkManager.IsMultiplayer && !NetSceneManager.Instance.IsLoading() &&
                     NetworkManager.Instance.numPlayers < ServerListManager.thisServer.maxPlayers))
                {
                    connectedObjectsNotFull[i].SetActive(NetworkManager.IsMultiplayer &&
                                                         !NetSceneManager.Instance.IsLoading() &&
                                                         NetworkManager.Instance.numPlayers <
                                                         ServerListManager.thisServer.maxPlayers);
                }
            }
        }

        // Flips the group whenever the loading-screen state equals its interactable flag, so the
        // group ends up interactable exactly when no loading screen is showing. For example,
        // loading shown and interactable true makes it false.
        if (LoadingScreen.IsShowing() == loadingScreenDependentGroup.interactable)
        {
            loadingScreenDependentGroup.interactable = !loadingScreenDependentGroup.interactable;
            loadingScreenDependentGroup.blocksRaycasts = loadingScreenDependentGroup.interactable;
        }

        // While the coop user-level panel is open, Back only closes that panel, so the label stays
        // BACK even in a session.
        if (!NetworkManager.IsMultiplayer || userLevelsForCoop.Showing)
        {
            backButton.Label = "BACK";
        }
        else
        {
            backButton.Label = "DISCONNECT";
        }

        bool isUgcLevel = anyLevelSelect.IsUGCLevel();
        if (isUgcLevel != downloadFailHint.activeSelf)
        {
            downloadFailHint.SetActive(isUgcLevel);
        }

        if (NetworkManager.IsMultiplayer)
        {
            // Resets the server-name label on the first multiplayer frame after being offline.
            if (!wasInMultiplayer)
            {
                serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
            }

            CheckServerDetailsChanged();

            // An empty level label means the session info has not been filled yet. It is filled
            // once here and cleared again on the first offline frame. A host hides the level
            // label.
            if (string.IsNullOrEmpty(serverInfoLevelName.text))
            {
                var currentServerName = NetworkManager.GetServerData("serverName");
                serverInfoServerName.text = currentServerName == null ? string.Empty : currentServerName;
                serverInfoPlayers.text = NetworkManager.CurrentServerMaxPlayers.ToString();

                var currentLevelName = NetworkManager.CurrentServerLevelName;
                serverInfoLevelName.text = currentLevelName == null
                    ? string.Empty
                    : PaintTheTownRed.LevelNameForDisplay(currentLevelName, false,
                        NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);
                serverInfoLevelName.enabled = !NetworkManager.IsHost;
            }

            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                // Clients lose the first two tabs. They are restored for tab 0 only, once back
                // offline.
                tabMenu.tabObjects[0].SetActive(false);
                tabMenu.tabObjects[1].SetActive(false);

                // The level, game mode, challenge panel and player cap are recomputed only on
                // frames where the server's level name changes.
                if (NetworkManager.CurrentServerLevelName != previousFrameServerLevelName)
                {
                    previousFrameServerLevelName = NetworkManager.CurrentServerLevelName;
                    serverInfoLevelName.text = previousFrameServerLevelName == null
                        ? string.Empty
                        : PaintTheTownRed.LevelNameForDisplay(previousFrameServerLevelName, false,
                            NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);

                    // A non-negative level info means an arena, a positive UGC id means a
                    // player-made level, and anything else is a scenario. For example, -1 and 0
                    // give SCENARIO.
                    if (NetworkManager.CurrentServerLevelInfo >= 0)
                    {
                        serverInfoGameMode.text = "ARENA";
                    }
                    else if (NetworkManager.CurrentServerUGCLevelInfo > 0)
                    {
                        serverInfoGameMode.text = "PLAYER CREATED LEVEL";
                    }
                    else
                    {
                        serverInfoGameMode.text = "SCENARIO";
                    }

                    if (NetworkManager.CurrentServerLevelInfo >= 0)
                    {
                        challengeDetailsInfo.gameObject.SetActive(true);
                        challengeDetailsInfo.challenge = GameManager.GetChallenge(NetworkManager.CurrentServerLevelInfo);
                        challengeDetailsInfo.Setup();
                    }
                    else
                    {
                        challengeDetailsInfo.gameObject.SetActive(false);
                    }

                    serverInfoPlayers.text = NetworkManager.CurrentServerMaxPlayers.ToString();
                }
            }
            else if (NetworkManager.IsHost)
            {
                // Reads the cap from the scroller (index + 2) and pushes it to the stored server
                // info and the lobby member limit only when it changed.
                int oldMaxPlayers = MaxPlayers;
                MaxPlayers = maxPlayersScroller.index + 2;
                if (oldMaxPlayers != MaxPlayers)
                {
                    ServerListManager.thisServer.maxPlayers = (ushort) MaxPlayers;
                    SteamNetworkManager.SetLobbyMemberLimit(MaxPlayers);
                }

                if (previousServerVisibility != serverTypeScroller.index)
                {
                    previousServerVisibility = serverTypeScroller.index;
                    ServerListManager.thisServer.serverVisibility = (byte) serverTypeScroller.index;
                    SteamNetworkManager
                        .SetLobbyType(SteamNetworkManager.SteamLobbyTypeFromVisibility(ServerListManager.thisServer
                            .serverVisibility));
                }

                // The countdown runs only while the lobby is exactly full, every player is
                // connected, and no scene or loading screen is active.
                if (!NetSceneManager.Instance.IsLoading() && !LoadingScreen.IsShowing() &&
                    NetworkManager.AllPlayersConnected &&
                    NetworkManager.Instance.numPlayers == ServerListManager.thisServer.maxPlayers)
                {
                    if (!autoStartImage.gameObject.activeSelf)
                    {
                        autoStartImage.gameObject.SetActive(true);
                    }

                    // Remaining time before and after this frame's step. A warning fires only on
                    // the frame the remaining time crosses 10 or 5 seconds. For example, 10.02
                    // falling to 9.99 sends the 10-second notice once, both locally and over the
                    // network. The step uses scaled Time.deltaTime.
                    float oldTime = AutoStartFullMatchAfterTime - timeWithFullPlayerCount;
                    timeWithFullPlayerCount += Time.deltaTime;
                    float newTime = AutoStartFullMatchAfterTime - timeWithFullPlayerCount;

                    autoStartImage.fillAmount = Mathf.Clamp01(timeWithFullPlayerCount / AutoStartFullMatchAfterTime);
                    if (timeWithFullPlayerCount >= AutoStartFullMatchAfterTime)
                    {
                        // The timer is reset before starting, so the countdown begins again from
                        // zero if the lobby is still full afterwards. ButtonPlay does nothing
                        // while loading.
                        timeWithFullPlayerCount = 0f;
                        ButtonPlay();
                    }
                    else
                    {
                        if (oldTime > 10 && newTime <= 10)
                        {
                            NetChat.AddChatNotification("Auto-start in 10 seconds", Color.yellow);
                            NetworkManager.SendChatNotification("Auto-start in 10 seconds", Color.yellow);
                        }
                        if (oldTime > 5 && newTime <= 5)
                        {
                            NetChat.AddChatNotification("Auto-start in 5 seconds", Color.yellow);
                            NetworkManager.SendChatNotification("Auto-start in 5 seconds", Color.yellow);
                        }
                    }
                }
                else
                {
                    // Any frame that breaks the conditions restarts the full 40-second wait. The
                    // fill image is left as it is and is hidden only when offline.
                    timeWithFullPlayerCount = 0f;
                }

                // The server type and player cap are locked while the UGC panel is open. The
                // current interactable flag is checked so the state is set only on changes.
                if (anyLevelSelect.ugcPanelShowing && serverTypeScrollerJALVIRIOButton.interactable)
                {
                    serverTypeScrollerJALVIRIOButton.interactable = false;
                    maxPlayersScrollerJALVIRIOButton.interactable = false;
                }
                else if (!anyLevelSelect.ugcPanelShowing && !serverTypeScrollerJALVIRIOButton.interactable)
                {
                    serverTypeScrollerJALVIRIOButton.interactable = true;
                    maxPlayersScrollerJALVIRIOButton.interactable = true;
                }
            }
        }
        else
        {
            if (autoStartImage.gameObject.activeSelf)
            {
                autoStartImage.gameObject.SetActive(false);
            }

            timeWithFullPlayerCount = 0f;

            // First offline frame after a session: the server info shown for that session is
            // cleared.
            if (wasInMultiplayer)
            {
                backButton.Label = "BACK";
                serverInfoServerName.text = string.Empty;
                serverInfoLevelName.text = string.Empty;
                serverInfoPlayers.text = string.Empty;
            }

            if (ServerListManager.IsDownloadingList)
            {
                refreshButton.Label = "REFRESHING...";
            }
            else
            {
                refreshButton.Label = "REFRESH";

                // Requests a new list at most once every 15 real seconds, and only while no
                // download is in progress.
                if (lastServerRefreshTime < Time.realtimeSinceStartup - RefreshServerFrequency)
                {
                    ButtonRefresh();
                    lastServerRefreshTime = Time.realtimeSinceStartup;
                }
            }

            // Brings back tab 0, which a client session hides, when that tab is the selected one.
            if (tabMenu.currentTabIndex == 0 && !tabMenu.tabObjects[0].activeSelf)
            {
                tabMenu.tabObjects[0].SetActive(true);
            }
        }

        if (NetworkManager.Instance.IsTryingToConnect)
        {
            var dottyDot = "SEARCHING";
            // Cycles 1 to 3 dots once per real second. For example, 7.4 seconds gives 7 % 3 + 1 =
            // 2 dots, shown as "SEARCHING..".
            int numDots = ((int) Time.realtimeSinceStartup % 3) + 1;
            for (int i = 0; i < numDots; ++i)
            {
                dottyDot += ".";
            }

            findGameButton.Label = dottyDot;
        }
        else
        {
            findGameButton.Label = "QUICK JOIN";
        }

        if (SteamManager.Initialized)
        {
            checkWorkshopTime -= Time.deltaTime;

            if (checkWorkshopTime < 0f)
            {
                // Subscribed levels are polled every 7.5 seconds, or every 15 seconds while a
                // level is downloading.
                checkWorkshopTime = JALVIRIOSteamUGC.IsDownloadingLevel ? 15 : 7.5f;

                JALVIRIOSteamUGC.GetSubscribedLevels();
            }
        }

        if (NetworkManager.IsSinglePlayer)
        {
            numPlayersInServer = 0;
            ClearPlayerList();
        }
        else
        {
            // The player list is rebuilt when the player count changes or NetworkManager reports a
            // connection-state change, which covers players moving between states.
            if (NetworkManager.Instance.numPlayers != numPlayersInServer || NetworkManager.PlayerConnectionStateChange)
            {
                numPlayersInServer = NetworkManager.Instance.numPlayers;
                PopulatePlayerList();
            }
        }

        // Recorded last, so the next frame can detect the switch into or out of multiplayer.
        wasInMultiplayer = NetworkManager.IsMultiplayer;
    }

    private void JoinServer()
    {
        if (JoinServerID != null)
        {
            SteamNetworkManager.JoinLobby((CSteamID) JoinServerID);
        }
        else
        {
            Debug.LogError("Could not find with server id " + JoinServerID);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonQuickJoin()
    {
        // Ignored while a connection attempt is already running, so repeated presses start only
        // one search.
        if (!NetworkManager.Instance.IsTryingToConnect)
        {
            SteamNetworkManager.FindAndJoinClosestLobby();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonHost()
    {
        serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonHostPublic()
    {
        // Whitespace is trimmed from the label text before it is used as the server name.
        var serverName = serverNameLabelText.text.Trim();

        int levelInfo;
        ulong ugcLevelInfo;
        var levelName = LevelNameFromLevelSelect(out levelInfo, out ugcLevelInfo);

        // Recorded before the server starts, so Update does not immediately send the same
        // visibility to the lobby again.
        previousServerVisibility = serverTypeScroller.index;

        NetworkManager.Instance.StartServer((byte) serverTypeScroller.index,
            serverName, 1, levelName,
            (ushort) MaxPlayers,
            null, levelInfo, ugcLevelInfo);

        // After hosting, focus moves to the level-select mode scroller.
        InputSystem.SelectUIObject(anyLevelSelect.scrollerMode.gameObject);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonPlay()
    {
        if (!NetSceneManager.Instance.IsLoading() && !LoadingScreen.IsShowing())
        {
            anyLevelSelect.LoadLevel();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonBack()
    {
        // Back closes the coop user-level panel first. Without that panel open, it disconnects
        // from a session, or returns to the main menu when offline.
        if (userLevelsForCoop.Showing)
        {
            userLevelsForCoop.GetComponent<CanvasGroup>().alpha = 0f;
            userLevelsForCoop.GetComponent<CanvasGroup>().interactable = false;
            userLevelsForCoop.GetComponent<CanvasGroup>().blocksRaycasts = false;
            userLevelsForCoop.TransitionOff();
        }
        else
        {
            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.Disconnect();
            }
            else
            {
                // Searches the scene for the main menu on every press.
                FindObjectOfType<FinalMenuMainMenu>().Show();
            }
        }
    }

    private string LevelNameFromLevelSelect(out int arenaId, out ulong ugcId)
    {
        arenaId = -1;
        ugcId = 0;

        return anyLevelSelect.GetLevelName(out arenaId, out ugcId);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonRefresh()
    {
        // Only requests a list when not connected and no download is running. The callback is
        // registered before FindLobbies so the results reach GotServerList. Without Steam
        // initialized, the callback is registered but no request is made.
        if (!NetworkManager.Instance.IsConnected && !ServerListManager.IsDownloadingList)
        {
            NetworkManager.ServerListCompleteCallback = GotServerList;

            if (SteamManager.Initialized)
            {
                SteamNetworkManager.FindLobbies();
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonInvite()
    {
        SteamNetworkManager.ShowInviteDialog();
    }

    public void ButtonJoinServer()
    {
        JoinServer();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonDisconnect()
    {
        Debug.Log("ButtonDisconnect");

        NetworkManager.Instance.Disconnect();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonCancel()
    {
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void GotServerList(bool success, ServerInfo[] servers)
    {
        // On failure the stored list is replaced with an empty array.
        if (!success)
        {
            Debug.LogError("Failed to retrieve server list");
            serverList = new ServerInfo[0];
        }
        else
        {
            serverList = servers;
            PopulateServerList();
        }
    }

    private void ClearServerList()
    {
        if (serverEntryObjects != null)
        {
            for (int i = 0; i < serverEntryObjects.Length; ++i)
            {
                Destroy(serverEntryObjects[i]);
            }
        }

        // Shrink the container back to smaller than its original (container gets added to by 40 for each new item)
        Vector2 sizeDelta = serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
        sizeDelta.y = 20.0f;
        serverListScrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;

        // Setting the array to null means a second clear, or a Populate, has nothing left to
        // destroy.
        serverEntryObjects = null;
    }

    private void PopulateServerList()
    {
        // The list is always rebuilt from scratch, so entries never accumulate across refreshes.
        ClearServerList();

        if (serverList != null)
        {
            int n = serverList.Length;
            serverEntryObjects = new GameObject[n];

            for (int i = 0; i < n; ++i)
            {
                var templateRectTransform = serverEntryTemplate.GetComponent<RectTransform>();

                // Clones start from the template, are activated, and are parented next to the
                // template, with its size, orientation and scale copied.
                serverEntryObjects[i] = Instantiate(serverEntryTemplate);
                var go = serverEntryObjects[i];
                var rect = serverEntryObjects[i].GetComponent<RectTransform>();

                go.SetActive(true);
                rect.SetParent(templateRectTransform.parent);

                var pos = templateRectTransform.anchoredPosition;
                pos.y += serverListOffsetY * i;
                rect.anchoredPosition = pos;

                rect.sizeDelta = templateRectTransform.sizeDelta;
                rect.right = templateRectTransform.right;
                rect.localScale = templateRectTransform.localScale;

                var serverEntryUI = serverEntryObjects[i].GetComponent<FinalMenuServerEntryUI>();

                var extraInfo = serverList[i].serverName;
                var specialHintText = string.Empty;

                // Servers on a different runtime version show a version hint and are passed as not
                // joinable in the last argument.
                if (serverList[i].version != PaintTheTownRed.RuntimeVersion)
                {
                    specialHintText = "Wrong Version (" + serverList[i].version + ")";
                }

                serverEntryUI.Set(extraInfo, specialHintText, serverList[i].levelName, serverList[i].numPlayers,
                    serverList[i].maxPlayers, serverList[i].ping, serverList[i].data, this,
                    serverList[i].version == PaintTheTownRed.RuntimeVersion);
            }

            Vector2 sizeDelta = serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
            // Content height is 40 per entry plus 20. For example, 3 servers give 140.
            sizeDelta.y = n * 40.0f + 20.0f;
            serverListScrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }
    }

    private void ClearPlayerList()
    {
        if (playerListEntryObjects != null)
        {
            for (int i = 0; i < playerListEntryObjects.Length; ++i)
            {
                Destroy(playerListEntryObjects[i]);
            }
        }

        playerListEntryObjects = null;
    }

    private void PopulatePlayerList()
    {
        ClearPlayerList();

        // Recomputed on each rebuild: starts true and becomes false if any listed player is not in
        // the Connected state.
        allPlayersConnected = true;

        int n = NetworkManager.Instance.numPlayers;

        if (n > 0)
        {
            playerListEntryObjects = new GameObject[n];

            for (int i = 0; i < n; ++i)
            {
                // Reads the first numPlayers entries of connectedPlayers, so that list must hold
                // at least that many.
                var connectedPlayer = NetworkManager.Instance.connectedPlayers[i];

                var templateRectTransform = playerListEntryTemplate.GetComponent<RectTransform>();

                playerListEntryObjects[i] = Instantiate(playerListEntryTemplate);
                var go = playerListEntryObjects[i];
                var rect = playerListEntryObjects[i].GetComponent<RectTransform>();

                go.SetActive(true);
                rect.SetParent(templateRectTransform.parent);

                var pos = templateRectTransform.anchoredPosition;
                pos.y += ConnectedPlayerListOffsetY * i;
                rect.anchoredPosition = pos;

                rect.sizeDelta = templateRectTransform.sizeDelta;
                rect.right = templateRectTransform.right;
                rect.localScale = templateRectTransform.localScale;

                var connectedPlayerUI = playerListEntryObjects[i].GetComponent<ConnectedPlayerEntryUI>();
                // The second argument flags a player who is still connecting.
                connectedPlayerUI.Set(connectedPlayer.playerName, connectedPlayer.state != NetworkManager.NetPlayer.State.Connected);
                if (connectedPlayer.state != NetworkManager.NetPlayer.State.Connected)
                {
                    allPlayersConnected = false;
                }
            }
        }
    }

    /// <summary>
    /// Called every multiplayer frame from Update, but acts only for the host. It compares the
    /// level-select choice with the published server info and, on any difference in arena id, UGC
    /// id or name, stores the new values, sets the current arena challenge and sends the session
    /// info to clients.
    /// </summary>
    public void CheckServerDetailsChanged()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            int arenaId;
            ulong ugcId;
            var levelName = LevelNameFromLevelSelect(out arenaId, out ugcId);
            if (arenaId != ServerListManager.thisServer.levelInfo || ugcId != ServerListManager.thisServer.ugcLevelInfo || ServerListManager.thisServer.levelName != levelName)
            {
                Debug.Log("DIF!  : "
                          + ServerListManager.thisServer.levelName + "=" + levelName + " : "
                          + ServerListManager.thisServer.levelInfo + "=" + arenaId + " : "
                          + ServerListManager.thisServer.ugcLevelInfo + "=" + ugcId);

                ServerListManager.thisServer.levelName = levelName;
                ServerListManager.thisServer.levelInfo = arenaId;
                ServerListManager.thisServer.ugcLevelInfo = ugcId;

                // The arena challenge follows the selected arena id, including when that id is the
                // default -1 from a non-arena choice.
                Arena.CurrentChallenge = GameManager.GetChallenge(arenaId);

                NetworkManager.SendSessionInfo();
            }
        }
    }
}
