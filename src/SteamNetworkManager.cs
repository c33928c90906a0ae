/*
 * Runs multiplayer over Steam: Steam lobbies handle hosting, finding and joining games, and Steam
 * peer-to-peer packets carry game messages between lobby members. Hosting creates a lobby, and
 * joining sends a join request. Either way, the lobby-enter callback calls SuccessfulLobbyEnter,
 * which sets the connection flags, builds a NetPlayer for each member and starts a background
 * thread that polls for packets. That thread queues packets under a lock, and Update drains the
 * queue on the main thread through ProcessPackets and ProcessPacket, which dispatch to object
 * functions. Connection state lives in static flags shared by every instance, and Disconnect
 * resets them and bumps a counter that stops the receive thread.
 */
using Beebyte.Obfuscator;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using TNet;
using UnityEngine;

public class SteamNetworkManager : NetworkManager
{
    /// <summary>
    /// Holds one received packet while it waits between the receive thread and the main thread: the
    /// raw bytes, the Steam ID of the sender, and the temp byte, which ProcessPacket receives
    /// unchanged.
    /// </summary>
    private class SteamP2PPacket
    {
        public byte temp;

        public byte[] data;

        public CSteamID sender;

        public SteamP2PPacket(byte temp, byte[] data, CSteamID sender)
        {
            this.temp = temp;
            this.data = data;
            this.sender = sender;
        }
    }

    /// <summary>
    /// Used throughout as the "no lobby" sentinel: CurrentLobbyID equals NullID whenever we are not
    /// in a lobby, and the lobby data getters return null or -1 in that case.
    /// </summary>
    public static CSteamID NullID = CSteamID.Nil;

    /// <summary>
    /// Set by Init when the process starts with a "+connect_lobby &lt;id&gt;" argument.
    /// </summary>
    public static CSteamID CommandLineLobbyId = CSteamID.Nil;

    private static bool SteamGameConnected = false;

    /// <summary>
    /// True from HostGame or FindAndJoinClosestLobby until a lobby entry succeeds, fails, or a
    /// lobby search finds nothing. IsTryingToConnect reads it together with SteamGameConnected.
    /// </summary>
    private static bool SteamGameJoining = false;

    /// <summary>
    /// When set, OnLobbyMatchList joins a suitable lobby instead of publishing a server list. It is
    /// cleared at the end of every match-list result.
    /// </summary>
    private static bool SteamGameJoinClosest = false;

    private static bool SteamIsHost = false;

    /// <summary>
    /// Tells SuccessfulLobbyEnter that the lobby just entered is one we created. That call then
    /// marks us host and writes the lobby data keys, and it clears this flag on every entry.
    /// </summary>
    private static bool CreatingServer = false;

    /// <summary>
    /// Guards ProcessServerListForCallback so that a second match-list result cannot start an
    /// overlapping coroutine while one is still waiting on lobby data.
    /// </summary>
    private static bool ProcessingServerList = false;

    /// <summary>
    /// The last lobby list handed to ProcessServerListForCallback. OnLobbyDataUpdate fills its
    /// entries in place as lobby data arrives, and the coroutine polls them.
    /// </summary>
    private static ServerInfo[] CurrentServerInfos = new ServerInfo[0];

    private static CSteamID CurrentLobbyID = CSteamID.Nil;

    public static CSteamID GameHostSteamID = CSteamID.Nil;

    public const string ServerDataKeyServerName = "serverName";

    private const string ServerDataKeyLevelName = "levelName";

    public const string ServerDataKeyLevelInfo = "levelInfo";

    private const string ServerDataKeyUGCLevelInfo = "ugcLevelInfo";

    private const string ServerDataKeyVersion = "version";

    private const string ServerDataKeyJoinable = "joinable";

    /// <summary>
    /// Generation counter. SuccessfulLobbyEnter and Disconnect each increment it, and a receive
    /// thread stops as soon as the value it captured at start no longer matches.
    /// </summary>
    private static int numGamesConnectedTo = 0;

    /// <summary>
    /// Written by the receive thread on start and on every poll pass, so it records when that
    /// thread last ran.
    /// </summary>
    private static long PacketReceiveThreadLastLoopTick = 0L;

    /// <summary>
    /// Shared between the receive thread, which enqueues, and the main thread, which drains. Every
    /// access locks on the queue itself.
    /// </summary>
    private Queue<SteamP2PPacket> packetQueue = new Queue<SteamP2PPacket>();

    /// <summary>
    /// Lobby IDs recorded on each lobby-enter callback. Both OnLobbyEnter overloads can add the
    /// same ID for one join, so duplicates are possible. LeaveLobby leaves and removes every
    /// remaining entry.
    /// </summary>
    private static List<ulong> LobbiesConnectedTo = new List<ulong>(10);

    protected Steamworks.Callback<P2PSessionRequest_t> m_P2PSessionRequest;

    protected Steamworks.Callback<P2PSessionConnectFail_t> m_P2PSessionConnectFail;

    protected Steamworks.Callback<Steamworks.SocketStatusCallback_t> m_SocketStatusCallback_t;

    protected static Steamworks.Callback<LobbyInvite_t> m_LobbyInvite;

    protected static Steamworks.Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;

    protected static Steamworks.Callback<LobbyEnter_t> m_LobbyEnter;

    protected static Steamworks.Callback<LobbyDataUpdate_t> m_LobbyDataUpdate;

    protected static Steamworks.Callback<LobbyChatUpdate_t> m_LobbyChatUpdate;

    protected static Steamworks.Callback<LobbyChatMsg_t> m_LobbyChatMsg;

    protected static Steamworks.Callback<LobbyGameCreated_t> m_LobbyGameCreated;

    protected static Steamworks.Callback<LobbyKicked_t> m_LobbyKicked;

    /// <summary>
    /// Call results are bound to one specific API call handle through Set. They differ from the
    /// Callback fields above, which receive every broadcast of their type.
    /// </summary>
    private static Steamworks.CallResult<LobbyEnter_t> OnLobbyEnterCallResult;

    private static Steamworks.CallResult<LobbyMatchList_t> OnLobbyMatchListCallResult;

    private static Steamworks.CallResult<LobbyCreated_t> OnLobbyCreatedCallResult;

    /// <summary>
    /// Stays at its default until PostSteamConnectionInit sees the user logged on. OnLobbyInvite
    /// and OnLobbyMatchList compare game IDs against it, so results before then match nothing.
    /// </summary>
    private CGameID m_GameID;

    private float realtimeSinceStartup;

    /// <summary>
    /// Created and started only by SuccessfulLobbyEnter. Disconnect joins it and clears it.
    /// </summary>
    private Thread packetReceiveThread;

    /// <summary>
    /// True while CurrentLobbyID holds a real lobby, which SuccessfulLobbyEnter sets and LeaveLobby
    /// or a failed entry clears.
    /// </summary>
    public static bool IsInLobby
    {
        get
        {
            return CurrentLobbyID != NullID;
        }
    }

    protected override bool InternalIsMultiplayerAndHost
    {
        get
        {
            return SteamGameConnected && SteamIsHost;
        }
    }

    protected override bool InternalIsMultiplayerAndNotHost
    {
        get
        {
            return SteamGameConnected && !SteamIsHost;
        }
    }

    protected override bool InternalIsHost
    {
        get
        {
            return SteamIsHost;
        }
    }

    public override bool IsConnected
    {
        get
        {
            return SteamGameConnected;
        }
    }

    /// <summary>
    /// True only in the window between starting a host or join and the lobby entry completing,
    /// because SuccessfulLobbyEnter sets connected and clears joining together.
    /// </summary>
    public override bool IsTryingToConnect
    {
        get
        {
            return !SteamGameConnected && SteamGameJoining;
        }
    }

    public override bool IsJoiningChannel
    {
        get
        {
            return SteamGameJoining;
        }
    }

    public override bool IsInChannel
    {
        get
        {
            return IsConnected;
        }
    }

    /// <summary>
    /// Returns null unless Steam is initialized and we are connected. Otherwise the key is read
    /// from the current lobby's metadata, which the host writes in SuccessfulLobbyEnter and
    /// SetServerData.
    /// </summary>
    protected override string GetServerDataInternal(string key)
    {
        string result = null;
        if (SteamManager.Initialized && IsConnected)
        {
            result = GetLobbyData(key);
        }
        return result;
    }

    /// <summary>
    /// Registers the remote-call tables and creates every Steam callback and call result. Creating
    /// a Steamworks.Callback registers its handler, so lobby and P2P events are only seen after
    /// this runs.
    /// </summary>
    protected override void Init()
    {
        NetObjectManager.AddRCCs(typeof(NetObjectManager));
        NetObjectManager.AddRCCs(typeof(EntityManager));
        NetObjectManager.AddRCCs(typeof(NetworkManager));
        m_P2PSessionRequest = new Steamworks.Callback<P2PSessionRequest_t>(OnP2PSessionRequest);
        m_P2PSessionConnectFail = new Steamworks.Callback<P2PSessionConnectFail_t>(OnP2PSessionConnectFail);
        m_SocketStatusCallback_t = new Steamworks.Callback<Steamworks.SocketStatusCallback_t>(OnSocketStatusCallback);
        m_LobbyInvite = new Steamworks.Callback<LobbyInvite_t>(OnLobbyInvite);
        m_GameLobbyJoinRequested = new Steamworks.Callback<GameLobbyJoinRequested_t>(OnGameLobbyJoinRequested);
        m_LobbyEnter = new Steamworks.Callback<LobbyEnter_t>(OnLobbyEnter);
        m_LobbyDataUpdate = new Steamworks.Callback<LobbyDataUpdate_t>(OnLobbyDataUpdate);
        m_LobbyChatUpdate = new Steamworks.Callback<LobbyChatUpdate_t>(OnLobbyChatUpdate);
        m_LobbyChatMsg = new Steamworks.Callback<LobbyChatMsg_t>(OnLobbyChatMsg);
        m_LobbyGameCreated = new Steamworks.Callback<LobbyGameCreated_t>(OnLobbyGameCreated);
        m_LobbyKicked = new Steamworks.Callback<LobbyKicked_t>(OnLobbyKicked);
        OnLobbyEnterCallResult = Steamworks.CallResult<LobbyEnter_t>.Create(OnLobbyEnter);
        OnLobbyMatchListCallResult = Steamworks.CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);
        OnLobbyCreatedCallResult = Steamworks.CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        // Scans the launch arguments for "+connect_lobby" followed by a value. The i + 1 < num
        // check ignores the flag when it is the last argument, and the first match wins. A value
        // that is not a plain unsigned number makes Convert.ToUInt64 throw.
        string text = null;
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        int num = commandLineArgs.Length;
        for (int i = 0; i < num; i++)
        {
            if (commandLineArgs[i] == "+connect_lobby" && i + 1 < num)
            {
                text = commandLineArgs[i + 1];
                break;
            }
        }
        if (!string.IsNullOrEmpty(text))
        {
            CommandLineLobbyId = new CSteamID(Convert.ToUInt64(text));
            Debug.Log("Launched from Steam Invite. Will attempt to auto join game or party.");
        }
        // The app ID is only available once Steam is up and logged on, so it is read from a
        // coroutine rather than here.
        StartCoroutine(PostSteamConnectionInit());
    }

    /// <summary>
    /// Yields one frame at a time until Steam is initialized and the user is logged on, then caches
    /// the game ID used to filter invites and friends' lobbies.
    /// </summary>
    private IEnumerator PostSteamConnectionInit()
    {
        while (!SteamManager.Initialized || !SteamUser.BLoggedOn())
        {
            yield return null;
        }
        m_GameID = new CGameID(SteamUtils.GetAppID());
    }

    protected override void PreStartCheck()
    {
    }

    /// <summary>
    /// Disconnect is only called when a lobby is active and the game is connected. Disconnect
    /// itself leaves the lobby, so the following LeaveLobby then finds no current lobby and only
    /// drains LobbiesConnectedTo.
    /// </summary>
    protected override void CleanUp()
    {
        Debug.Log("SteamNetworkManager.CleanUp");
        if (CurrentLobbyID != NullID)
        {
            if (SteamGameConnected)
            {
                Disconnect();
            }
            LeaveLobby();
        }
        SteamGameConnected = false;
        NetworkManager.NetConnected = false;
    }

    public override void SetLocalPlayerName(string playerName)
    {
    }

    /// <summary>
    /// Runs once per frame. It sends pings when more than PingFrequencyMS has passed since the last
    /// one, then processes every packet the receive thread queued since the previous frame.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        realtimeSinceStartup = Time.realtimeSinceStartup;
        if (NetworkManager.CurrentMS - NetworkManager.LastPingMS > NetworkManager.PingFrequencyMS)
        {
            NetworkManager.SendPings();
        }
        ProcessPackets();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    /// <summary>
    /// Accepts a peer-to-peer session only from someone in the current lobby or with a player ID
    /// already known as valid. A NetPlayer is created and announced first if none exists. Other
    /// requests are logged and left unaccepted.
    /// </summary>
    private void OnP2PSessionRequest(P2PSessionRequest_t pCallback)
    {
        Debug.Log("[" + 1202 + " - P2PSessionRequest] - " + pCallback.m_steamIDRemote);
        CSteamID m_steamIDRemote = pCallback.m_steamIDRemote;
        if (IsInLobbyWith(m_steamIDRemote) || NetworkManager.IsPlayerIDValid(m_steamIDRemote.m_SteamID))
        {
            string username = SteamManager.GetUsername(m_steamIDRemote);
            Debug.Log("OnP2PSessionRequest from: " + username);
            NetPlayer netPlayer = SteamPlayerToPlayer(m_steamIDRemote);
            if (netPlayer == null)
            {
                netPlayer = CreatePlayerFromSteamPlayer(m_steamIDRemote);
                netPlayer.state = NetPlayer.State.Connected;
                NewPlayerJoined(netPlayer);
            }
            bool steamIDRemote = SteamNetworking.AcceptP2PSessionWithUser(m_steamIDRemote);
            print("SteamNetworking.AcceptP2PSessionWithUser(" + m_steamIDRemote + ") - " + steamIDRemote);
        }
        else
        {
            Debug.LogWarning("Unexpected session request from " + m_steamIDRemote);
        }
    }

    private void OnP2PSessionConnectFail(P2PSessionConnectFail_t pCallback)
    {
        Debug.Log("[" + 1203 + " - P2PSessionConnectFail] - " + pCallback.m_steamIDRemote + " -- " + pCallback.m_eP2PSessionError);
    }

    private void OnSocketStatusCallback(SocketStatusCallback_t pCallback)
    {
        Debug.Log("[" + 1201 + " - SocketStatusCallback] - " + pCallback.m_hSocket + " -- " + pCallback.m_hListenSocket + " -- " + pCallback.m_steamIDRemote + " -- " + pCallback.m_eSNetSocketState);
    }

    /// <summary>
    /// Copies the queue into an array and clears it while holding the lock, then processes the copy
    /// outside it. The receive thread can keep enqueuing while packet handlers run, and packets
    /// arriving during processing wait for the next frame.
    /// </summary>
    protected void ProcessPackets()
    {
        SteamP2PPacket[] array = null;
        lock (packetQueue)
        {
            array = new SteamP2PPacket[packetQueue.Count];
            packetQueue.CopyTo(array, 0);
            packetQueue.Clear();
        }
        int num = array.Length;
        for (int i = 0; i < num; i++)
        {
            SteamP2PPacket steamP2PPacket = array[i];
            ProcessPacket(steamP2PPacket.temp, steamP2PPacket.data, steamP2PPacket.sender);
        }
    }

    /// <summary>
    /// Background loop started by SuccessfulLobbyEnter. It reads every available Steam P2P packet
    /// into a fresh buffer of the reported size and queues it for the main thread. It stops when
    /// SteamGameConnected turns false or numGamesConnectedTo moves on, so an older thread ends once
    /// a newer session begins.
    /// </summary>
    private void ReceivePacketsThread()
    {
        int gameNumber = numGamesConnectedTo;
        PacketReceiveThreadLastLoopTick = DateTime.Now.Ticks;
        // Because of this initial half-second pause, Disconnect's Join can block for up to about
        // 500 ms if it runs right after a session starts.
        Thread.Sleep(500);
        while (SteamGameConnected)
        {
            if (gameNumber != numGamesConnectedTo)
            {
                break;
            }
            PacketReceiveThreadLastLoopTick = DateTime.Now.Ticks;
            uint pcubMsgSize = 0u;
            // Drains every packet that is ready before sleeping one millisecond, so bursts are
            // read in one pass rather than one per millisecond. A failed read is skipped and the
            // loop asks again.
            while (SteamGameConnected && SteamNetworking.IsP2PPacketAvailable(out pcubMsgSize))
            {
                byte[] array = new byte[pcubMsgSize];
                uint pcubMsgSize2;
                CSteamID psteamIDRemote;
                if (SteamNetworking.ReadP2PPacket(array, pcubMsgSize, out pcubMsgSize2, out psteamIDRemote))
                {
                    AddPacketForProcessing(0, array, psteamIDRemote);
                }
            }
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Waits 75 ms before queuing the packet. The object parameter matches the signature a
    /// parameterized Thread start needs, and the argument must be a SteamP2PPacket.
    /// </summary>
    private void AddPacketForProcessingLagged(object packetInfoObject)
    {
        Thread.Sleep(75);
        SteamP2PPacket item = (SteamP2PPacket)packetInfoObject;
        lock (packetQueue)
        {
            packetQueue.Enqueue(item);
        }
    }

    private void AddPacketForProcessing(byte temp, byte[] message, CSteamID senderID)
    {
        SteamP2PPacket item = new SteamP2PPacket(temp, message, senderID);
        lock (packetQueue)
        {
            packetQueue.Enqueue(item);
        }
    }

    /// <summary>
    /// Records the requested server settings as thisServer, with one player counted, before
    /// HostGame reads the visibility and player limit from it.
    /// </summary>
    public override void StartServer(byte serverVisibility, string serverName, int gameMode, string mapName, ushort playerLimit, string password, int levelInfo, ulong ugcLevelInfo)
    {
        ServerListManager.thisServer = new ServerInfo(serverName, serverVisibility, gameMode, mapName, playerLimit, 1, PaintTheTownRed.RuntimeVersion, levelInfo, ugcLevelInfo);
        HostGame();
    }

    /// <summary>
    /// serverInfo.data must hold the lobby's CSteamID, as OnLobbyMatchList stores it. The cast
    /// throws for any other type.
    /// </summary>
    public override bool JoinServer(ServerInfo serverInfo)
    {
        Debug.Log("JoinServer: " + ((CSteamID)serverInfo.data).m_SteamID);
        CSteamID lobbyID = (CSteamID)serverInfo.data;
        JoinLobby(lobbyID);
        return true;
    }

    /// <summary>
    /// Announces the departure to the other players through remote call 218 (DisconnectMessage)
    /// before clearing connectedPlayers, because a send to Others iterates that list. It then
    /// resets every connection flag and leaves the lobby. The counter bump together with
    /// SteamGameConnected = false makes the receive thread exit, and Join waits for it.
    /// </summary>
    public override void Disconnect()
    {
        Debug.Log("SteamNetworkManager.Disconnect");
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 218, SteamUser.GetSteamID().m_SteamID);
        }
        NetSceneManager.WaitingForLevelDownload = 0uL;
        numGamesConnectedTo++;
        NetworkManager.PlayerID = 0uL;
        SteamGameConnected = false;
        NetworkManager.NetConnected = false;
        SteamGameJoining = false;
        SteamGameJoinClosest = false;
        SteamIsHost = false;
        CreatingServer = false;
        LeaveLobby();
        GameHostSteamID = CSteamID.Nil;
        connectedPlayers.Clear();
        numPlayers = 0;
        NetChat.ClearMessages();
        if (packetReceiveThread != null)
        {
            packetReceiveThread.Join();
            packetReceiveThread = null;
        }
    }

    /// <summary>
    /// Receiving end of the 218 message that Disconnect sends. Removes the named player if we know
    /// them, and ignores unknown IDs.
    /// </summary>
    [Skip]
    [RFC(218)]
    protected void DisconnectMessage(ulong steamID)
    {
        NetPlayer netPlayer = SteamPlayerToPlayer(new CSteamID(steamID));
        if (netPlayer != null)
        {
            PlayerDisconnected(netPlayer);
        }
    }

    /// <summary>
    /// Appends the player and raises the connection-change flag. For the local player, it also
    /// records the list index. As host, it rebuilds ValidServerPlayerIDs from all connected
    /// players' Steam IDs in list order and broadcasts the session info, so clients always get the
    /// full list rather than a delta.
    /// </summary>
    public override void NewPlayerJoined(NetPlayer player)
    {
        Debug.Log("NewPlayerJoined " + player.DebugInfoString);
        connectedPlayers.Add(player);
        numPlayers++;
        NetworkManager.PlayerConnectionStateChange = true;
        if (player.self)
        {
            NetworkManager.OurPlayerListIndex = connectedPlayers.Count - 1;
        }
        if (IsMultiplayerAndHost)
        {
            NetworkManager.ValidServerPlayerIDs = new ulong[numPlayers];
            for (int i = 0; i < numPlayers; i++)
            {
                NetworkManager.ValidServerPlayerIDs[i] = ((CSteamID)connectedPlayers[i].implementationObject).m_SteamID;
            }
            NetworkManager.SendSessionInfo();
        }
        NetworkManager.CheckForAllPlayersConnected();
    }

    public override void PlayerDisconnected(NetPlayer player)
    {
        base.PlayerDisconnected(player);
    }

    /// <summary>
    /// Refreshes only the level name, level info and UGC level info keys. Server name, version and
    /// joinable are written once, when the lobby is first entered as host.
    /// </summary>
    public override void SetServerData()
    {
        SetLobbyData("levelName", ServerListManager.thisServer.levelName);
        SetLobbyData("levelInfo", ServerListManager.thisServer.levelInfo.ToString());
        SetLobbyData("ugcLevelInfo", ServerListManager.thisServer.ugcLevelInfo.ToString());
    }

    /// <summary>
    /// Starts hosting. The flags make the coming lobby entry do the host setup in
    /// SuccessfulLobbyEnter. Nothing happens if we are already in a lobby, apart from the flags
    /// having been set.
    /// </summary>
    public static void HostGame()
    {
        Debug.Log("Host Game");
        CreatingServer = true;
        SteamGameJoining = true;
        SteamGameJoinClosest = false;
        if (CurrentLobbyID == NullID)
        {
            // Random.Range with int bounds excludes the upper bound, so the seed falls in 1 to
            // 9999.
            NetworkManager.SessionRandomSeed = UnityEngine.Random.Range(1, 10000);
            ELobbyType serverType = SteamLobbyTypeFromVisibility(ServerListManager.thisServer.serverVisibility);
            CreateLobby(serverType, ServerListManager.thisServer.maxPlayers);
        }
        else
        {
            Debug.Log("Already in a lobby...");
        }
    }

    /// <summary>
    /// Visibility 2 maps to a private lobby and 1 to friends-only. 0 and every other value fall
    /// through to public.
    /// </summary>
    public static ELobbyType SteamLobbyTypeFromVisibility(byte serverVisibility)
    {
        ELobbyType result = ELobbyType.k_ELobbyTypePublic;
        switch (serverVisibility)
        {
            case 2:
                result = ELobbyType.k_ELobbyTypePrivate;
                break;
            case 1:
                result = ELobbyType.k_ELobbyTypeFriendsOnly;
                break;
        }
        return result;
    }

    /// <summary>
    /// Serializes the call with PrepareTNObjectPacket into the shared memoryStream, then copies the
    /// written bytes out. The copy is required because ProcessPacket rewrites that same stream when
    /// a message is handled locally.
    /// </summary>
    public override void TNObjectSendMessage(bool reliable, NetworkManager.SendTarget target, bool bufferTCP, object targetPlayer, TNet.TNObject tnObject, byte rfc, params object[] parameters)
    {
        PrepareTNObjectPacket(tnObject, rfc, parameters, false);
        // For Specific, targetPlayer must be a CSteamID, since it is cast directly, and the packet
        // goes only to that ID.
        if (target == NetworkManager.SendTarget.Specific)
        {
            int num = (int)memoryStream.Position;
            byte[] array = new byte[num];
            Array.Copy(memoryStream.GetBuffer(), array, num);
            if (reliable)
            {
                SendSteamPacket((CSteamID)targetPlayer, array, (uint)num, EP2PSend.k_EP2PSendReliable, rfc);
            }
            else
            {
                SendSteamPacket((CSteamID)targetPlayer, array, (uint)num, EP2PSend.k_EP2PSendUnreliable, rfc);
            }
            return;
        }
        int num2 = (int)memoryStream.Position;
        byte[] array2 = new byte[num2];
        Array.Copy(memoryStream.GetBuffer(), array2, num2);
        // All is handled as "run it here first, then send to Others", so the local handler runs
        // before any remote peer receives the message.
        if (target == NetworkManager.SendTarget.All)
        {
            target = NetworkManager.SendTarget.Others;
            ProcessPacket(0, array2, SteamUser.GetSteamID());
        }
        // Only Host and Others send anything from here. Any other target value that reaches this
        // switch sends nothing.
        switch (target)
        {
            case NetworkManager.SendTarget.Host:
                if (IsHost)
                {
                    ProcessPacket(0, array2, SteamUser.GetSteamID());
                }
                else if (reliable)
                {
                    SendSteamPacket(GameHostSteamID, array2, (uint)num2, EP2PSend.k_EP2PSendReliable, rfc);
                }
                else
                {
                    SendSteamPacket(GameHostSteamID, array2, (uint)num2, EP2PSend.k_EP2PSendUnreliable, rfc);
                }
                break;
            case NetworkManager.SendTarget.Others:
                {
                    // Walks the first numPlayers entries of connectedPlayers and skips our own
                    // entry. With three players, one of them us, the same bytes go out twice.
                    for (int i = 0; i < numPlayers; i++)
                    {
                        NetPlayer netPlayer = connectedPlayers[i];
                        if (netPlayer.self)
                        {
                            continue;
                        }
                        if (reliable)
                        {
                            SendSteamPacket((CSteamID)connectedPlayers[i].implementationObject, array2, (uint)num2, EP2PSend.k_EP2PSendReliable, rfc);
                        }
                        else
                        {
                            SendSteamPacket((CSteamID)connectedPlayers[i].implementationObject, array2, (uint)num2, EP2PSend.k_EP2PSendUnreliable, rfc);
                        }
                    }
                    break;
                }
        }
    }

    public override void SendBlankPacket(bool reliable, NetworkManager.SendTarget target, object targetPlayer = null)
    {
    }

    /// <summary>
    /// logTag is accepted but not passed to Steam. Only the ID, bytes, length, send type and
    /// channel (default 0) reach SendP2PPacket.
    /// </summary>
    protected void SendSteamPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, byte logTag, int nChannel = 0)
    {
        SteamNetworking.SendP2PPacket(steamIDRemote, pubData, cubData, eP2PSendType, nChannel);
    }

    /// <summary>
    /// Packets from senders not in connectedPlayers are logged and dropped. A timed-out sender is
    /// disconnected and its packet discarded. The last byte selects the handling, and only 1 is
    /// handled.
    /// </summary>
    protected void ProcessPacket(byte temp, byte[] message, CSteamID senderID)
    {
        CurrentPacketSender = SteamPlayerToPlayer(senderID);
        if (CurrentPacketSender != null)
        {
            if (CurrentPacketSender.timedOut)
            {
                PlayerDisconnected(CurrentPacketSender);
                return;
            }
            int num = message.Length;
            byte b = message[num - 1];
            switch (b)
            {
                case 1:
                    {
                        // Loads the message into the shared stream to parse it. In a 20-byte
                        // message, the tag is byte 19, the object ID is the four bytes 15 to 18
                        // read at position 15, and the arguments are read from position 0.
                        memoryStream.Position = 0L;
                        memoryStream.SetLength(0L);
                        binaryWriter.Write(message);
                        memoryStream.Position = num - 5;
                        uint id = binaryReader.ReadUInt32();
                        memoryStream.Position = 0L;
                        RunObjectFunction(id, TNet.BinaryExtensions.ReadArray(binaryReader));
                        break;
                    }
            }
        }
        else
        {
            Debug.Log("Ignoring packet from player that isn't in match");
        }
    }

    /// <summary>
    /// Lists open games. The joinable = "1" filter applies to the request that follows, so games
    /// marked unjoinable by SetGameToBeUnjoinable are left out, and OnLobbyMatchList publishes the
    /// results.
    /// </summary>
    public static void FindLobbies()
    {
        SteamGameJoinClosest = false;
        AddRequestLobbyListStringFilter("joinable", "1", ELobbyComparison.k_ELobbyComparisonEqual);
        RequestLobbyList();
    }

    /// <summary>
    /// Same search as FindLobbies, but with the joining and closest flags set, so OnLobbyMatchList
    /// joins a lobby instead of building a list.
    /// </summary>
    public static void FindAndJoinClosestLobby()
    {
        NetworkManager.FailedToFindMatchOnLastAttempt = false;
        CreatingServer = false;
        SteamGameJoining = true;
        SteamGameJoinClosest = true;
        AddRequestLobbyListStringFilter("joinable", "1", ELobbyComparison.k_ELobbyComparisonEqual);
        RequestLobbyList();
    }

    public static void ShowInviteDialog()
    {
        if (CurrentLobbyID != NullID)
        {
            SteamFriends.ActivateGameOverlayInviteDialog(CurrentLobbyID);
        }
    }

    /// <summary>
    /// False whenever we are in no lobby. Otherwise it checks whether the ID appears in the lobby's
    /// current member list.
    /// </summary>
    public static bool IsInLobbyWith(CSteamID steamID)
    {
        bool result = false;
        if (IsInLobby)
        {
            result = GetPlayerIndexInLobby(steamID) >= 0;
        }
        return result;
    }

    /// <summary>
    /// Linear search of the first numPlayers players by Steam ID, stored as implementationObject.
    /// Returns null when no player matches.
    /// </summary>
    public NetPlayer SteamPlayerToPlayer(CSteamID player)
    {
        NetPlayer result = null;
        for (int i = 0; i < numPlayers; i++)
        {
            if ((CSteamID)connectedPlayers[i].implementationObject == player)
            {
                result = connectedPlayers[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a NetPlayer from a Steam ID. The player counts as host when Steam reports them as
    /// owner of the current lobby, which also sets GameHostSteamID. For our own ID, it fills
    /// PlayerID and SelfPlayer and marks the player connected. The player is not added to any list;
    /// callers pass it to NewPlayerJoined.
    /// </summary>
    public NetPlayer CreatePlayerFromSteamPlayer(CSteamID player)
    {
        NetPlayer netPlayer = new NetPlayer();
        netPlayer.playerName = SteamManager.GetUsername(player);
        netPlayer.playerID = player.m_SteamID;
        netPlayer.implementationObject = player;
        netPlayer.lastPingTime = Time.realtimeSinceStartup;
        netPlayer.lastHandshake = NetworkManager.GetCurrentTicksAsMS();
        netPlayer.host = SteamMatchmaking.GetLobbyOwner(CurrentLobbyID) == player;
        if (netPlayer.host)
        {
            GameHostSteamID = new CSteamID(player.m_SteamID);
        }
        netPlayer.self = player == SteamUser.GetSteamID();
        if (netPlayer.self)
        {
            NetworkManager.PlayerID = netPlayer.playerID;
            NetworkManager.SelfPlayer = netPlayer;
            netPlayer.state = NetPlayer.State.Connected;
        }
        return netPlayer;
    }

    /// <summary>
    /// Returns the member index or -1. When we are in no lobby, GetNumLobbyMembers gives -1, the
    /// loop never runs, and the result stays -1.
    /// </summary>
    public static int GetPlayerIndexInLobby(CSteamID player)
    {
        int result = -1;
        int numLobbyMembers = GetNumLobbyMembers();
        for (int i = 0; i < numLobbyMembers; i++)
        {
            CSteamID lobbyMemberByIndex = SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i);
            if (lobbyMemberByIndex == player)
            {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Host only. Marking the lobby unjoinable hides it from the joinable = "1" search filters, and
    /// making it private keeps new players from entering.
    /// </summary>
    public override void SetGameToBeUnjoinable()
    {
        if (IsMultiplayerAndHost)
        {
            if (CurrentLobbyID != NullID)
            {
                SetLobbyData("joinable", "0");
                SetLobbyType(ELobbyType.k_ELobbyTypePrivate);
            }
        }
        else
        {
            Debug.Log("Client should not be in SetGameToBeUnjoinable()");
        }
    }

    /// <summary>
    /// Does nothing unless Steam is initialized and logged on. The resulting lobby entry reaches
    /// OnLobbyEnter, and only then does SuccessfulLobbyEnter run.
    /// </summary>
    public static void CreateLobby(ELobbyType lobbyType, int maxMembers)
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            Debug.Log("CreateLobby " + lobbyType + " : " + maxMembers);
            SteamMatchmaking.CreateLobby(lobbyType, maxMembers);
        }
    }

    /// <summary>
    /// When already in a lobby, it refuses a second join to the same lobby or to one whose joinable
    /// key is "0", and otherwise leaves the current lobby first. The API call is bound to the
    /// call-result overload of OnLobbyEnter, which handles I/O failure.
    /// </summary>
    public static bool JoinLobby(CSteamID lobbyID)
    {
        bool result = false;
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            bool flag = true;
            if (CurrentLobbyID != CSteamID.Nil)
            {
                if (CurrentLobbyID == lobbyID)
                {
                    Debug.LogWarning("Attempting to join lobby that you are already in.");
                    flag = false;
                }
                else if (GetLobbyData(lobbyID, "joinable") == "0")
                {
                    Debug.LogWarning("Lobby is set to unjoinable. The game must already have started.");
                    flag = false;
                }
                else
                {
                    Debug.LogWarning("Attempting to join lobby while already in one. Leaving current lobby first.");
                    LeaveLobby();
                }
            }
            if (flag)
            {
                SteamAPICall_t hAPICall = SteamMatchmaking.JoinLobby(lobbyID);
                OnLobbyEnterCallResult.Set(hAPICall);
                Debug.Log("SteamMatchmaking.JoinLobby(" + lobbyID + ") : " + hAPICall);
            }
        }
        return result;
    }

    /// <summary>
    /// Leaves the current lobby and records it as a recent connection, so closest-lobby matchmaking
    /// avoids rejoining it straight away. Then it leaves and drops every other lobby ID still
    /// listed in LobbiesConnectedTo. Both steps need Steam initialized and logged on.
    /// </summary>
    public static void LeaveLobby()
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            if (CurrentLobbyID != NullID)
            {
                SteamMatchmaking.LeaveLobby(CurrentLobbyID);
                LobbiesConnectedTo.Remove(CurrentLobbyID.m_SteamID);
                NetworkManager.AddRecentServerConnection(CurrentLobbyID.m_SteamID, DateTime.Now.Ticks);
                Debug.Log("SteamMatchmaking.LeaveLobby(" + CurrentLobbyID + ")");
                CurrentLobbyID = CSteamID.Nil;
            }
            // Iterates backward so RemoveAt does not shift entries that have not yet been visited.
            for (int num = LobbiesConnectedTo.Count - 1; num >= 0; num--)
            {
                SteamMatchmaking.LeaveLobby(new CSteamID(LobbiesConnectedTo[num]));
                LobbiesConnectedTo.RemoveAt(num);
            }
        }
    }

    public static void SetLobbyType(ELobbyType lobbyType)
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn() && CurrentLobbyID != NullID)
        {
            SteamMatchmaking.SetLobbyType(CurrentLobbyID, lobbyType);
            Debug.Log("SteamMatchmaking.SetLobbyType(" + CurrentLobbyID + ": " + lobbyType + ")");
        }
    }

    public static void RequestLobbyList()
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            SteamAPICall_t hAPICall = SteamMatchmaking.RequestLobbyList();
            OnLobbyMatchListCallResult.Set(hAPICall);
        }
    }

    public static void AddRequestLobbyListStringFilter(string key, string value, ELobbyComparison comparison)
    {
        SteamMatchmaking.AddRequestLobbyListStringFilter(key, value, comparison);
    }

    /// <summary>
    /// Takes an int and applies a numerical filter, despite sharing its name with the string-filter
    /// overload.
    /// </summary>
    public static void AddRequestLobbyListStringFilter(string key, int value, ELobbyComparison comparison)
    {
        SteamMatchmaking.AddRequestLobbyListNumericalFilter(key, value, comparison);
    }

    public static void AddRequestLobbyListNearValueFilter(string key, int value)
    {
        SteamMatchmaking.AddRequestLobbyListNearValueFilter(key, value);
    }

    public static void AddRequestLobbyListFilterSlotsAvailable(int value)
    {
        SteamMatchmaking.AddRequestLobbyListFilterSlotsAvailable(value);
    }

    public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter distanceFilter)
    {
        SteamMatchmaking.AddRequestLobbyListDistanceFilter(distanceFilter);
    }

    public static void AddRequestLobbyListResultCountFilter(int value)
    {
        SteamMatchmaking.AddRequestLobbyListResultCountFilter(value);
    }

    public static void AddRequestLobbyListCompatibleMembersFilter(CSteamID steamID)
    {
        SteamMatchmaking.AddRequestLobbyListCompatibleMembersFilter(steamID);
    }

    /// <summary>
    /// Returns -1 instead of a count when in no lobby, so loops bounded by the result do nothing.
    /// </summary>
    public static int GetNumLobbyMembers()
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetNumLobbyMembers(CurrentLobbyID);
        }
        return -1;
    }

    public static int GetLobbyMemberLimit()
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyMemberLimit(CurrentLobbyID);
        }
        return -1;
    }

    public static void SetLobbyMemberLimit(int limit)
    {
        if (CurrentLobbyID != NullID)
        {
            SteamMatchmaking.SetLobbyMemberLimit(CurrentLobbyID, limit);
        }
    }

    public static void RequestLobbyData(CSteamID lobbyID)
    {
        SteamMatchmaking.RequestLobbyData(lobbyID);
    }

    public static int GetLobbyDataCount()
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyDataCount(CurrentLobbyID);
        }
        return -1;
    }

    /// <summary>
    /// Reads from the current lobby. Returns null when in no lobby; a missing key comes back as
    /// whatever Steam returns for it.
    /// </summary>
    public static string GetLobbyData(string key)
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyData(CurrentLobbyID, key);
        }
        return null;
    }

    public static string GetLobbyData(CSteamID lobbyID, string key)
    {
        if (lobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyData(lobbyID, key);
        }
        return null;
    }

    /// <summary>
    /// Silently does nothing when in no lobby. When Steam refuses the write, which it does for
    /// non-owners, it logs an error instead.
    /// </summary>
    public static void SetLobbyData(string key, string value)
    {
        if (CurrentLobbyID != NullID && !SteamMatchmaking.SetLobbyData(CurrentLobbyID, key, value))
        {
            Debug.LogError("SetLobbyData: Failed to set data. " + key + " = " + value);
        }
    }

    /// <summary>
    /// Encodes the text as UTF-8 and sends the byte count, with no terminating zero added.
    /// </summary>
    public static void SendLobbyChatMessage(string message)
    {
        if (CurrentLobbyID != NullID)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message);
            SendLobbyChatMessage(bytes, bytes.Length);
        }
    }

    public static void SendLobbyChatMessage(byte[] messageBytes, int messageLength)
    {
        if (CurrentLobbyID != NullID)
        {
            SteamMatchmaking.SendLobbyChatMsg(CurrentLobbyID, messageBytes, messageLength);
        }
    }

    public static void InviteUserToLobby(CSteamID user)
    {
        if (CurrentLobbyID != NullID)
        {
            SteamMatchmaking.InviteUserToLobby(CurrentLobbyID, user);
        }
    }

    /// <summary>
    /// Only logs. The game ID comparison identifies invites that belong to another game.
    /// </summary>
    private void OnLobbyInvite(LobbyInvite_t pCallback)
    {
        Debug.Log("[" + 503 + " - LobbyInvite] - " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulGameID);
        if (pCallback.m_ulGameID != m_GameID.m_GameID)
        {
            Debug.Log("OnLobbyInvite. Received lobby invite for another game");
        }
    }

    /// <summary>
    /// Triggered when the user accepts a lobby join from the Steam overlay. It is ignored while
    /// connected or mid-connect, so an active session is never replaced this way.
    /// </summary>
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
    {
        Debug.Log("[" + 333 + " - GameLobbyJoinRequested] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_steamIDLobby);
        if (IsConnected || IsTryingToConnect)
        {
            Debug.Log("OnGameLobbyJoinRequested. Already connected to a game");
            return;
        }
        Debug.Log("OnGameLobbyJoinRequested. Joining.");
        JoinLobby(pCallback.m_steamIDLobby);
    }

    /// <summary>
    /// Broadcast form of the lobby-enter event. It usually fires for the same join as the
    /// call-result overload below. Whichever runs second finds CurrentLobbyID already set and does
    /// nothing further.
    /// </summary>
    private void OnLobbyEnter(LobbyEnter_t pCallback)
    {
        Debug.Log("[" + 504 + " - LobbyEnter A] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);
        LobbiesConnectedTo.Add(pCallback.m_ulSteamIDLobby);
        // Entering a different lobby while one is current tears the old session down first, which
        // clears CurrentLobbyID so the new lobby can be taken below.
        if (CurrentLobbyID != NullID && CurrentLobbyID != (CSteamID)pCallback.m_ulSteamIDLobby)
        {
            Debug.Log("Attempting to enter another lobby when already in one. Trying disconnect from current and connect to new.");
            Disconnect();
            Thread.Sleep(5);
        }
        if (CurrentLobbyID == NullID)
        {
            SuccessfulLobbyEnter((CSteamID)pCallback.m_ulSteamIDLobby);
        }
        else
        {
            Debug.Log("Already in this lobby");
        }
    }

    /// <summary>
    /// Call-result form bound by JoinLobby. On I/O failure, it resets the joining, connected and
    /// player ID state and clears the current lobby, instead of entering.
    /// </summary>
    private void OnLobbyEnter(LobbyEnter_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + 504 + " - LobbyEnter B] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);
        LobbiesConnectedTo.Add(pCallback.m_ulSteamIDLobby);
        if (!bIOFailure)
        {
            if (CurrentLobbyID != NullID && CurrentLobbyID != (CSteamID)pCallback.m_ulSteamIDLobby)
            {
                Debug.Log("Attempting to enter another lobby when already in one. Trying disconnect from current and connect to new.");
                Disconnect();
                Thread.Sleep(5);
            }
            if (CurrentLobbyID == NullID)
            {
                SuccessfulLobbyEnter((CSteamID)pCallback.m_ulSteamIDLobby);
            }
            else
            {
                Debug.Log("Already in this lobby");
            }
            return;
        }
        Debug.Log("LobbyEnter failed");
        CurrentLobbyID = NullID;
        SteamGameJoining = false;
        SteamGameConnected = false;
        NetworkManager.NetConnected = false;
        NetworkManager.PlayerID = 0uL;
    }

    /// <summary>
    /// Adopts the lobby as the current session. When we created it, this makes us host and writes
    /// the lobby keys. It then creates a NetPlayer for every member not yet known, with others
    /// marked Connecting, sends the handshake, and starts a fresh receive thread.
    /// </summary>
    private void SuccessfulLobbyEnter(CSteamID lobbyID)
    {
        CurrentLobbyID = lobbyID;
        SteamGameJoining = false;
        SteamGameConnected = true;
        NetworkManager.NetConnected = true;
        GameManager.EnteredLobby();
        if (ServerListManager.thisServer != null)
        {
            ServerListManager.thisServer.data = CurrentLobbyID;
        }
        NetworkManager.AddRecentServerConnection(lobbyID.m_SteamID, DateTime.Now.Ticks);
        if (CreatingServer)
        {
            SteamIsHost = true;
            if (SteamMatchmaking.GetLobbyOwner(CurrentLobbyID) != SteamUser.GetSteamID())
            {
                Debug.LogError("OnLobbyCreated and we are not the lobby owner!");
            }
            GameHostSteamID = SteamUser.GetSteamID();
            SetLobbyData("serverName", ServerListManager.thisServer.serverName);
            SetLobbyData("levelName", ServerListManager.thisServer.levelName);
            SetLobbyData("levelInfo", ServerListManager.thisServer.levelInfo.ToString());
            SetLobbyData("ugcLevelInfo", ServerListManager.thisServer.ugcLevelInfo.ToString());
            SetLobbyData("version", ServerListManager.thisServer.version);
            SetLobbyData("joinable", "1");
        }
        // Cleared after every entry, so host setup happens only on the first lobby entry after
        // HostGame.
        CreatingServer = false;
        NetworkManager.CurrentServerMaxPlayers = GetLobbyMemberLimit();
        int numLobbyMembers = GetNumLobbyMembers();
        for (int i = 0; i < numLobbyMembers; i++)
        {
            CSteamID m_CSteamID = SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i);
            if (m_CSteamID != NullID)
            {
                NetPlayer netPlayer = SteamPlayerToPlayer(m_CSteamID);
                if (netPlayer == null)
                {
                    netPlayer = CreatePlayerFromSteamPlayer(m_CSteamID);
                    if (!netPlayer.self)
                    {
                        netPlayer.state = NetPlayer.State.Connecting;
                    }
                    NewPlayerJoined(netPlayer);
                }
            }
        }
        NetworkManager.Handshake();
        // The counter is bumped before the thread starts, so the new thread captures the current
        // generation and any older thread sees a mismatch and stops.
        numGamesConnectedTo++;
        packetReceiveThread = new Thread(ReceivePacketsThread);
        packetReceiveThread.Start();
    }

    /// <summary>
    /// Handles lobby-wide metadata results: member-level updates carry a different member ID and
    /// are ignored. It fills the matching CurrentServerInfos entry, and leaves the current game
    /// when its version differs from ours.
    /// </summary>
    private void OnLobbyDataUpdate(LobbyDataUpdate_t pCallback)
    {
        Debug.Log("[" + 505 + " - LobbyDataUpdate] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDMember + " -- " + pCallback.m_bSuccess);
        if (pCallback.m_bSuccess != 1 || pCallback.m_ulSteamIDLobby != pCallback.m_ulSteamIDMember)
        {
            return;
        }
        string runtimeVersion = PaintTheTownRed.RuntimeVersion;
        CSteamID cSteamID = new CSteamID(pCallback.m_ulSteamIDLobby);
        for (int i = 0; i < CurrentServerInfos.Length; i++)
        {
            if (cSteamID == (CSteamID)CurrentServerInfos[i].data)
            {
                CurrentServerInfos[i].maxPlayers = (ushort)SteamMatchmaking.GetLobbyMemberLimit(cSteamID);
                CurrentServerInfos[i].numPlayers = (ushort)SteamMatchmaking.GetNumLobbyMembers(cSteamID);
                CurrentServerInfos[i].levelName = GetLobbyData(cSteamID, "levelName");
                // int.TryParse and ulong.TryParse write 0 into the field when the value is missing
                // or not numeric, so such lobbies end up with 0 for levelInfo and ugcLevelInfo.
                string lobbyData = GetLobbyData(cSteamID, "levelInfo");
                CurrentServerInfos[i].levelInfo = -1;
                int.TryParse(lobbyData, out CurrentServerInfos[i].levelInfo);
                string lobbyData2 = GetLobbyData(cSteamID, "ugcLevelInfo");
                CurrentServerInfos[i].ugcLevelInfo = 0uL;
                ulong.TryParse(lobbyData2, out CurrentServerInfos[i].ugcLevelInfo);
                CurrentServerInfos[i].serverName = GetLobbyData(cSteamID, "serverName");
                runtimeVersion = GetLobbyData(cSteamID, "version");
                // A lobby reporting this particular version string is treated as reporting
                // "0.6.1".
                if (runtimeVersion == "1944")
                {
                    runtimeVersion = "0.6.1";
                }
                CurrentServerInfos[i].version = runtimeVersion;
                break;
            }
        }
        // runtimeVersion only changes when the lobby is in CurrentServerInfos. For a lobby not in
        // that list, it stays equal to our own version and no disconnect happens.
        if (cSteamID == CurrentLobbyID && runtimeVersion != PaintTheTownRed.RuntimeVersion)
        {
            Debug.Log("Forced disconnect from game hosted from a different version of the game. Theirs: " + runtimeVersion + ", Yours: " + PaintTheTownRed.RuntimeVersion);
            Disconnect();
        }
    }

    /// <summary>
    /// Resynchronizes players with lobby membership, but only while in the menu and not loading.
    /// Members without a NetPlayer are added, and players no longer in the lobby are removed. If we
    /// are the one missing from the lobby, the whole session is disconnected.
    /// </summary>
    private void OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
    {
        Debug.Log("[" + 506 + " - LobbyChatUpdate] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDUserChanged + " -- " + pCallback.m_ulSteamIDMakingChange + " -- " + pCallback.m_rgfChatMemberStateChange);
        if (!GameManager.InMenu || NetSceneManager.Instance.IsLoading())
        {
            return;
        }
        string text = "Lobby Members: ";
        int numLobbyMembers = GetNumLobbyMembers();
        for (int i = 0; i < numLobbyMembers; i++)
        {
            CSteamID m_CSteamID = SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i);
            if (m_CSteamID != NullID)
            {
                NetPlayer netPlayer = SteamPlayerToPlayer(m_CSteamID);
                if (netPlayer == null)
                {
                    netPlayer = CreatePlayerFromSteamPlayer(m_CSteamID);
                    if (!netPlayer.self)
                    {
                        netPlayer.state = NetPlayer.State.Connecting;
                    }
                    NewPlayerJoined(netPlayer);
                }
                text = text + SteamManager.GetUsername(m_CSteamID) + ", ";
            }
        }
        Debug.Log(text);
        for (int j = 0; j < numPlayers; j++)
        {
            CSteamID m_CSteamID2 = (CSteamID)connectedPlayers[j].implementationObject;
            if (GetPlayerIndexInLobby(m_CSteamID2) < 0)
            {
                if (m_CSteamID2 == SteamUser.GetSteamID())
                {
                    Debug.Log("We're not in the lobby?");
                    Disconnect();
                    break;
                }
                PlayerDisconnected(connectedPlayers[j]);
                // Steps back so that, if the disconnect removed this entry from connectedPlayers,
                // the player moved into slot j is checked and not skipped.
                j--;
            }
        }
    }

    /// <summary>
    /// Only logs. The entry is read into a fixed 4096-byte buffer, and the text is decoded from the
    /// whole buffer.
    /// </summary>
    private void OnLobbyChatMsg(LobbyChatMsg_t pCallback)
    {
        Debug.Log("[" + 507 + " - LobbyChatMsg] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_eChatEntryType + " -- " + pCallback.m_iChatID);
        CSteamID pSteamIDUser;
        byte[] array = new byte[4096];
        EChatEntryType peChatEntryType;
        int lobbyChatEntry = SteamMatchmaking.GetLobbyChatEntry((CSteamID)pCallback.m_ulSteamIDLobby, (int)pCallback.m_iChatID, out pSteamIDUser, array, array.Length, out peChatEntryType);
        Debug.Log("SteamMatchmaking.GetLobbyChatEntry(" + (CSteamID)pCallback.m_ulSteamIDLobby + ", " + (int)pCallback.m_iChatID + ", out SteamIDUser, Data, Data.Length, out ChatEntryType) : " + lobbyChatEntry + " -- " + pSteamIDUser + " -- " + System.Text.Encoding.UTF8.GetString(array) + " -- " + peChatEntryType);
    }

    private void OnLobbyGameCreated(LobbyGameCreated_t pCallback)
    {
        Debug.Log("[" + 509 + " - LobbyGameCreated] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDGameServer + " -- " + pCallback.m_unIP + " -- " + pCallback.m_usPort);
    }

    /// <summary>
    /// Collects friends' lobbies for this game first, then the search results, skipping IDs already
    /// taken from friends. In closest mode, it joins the first lobby not recently visited. If every
    /// lobby was recent, it prunes expired records and joins the listed lobby matching the oldest
    /// remaining one. Otherwise it publishes the list through ProcessServerListForCallback.
    /// </summary>
    private void OnLobbyMatchList(LobbyMatchList_t pCallback, bool bIOFailure)
    {
        bool flag = false;
        List<ServerInfo> list = new List<ServerInfo>((int)pCallback.m_nLobbiesMatching);
        List<ulong> list2 = new List<ulong>((int)pCallback.m_nLobbiesMatching);
        int num = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        for (int i = 0; i < num; i++)
        {
            CSteamID friendByIndex = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            FriendGameInfo_t pFriendGameInfo;
            if (SteamFriends.GetFriendGamePlayed(friendByIndex, out pFriendGameInfo) && pFriendGameInfo.m_steamIDLobby.IsValid() && pFriendGameInfo.m_gameID == m_GameID)
            {
                CSteamID m_steamIDLobby = pFriendGameInfo.m_steamIDLobby;
                if (SteamGameJoining && SteamGameJoinClosest && !NetworkManager.IsRecentServerConnection(m_steamIDLobby.m_SteamID, RecentConnectionsTicksLength))
                {
                    JoinLobby(m_steamIDLobby);
                    flag = true;
                    break;
                }
                // Placeholder entry: a null serverName marks it as still waiting for lobby data.
                // RequestLobbyData triggers OnLobbyDataUpdate, which fills the name and other
                // details.
                ServerInfo serverInfo = new ServerInfo(null, 0, 0, string.Empty, 2, 1, string.Empty, -1, 0uL);
                serverInfo.data = new CSteamID(m_steamIDLobby.m_SteamID);
                RequestLobbyData((CSteamID)serverInfo.data);
                list.Add(serverInfo);
                list2.Add(m_steamIDLobby.m_SteamID);
            }
        }
        if (!flag)
        {
            for (long num2 = 0L; num2 < (long)((ulong)pCallback.m_nLobbiesMatching); num2++)
            {
                CSteamID lobbyByIndex = SteamMatchmaking.GetLobbyByIndex((int)num2);
                if (lobbyByIndex != NullID)
                {
                    if (SteamGameJoining && SteamGameJoinClosest && !NetworkManager.IsRecentServerConnection(lobbyByIndex.m_SteamID, RecentConnectionsTicksLength))
                    {
                        JoinLobby(lobbyByIndex);
                        flag = true;
                        break;
                    }
                    if (!list2.Contains(lobbyByIndex.m_SteamID))
                    {
                        ServerInfo serverInfo2 = new ServerInfo(null, 0, 0, string.Empty, 2, 1, string.Empty, -1, 0uL);
                        serverInfo2.data = new CSteamID(lobbyByIndex.m_SteamID);
                        RequestLobbyData((CSteamID)serverInfo2.data);
                        list.Add(serverInfo2);
                    }
                }
            }
        }
        // Runs only when no non-recent lobby was found. The oldest recent connection is the one
        // visited longest ago, so a player who has seen every lobby cycles back to the least
        // recent one.
        if (SteamGameJoinClosest && !flag)
        {
            long num3 = DateTime.Now.Ticks;
            long olderThanTicks = num3 - RecentConnectionsTicksLength;
            NetworkManager.RemoveRecentServerConnections(olderThanTicks);
            int count = list.Count;
            NetworkManager.ServerConnection oldestRecentServerConnection = NetworkManager.GetOldestRecentServerConnection();
            if (oldestRecentServerConnection != null)
            {
                for (int i = 0; i < count; i++)
                {
                    if (oldestRecentServerConnection.serverId == list[i].serverID)
                    {
                        JoinLobby((CSteamID)list[i].data);
                        flag = true;
                        break;
                    }
                }
            }
        }
        // A list is published only outside closest mode, only when a listener is registered, and
        // only when no earlier list is still being processed. Otherwise the result is dropped.
        if (!SteamGameJoinClosest && NetworkManager.ServerListCompleteCallback != null && !ProcessingServerList)
        {
            CurrentServerInfos = list.ToArray();
            StartCoroutine(ProcessServerListForCallback());
        }
        SteamGameJoinClosest = false;
        if (SteamGameJoining)
        {
            // A search with zero matching lobbies stops the join attempt and flags the failure.
            // Any match clears that flag, even if no join was started.
            if (pCallback.m_nLobbiesMatching <= 0)
            {
                NetworkManager.FailedToFindMatchOnLastAttempt = true;
                SteamGameJoining = false;
            }
            else
            {
                NetworkManager.FailedToFindMatchOnLastAttempt = false;
            }
        }
    }

    /// <summary>
    /// Being removed from the lobby ends the whole network session.
    /// </summary>
    private void OnLobbyKicked(LobbyKicked_t pCallback)
    {
        Debug.Log("[" + 512 + " - LobbyKicked] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDAdmin + " -- " + pCallback.m_bKickedDueToDisconnect);
        Disconnect();
    }

    private void OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + 513 + " - LobbyCreated] - " + pCallback.m_eResult + " -- " + pCallback.m_ulSteamIDLobby);
    }

    /// <summary>
    /// Waits up to 7 seconds of real time for each listed lobby's name to arrive through
    /// OnLobbyDataUpdate. It passes to the callback only the servers that have a name by then, so
    /// lobbies that never answer are dropped. An empty list completes at once.
    /// </summary>
    private IEnumerator ProcessServerListForCallback()
    {
        ProcessingServerList = true;
        float timeoutTime = Time.realtimeSinceStartup + 7f;
        int numServers = CurrentServerInfos.Length;
        List<ServerInfo> validServers = new List<ServerInfo>(numServers);
        bool allFound = numServers <= 0;
        while (!allFound)
        {
            allFound = true;
            for (int i = 0; i < numServers; i++)
            {
                ServerInfo serverInfo = CurrentServerInfos[i];
                if (serverInfo != null && !validServers.Contains(serverInfo) && serverInfo.data != null)
                {
                    if (serverInfo.serverName == null)
                    {
                        allFound = false;
                    }
                    else
                    {
                        validServers.Add(serverInfo);
                    }
                }
            }
            // The timeout is checked after each scan and before yielding, so the last frame's
            // newly named servers are still included.
            if (Time.realtimeSinceStartup > timeoutTime)
            {
                break;
            }
            yield return null;
        }
        if (NetworkManager.ServerListCompleteCallback != null)
        {
            NetworkManager.ServerListCompleteCallback(true, validServers.ToArray());
        }
        ProcessingServerList = false;
    }
}
