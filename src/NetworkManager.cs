/*
 * Base network layer for a Unity game: one scene component holds the shared static session state
 * and virtual hooks that transport subclasses override. That state covers player IDs, the session
 * seed, level info, and the traffic and ping counters. The base versions of most hooks log "Not
 * Implemented". Outgoing RFC calls are written into one shared MemoryStream as the parameter
 * array, then a packed object/level/RFC header, then a trailing type byte. ReceiveMessage queues
 * incoming byte arrays under a lock, and each Update drains them, with the trailing type choosing
 * a registered NetFunction. Update also broadcasts a handshake every second and drops peers silent
 * for over 15 seconds; RFC handlers read CurrentPacketSender and ignore the call when it is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
using System.Net.Sockets;
using Beebyte.Obfuscator;
using TNet;

/// <summary>
/// RequireComponent guarantees the TNObject that Awake caches, which every RFC send in this class
/// goes through.
/// </summary>
[RequireComponent( typeof(TNObject) )]
public class NetworkManager : MonoBehaviour
{
#region Constants

	/// <summary>
	/// Slot count that SetupConstantPlayerIDArray fills; the ConstantPlayerIDs array is sized 4 to
	/// match.
	/// </summary>
	public const int MaxPlayers = 4;

	/// <summary>
	/// Measured in DateTime ticks of 100 ns; this is the default window for
	/// IsRecentServerConnection.
	/// </summary>
	public const long RecentConnectionsTicksLength = 200000000L; //20 seconds

	protected const string JALVIRIOServerAddress = "lobby-server.example";
	protected const string JALVIRIOServerAddressFallback = "203.0.113.10";

	public const string PrimaryJALVIRIOServerName = "SEGPTTRServer123Primary";

	/// <summary>
	/// Type bytes travel as the last byte of every packet; ReceiveMessage reads them from there and
	/// HandleMessage uses them to index netFunctions.
	/// </summary>
	public const byte MessageTypeNothing = 0;
	public const byte MessageTypeTNObjectRFC = 1;
	public const byte MessageTypeTNObjectRFCCompressed = 2;

	/// <summary>
	/// Peer silence, in milliseconds, after which CheckForHandshakeTimeouts treats a player as
	/// gone.
	/// </summary>
	protected const int MaxHandshakeDelayMS = 15000;

	/// <summary>
	/// Seconds between handshake broadcasts in Update, so about fifteen handshakes fit inside the
	/// timeout window.
	/// </summary>
	protected const float HandshakeFrequency = 1.0f;

	/// <summary>
	/// Values passed as StartServer's serverVisibility byte.
	/// </summary>
	public const byte ServerVisibilityPublic = 0;
	public const byte ServerVisibilityFriends = 1;
	public const byte ServerVisibilityPrivate = 2;

#endregion

	/// <summary>
	/// Handler registered with AddNetFunction; it receives the parameter array that HandleMessage
	/// reads back from the packet body.
	/// </summary>
	public delegate void NetFunction(object[] parameters);

	public delegate void ServerListCallback(bool success, ServerInfo[] servers);

	protected const string LocalHost = "127.0.0.1";

	/// <summary>
	/// Specific goes with a targetPlayer argument, which PingRequest fills with the sender's
	/// implementationObject.
	/// </summary>
	public enum SendTarget
	{
		Host,
		All,
		Others,
		Specific,
	}

	/// <summary>
	/// Counts down in unscaled seconds, so handshakes keep going even when the game's time scale is
	/// changed or zero.
	/// </summary>
	protected float timeUntilNextHandshake = 0f;

	/// <summary>
	/// Host-authoritative roster sent in session info; removed players become 0 slots, so 0 is
	/// never a valid ID.
	/// </summary>
	public static ulong[] ValidServerPlayerIDs = new ulong[0];
	/// <summary>
	/// If received as-is, ReceiveMessage reads its single zero byte as type MessageTypeNothing with
	/// an empty body.
	/// </summary>
	public static byte[] ByteArrayForBlankPacket = new byte[1];

	public static bool ForceReliableBuffering = false;

	/// <summary>
	/// Set when a peer connects or disconnects and cleared in every LateUpdate, so it stays true
	/// only for the rest of that frame.
	/// </summary>
	public static bool PlayerConnectionStateChange = false;
	public static bool AllPlayersConnected = false;
	/// <summary>
	/// Bit 8 of the packed RFC header; SwapCurrentLevelPacketID toggles it, and RunObjectFunction
	/// passes it to PTTRNet to filter packets.
	/// </summary>
	public static uint CurrentLevelPacketID = 0x100;//use this ID for object's current level packets..

	protected bool connectToMultiplayerServer = false;

	/// <summary>
	/// Capacity 10 is only a starting size; the list grows past it on Add.
	/// </summary>
	public static List<ServerConnection> RecentServerConnections = new List<ServerConnection>(10);

	public ServerInfo PrimaryJALVIRIOServer;

	//local host ip address - used to connect to host through editor PC

	public static string JALVIRIOServerIPAddress = JALVIRIOServerAddressFallback;

	protected string multiplayerHostIP = LocalHost;

	public static int TCPPort = 5127;
	public static int UDPPort = 5128;
	public static int LobbyPort = 5129;

	public static bool Host = false;
	public static bool FailedToFindMatchOnLastAttempt = false;

	public static ServerListCallback ServerListCompleteCallback = null;

	/// <summary>
	/// Single player always reports ID 1, whatever PlayerIDVal holds, since IsSinglePlayer is just
	/// !NetConnected.
	/// </summary>
	public static ulong PlayerID
	{
		get
		{
			if( IsSinglePlayer )
			{
				return 1;
			}
			else
			{
				return PlayerIDVal;
			}
		}
		set
		{
			PlayerIDVal = value;
		}
	}
	public static NetPlayer SelfPlayer = null;

	/// <summary>
	/// Kept equal to connectedPlayers.Count by NewPlayerJoined and PlayerDisconnected; the lookup,
	/// handshake and timeout loops are bounded by it rather than by Count.
	/// </summary>
	public int numPlayers;
	public List<NetPlayer> connectedPlayers = new List<NetPlayer>(4);

	/// <summary>
	/// Player behind the packet currently being handled; the RFC handlers below read it and do
	/// nothing when it is null.
	/// </summary>
	public NetPlayer CurrentPacketSender;

	/// <summary>
	/// Picked in Awake and overwritten on clients by SyncSessionInfo, so all peers end up sharing
	/// the host's seed.
	/// </summary>
	public static int SessionRandomSeed = -1;

	public static ulong[] ConstantPlayerIDs = new ulong[4];
	public static Vector3[] ConstantPlayerPositions = new Vector3[4];

	public static int OurPlayerListIndex = 0;

	private static ulong PlayerIDVal = 0;

	//ping related stuff
	public static int PingFrequencyMS = 5000;
	protected static long CurrentMS = 0;
	protected static long LastPingMS = 0;
	public static int PingToHost = 0;

	//version related stuff
	protected static bool HasGotCompatList = false;
	public static List<string> CompatibleVersions = new List<string>(4);

	//net function related stuff
	protected NetFunction[] netFunctions = new NetFunction[255];
	protected static bool InitialisedNetFunctionsArray = false;

	//traffic logging
	public static uint TrafficLogTotalSeconds = 0;
	public static ulong TrafficLogSentTotalBytes = 0;
	public static ulong TrafficLogReceiveTotalBytes = 0;

	public static float TrafficLogCurrentSecond = 0;
	public static uint TrafficLogCurrentSecondBytesSent = 0;
	public static uint TrafficLogCurrentSecondBytesReceived = 0;
	public static uint TrafficLogLastSecondBytesSent = 0;
	public static uint TrafficLogLastSecondBytesReceived = 0;

	//interim stuff...
	public static int CurrentServerMaxPlayers = 0;
	public static string CurrentServerLevelName = string.Empty;
	public static int CurrentServerLevelInfo = -1;
	public static ulong CurrentServerUGCLevelInfo = 0;

	public static bool NetConnected = false;

	protected static NetworkManager _Instance = null;

	/// <summary>
	/// Shared scratch buffer for both building and decoding packets; each user resets it first, so
	/// a prepared packet must be sent before another is prepared or a message is handled.
	/// </summary>
	protected MemoryStream memoryStream = new MemoryStream(1024);
	protected BinaryWriter binaryWriter;
	protected BinaryReader binaryReader;

	/// <summary>
	/// Falls back to a scene search if Awake has not stored the component yet; the static helpers
	/// below read _Instance directly and skip this fallback.
	/// </summary>
	public static NetworkManager Instance
	{
		get
		{
			if( _Instance == null )
			{
				_Instance = FindObjectOfType<NetworkManager>();
			}
			
			return _Instance;
		}
	}
	
	public virtual IPAddress ExternalIP
	{
		get
		{
			Debug.LogError("Not Implemented");
			return new IPAddress(0);
		}
	}

	public static bool IsSinglePlayer
	{
		get
		{
			return !NetConnected;
		}
	}

	public static bool IsMultiplayer
	{
		get
		{
			return NetConnected;
		}
	}

	/// <summary>
	/// When connected, this dereferences _Instance, so it needs Awake to have run first; when
	/// offline the check short-circuits.
	/// </summary>
	public static bool IsSinglePlayerOrHost
	{
		get
		{
			return !NetConnected || _Instance.InternalIsMultiplayerAndHost;
		}
	}

	/// <summary>
	/// Unity's overloaded bool conversion makes a missing or destroyed component count as false
	/// here.
	/// </summary>
	public static bool IsMultiplayerAndHost
	{
		get
		{
			return (_Instance && _Instance.InternalIsMultiplayerAndHost);
		}
	}

	public static bool IsMultiplayerAndNotHost
	{
		get
		{
			return (_Instance && _Instance.InternalIsMultiplayerAndNotHost);
		}
	}

	public static bool IsHost
	{
		get
		{
			return (_Instance && _Instance.InternalIsHost);
		}
	}

	/// <summary>
	/// Transport subclasses override these three; the base logs an error and reports false, so
	/// every host check fails.
	/// </summary>
	protected virtual bool InternalIsMultiplayerAndHost
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	protected virtual bool InternalIsMultiplayerAndNotHost
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	protected virtual bool InternalIsHost
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	/**
	 * Are we connected to the network?
	 * Can we send and recieve packets?
	 **/
	public virtual bool IsConnected
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	
	public virtual bool IsTryingToConnect
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	public virtual bool IsJoiningChannel
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	/**
	 * Are connected to the network and ready to use
	 */
	public virtual bool IsInChannel
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	//a way of getting API specific server data without this class needing to know any specifics
	public static string GetServerData(string key)
	{
		// Forwards to the subclass override; the base version logs an error and returns null.
		return _Instance.GetServerDataInternal(key);
	}
	
	protected virtual string GetServerDataInternal(string key)
	{
		Debug.LogError("Not Implemented");
		
		return null;
	}
		
	protected TNObject tnObject;

	/// <summary>
	/// Runs before Init so subclasses find the instance, cached TNObject and streams ready. Writer
	/// and reader share one MemoryStream so HandleMessage can write a body and read it back. The
	/// int Random.Range excludes its max, giving a seed from 1 to 9999.
	/// </summary>
	protected void Awake()
	{
		_Instance = this;

		tnObject = GetComponent<TNObject>();

		binaryWriter = new BinaryWriter(memoryStream);
		binaryReader = new BinaryReader(memoryStream);

		SessionRandomSeed = UnityEngine.Random.Range(1, 10000);

		// Puts the running version in the list, so IsVersionCompatible accepts peers on the same
		// version.
		CompatibleVersions.Add(PaintTheTownRed.RuntimeVersion);
		
		Init();
	}

	protected void OnDestroy()
	{
		CleanUp();
	}
	
	/// <summary>
	/// Order matters: handshakes handled by HandleStoredPackets refresh lastHandshake before
	/// CheckForHandshakeTimeouts compares against the cutoff in the same frame.
	/// </summary>
	protected virtual void Update()
	{
		TrafficLogCurrentSecond += Time.unscaledDeltaTime;

		// Rolls the per-second byte counters into last-second and total figures; the timer resets
		// to 0 rather than subtracting one, so each window runs slightly over a second.
		if( TrafficLogCurrentSecond > 1f )
		{
			TrafficLogCurrentSecond = 0f;

			TrafficLogLastSecondBytesSent = TrafficLogCurrentSecondBytesSent;
			TrafficLogLastSecondBytesReceived = TrafficLogCurrentSecondBytesReceived;

			TrafficLogSentTotalBytes += TrafficLogCurrentSecondBytesSent;
			TrafficLogReceiveTotalBytes += TrafficLogCurrentSecondBytesReceived;

			TrafficLogCurrentSecondBytesSent = 0;
			TrafficLogCurrentSecondBytesReceived = 0;

			TrafficLogTotalSeconds++;
		}

		// UTC ticks divided by 10,000 give milliseconds, the unit PingRequest subtracts.
		CurrentMS = DateTime.UtcNow.Ticks / 10000L;

		timeUntilNextHandshake -= Time.unscaledDeltaTime;

		if( timeUntilNextHandshake <= 0f )
		{
			timeUntilNextHandshake = HandshakeFrequency;
			
			Handshake();
		}

		//Handle received packets the main thread

		HandleStoredPackets();

		//Kick inactive clients
		
		CheckForHandshakeTimeouts();
	}

	protected virtual void LateUpdate()
	{
		PlayerConnectionStateChange = false;
	}
	
	/// <summary>
	/// Registers a handler under its type byte, replacing any earlier one; the static flag clears
	/// the array only on the first registration.
	/// </summary>
	protected virtual void AddNetFunction(byte type, NetFunction function)
	{
		if( !InitialisedNetFunctionsArray )
		{
			InitialisedNetFunctionsArray = true;

			for( int i=0;i<255;i++ )
			{
				netFunctions[i] = null;
			}
		}

		netFunctions[(int)type] = function;
	}

	/// <summary>
	/// Only the host sends: it copies its level details into the Current* statics, then pushes
	/// seed, roster and level to the others reliably. The argument order must match
	/// SyncSessionInfo's parameters.
	/// </summary>
	public static void SendSessionInfo()
	{
		if( IsMultiplayerAndHost )
		{
			CurrentServerLevelName = ServerListManager.thisServer.levelName;
			CurrentServerLevelInfo = ServerListManager.thisServer.levelInfo;
			CurrentServerUGCLevelInfo = ServerListManager.thisServer.ugcLevelInfo;

			Instance.TNObjectSendMessage(true, SendTarget.Others, false, null, Instance.tnObject, (byte)PTTRNet.RFC_SyncSessionInfo, SessionRandomSeed, NetworkManager.ValidServerPlayerIDs, ServerListManager.thisServer.levelName, ServerListManager.thisServer.levelInfo, ServerListManager.thisServer.ugcLevelInfo);

			Instance.SetServerData();
		}
	}

	protected virtual void Init()
	{
		Debug.LogError("Not Implemented");
	}
	
	protected virtual void PreStartCheck()
	{
		Debug.LogError("Not Implemented");
	}

	protected virtual void CleanUp()
	{
		Debug.LogError("Not Implemented");
	}

	public virtual void SetLocalPlayerName(string playerName)
	{
		Debug.LogError("Not Implemented");
	}

	[SkipRename]
	public virtual void StartServer(byte serverVisibility, string serverName, int gameMode, string mapName, ushort playerLimit, string password, int levelInfo, ulong ugcLevelInfo)
	{
		Debug.LogError("Not Implemented");
	}
	
	[SkipRename]
	public virtual bool JoinServer(ServerInfo serverInfo)
	{
		Debug.LogError("Not Implemented");

		return false;
	}
	
	[SkipRename]
	public virtual void Disconnect()
	{
		Debug.LogError("Not Implemented");
	}

	public virtual void SetGameToBeUnjoinable()
	{
		Debug.LogError("Not Implemented");
	}

	/// <summary>
	/// Appends the player and resends session info so the newcomer gets the host's seed and roster;
	/// on clients SendSessionInfo does nothing.
	/// </summary>
	[SkipRename]
	public virtual void NewPlayerJoined(NetPlayer player)
	{
		Debug.Log("NewPlayerJoined "+player.DebugInfoString);
		
		connectedPlayers.Add( player );
		numPlayers++;

		SendSessionInfo();
	}
	
	[SkipRename]
	public virtual void PlayerRenamed(NetPlayer player, string oldName, string newName)
	{
		player.playerName = newName;
	}
	
	/// <summary>
	/// Removes a player from the roster and destroys their model; if that player was the host, this
	/// peer disconnects and returns to the menu. A null player is logged and otherwise ignored.
	/// </summary>
	[SkipRename]
	public virtual void PlayerDisconnected(NetPlayer player)
	{
		Debug.Log("PlayerDisconnected "+(player != null ? player.DebugInfoString : "null"));
		
		if( player != null )
		{
			PlayerConnectionStateChange = true;
			
			NetSceneManager.Instance.RemoveWaitingPlayer(player);
			
			// The Contains guard stops numPlayers dropping below the list count when the same
			// player is removed twice.
			if( connectedPlayers.Contains( player ) )
			{
				connectedPlayers.Remove( player );
				numPlayers--;
			}
			
			if( player.netPlayerModel != null )
			{
				Destroy(player.netPlayerModel.gameObject);
				
				if( player.netPlayerModel )
				{
					Destroy(player.netPlayerModel);
				}
			}
			
			//if the host disconnected, disconnect and exit to menu
			if( player.host )
			{
				Debug.Log("Host disconnected. Disconnecting and exiting to menu");
				
				Disconnect();
				
				GameManager.LoadMenu(true);
			}
		}
	}

	public virtual void SetServerData()
	{

	}
	
	public virtual ServerInfo[] GetServerList()
	{
		Debug.LogError("Not Implemented");
		return null;
	}

	/// <summary>
	/// Toggles bit 8: 0x100 becomes 0 and 0 becomes 0x100.
	/// </summary>
	public static void SwapCurrentLevelPacketID()
	{
		CurrentLevelPacketID = (CurrentLevelPacketID == 0) ? (uint)0x100 : (uint)0;
	}

	/**
	 * message format:
	 * [array of params]
	 * --type(through write)
	 * --(back to top and recieve params from top of the packet
	 * <-type
	 */
	protected virtual void PreparePacket(byte type, object[] parameters)
	{
		// Rewinds and truncates the shared stream so no bytes from an earlier packet remain; the
		// type byte is written last, where ReceiveMessage looks for it.
		memoryStream.Seek(0, SeekOrigin.Begin);
		memoryStream.SetLength(0);

		binaryWriter.WriteArray(parameters);

		binaryWriter.Write(type);
	}

	protected virtual void PrepareTNObjectPacket(TNObject tnObject, byte rfc, object[] parameters, bool compress = false)
	{
		memoryStream.Position = 0;
		memoryStream.SetLength(0);

		binaryWriter.WriteArray(parameters);

		// Packs the object ID from bit 9 up, the level flag in bit 8 and the RFC in the low byte.
		// For example, uid 5, level 0x100 and rfc 3 give 0xA00 | 0x100 | 3 = 0xB03, which
		// DecodeUID splits back into 5, 0x100 and 3.
		binaryWriter.Write( (tnObject.uid << 9) | CurrentLevelPacketID | rfc );

		binaryWriter.Write( compress ? MessageTypeTNObjectRFCCompressed : MessageTypeTNObjectRFC );
	}

	//This function is for decoding later
	public static void DecodeUID(uint uid, out uint objID, out uint levelID, out byte rfcID)
	{
		// Inverse of the packing in PrepareTNObjectPacket; levelID keeps its 0x100 value rather
		// than being shifted down to 1, matching CurrentLevelPacketID.
		rfcID = (byte)(uid & 0xFF);
		levelID = uid & 0x100;
		objID = uid >> 9;
	}

	//network manager child classes should implement these
	public virtual void TNObjectSendMessage(bool reliable, SendTarget target, bool bufferTCP, object targetPlayer, TNObject tnObject, byte rfc, params object[] parameters)
	{

	}

	/// <summary>
	/// The base send methods have empty bodies, so without a subclass every send, handshake and
	/// ping goes nowhere.
	/// </summary>
	public virtual void SendMessage(bool reliable, SendTarget target, object targetPlayer, byte type, params object[] parameters)
	{

	}

	public virtual void SendBlankPacket(bool reliable, SendTarget target, object targetPlayer = null)
	{
		
	}

	/// <summary>
	/// Only reads the trailing type byte and queues the packet under the lock; decoding waits for
	/// HandleStoredPackets on the main thread. The stored length excludes the type byte, so a
	/// 10-byte array is queued with length 9.
	/// </summary>
	public virtual void ReceiveMessage(byte[] message, string fromIP)
	{
		//just get some info here

		int messageLength = message.Length;

		byte type = message[messageLength - 1];

		lock( receivedPackets )
		{
			receivedPackets.Enqueue( new ReceivedPacket(type, message, messageLength - 1, fromIP) );
		}
	}

	public class ReceivedPacket
	{
		public byte type;
		public byte[] message;
		public int messageLength;
		public string fromIP;

		public ReceivedPacket( byte type, byte[] message, int messageLength, string fromIP )
		{
			this.type = type;
			this.message = message;
			this.messageLength = messageLength;
			this.fromIP = fromIP;
		}
	}

	protected Queue<ReceivedPacket> receivedPackets = new Queue<ReceivedPacket>(100);

	/// <summary>
	/// Copies the queue under the lock and handles the copy unlocked, so ReceiveMessage can keep
	/// enqueueing meanwhile. It then dequeues exactly the count handled, leaving packets that
	/// arrived during handling for the next frame.
	/// </summary>
	protected virtual void HandleStoredPackets()
	{
		ReceivedPacket[] receivedPacketsArray;

		int packets = 0;
		
		lock( receivedPackets )
		{
			packets = receivedPackets.Count;

			if( packets <= 0 )
			{
				return;
			}

			receivedPacketsArray = new ReceivedPacket[packets];

			receivedPacketsArray = receivedPackets.ToArray();
		}

		for( int i=0;i<packets;i++ )
		{
			HandleMessage(receivedPacketsArray[i].type, receivedPacketsArray[i].message, receivedPacketsArray[i].messageLength, receivedPacketsArray[i].fromIP);
		}

		lock( receivedPackets )
		{
			for( int i=0;i<packets;i++ )
			{
				receivedPackets.Dequeue();
			}
		}
	}

	/// <summary>
	/// Types with no registered handler are dropped. The body is copied into the shared stream,
	/// rewound and read as one parameter array, which works because senders write the array first.
	/// </summary>
	protected virtual void HandleMessage(byte type, byte[] message, int messageLength, string fromIP)
	{
		if( netFunctions[type] != null )
		{
			memoryStream.Seek(0, SeekOrigin.Begin);
			memoryStream.SetLength(0);

			binaryWriter.Write(message, 0, messageLength);

			memoryStream.Seek(0, SeekOrigin.Begin);

			netFunctions[type]( binaryReader.ReadArray() );
		}
	}

	/// <summary>
	/// Function ID 0 is refused; any other packet runs only when PTTRNet accepts its RFC for the
	/// level flag it carries.
	/// </summary>
	public virtual void RunObjectFunction(uint uid, params object[] parameters)
	{
		uint objID, gamemodeID;
		byte funcID;

		DecodeUID(uid, out objID, out gamemodeID, out funcID);
		
		if( funcID == 0 )
		{
			Debug.LogError("RunObjectFunction -> funcID == 0");
			return;
		}
		
		if (PTTRNet.PacketAllowedThisSceneID(funcID, gamemodeID))  //If this packet doesnt relate to the scene were in, ignore it
		{
			TNObject.FindAndExecute( 1, objID, funcID, parameters );
		}
	}

	/// <summary>
	/// With no list, only an exact match with the running version passes; otherwise any listed
	/// version does.
	/// </summary>
	public virtual bool IsVersionCompatible(string version)
	{
		if( CompatibleVersions == null || CompatibleVersions.Count == 0 )
		{
			return ( version == PaintTheTownRed.RuntimeVersion );
		}

		for( int i=0;i<CompatibleVersions.Count;i++ )
		{
			if( CompatibleVersions[i] == version )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The 42 passed here selects the [RCC(42)] creation function below.
	/// </summary>
	[SkipRename]
	public static void CreateObject(string prefabName, Vector3 pos, Quaternion rot, bool persistent = false)
	{
		NetObjectManager.Instantiate(42, prefabName, persistent, pos, rot);
	}

	/// <summary>
	/// Copies the prefab name so the instance does not keep Unity's "(Clone)" suffix, then places
	/// it at the given pose.
	/// </summary>
	[Skip][RCC(42)]
	protected static GameObject NetCreateObject (GameObject prefab, Vector3 pos, Quaternion rot)
	{
		GameObject newObject = (GameObject)Instantiate(prefab);
		
		newObject.name = prefab.name;
		
		Transform newObjectTransform = newObject.transform;
		
		newObjectTransform.position = pos;
		
		newObjectTransform.rotation = rot;

		return newObject;
	}

	/// <summary>
	/// Linear search over the first numPlayers entries; returns null when no player has that ID.
	/// </summary>
	public NetPlayer GetNetPlayer(ulong playerID)
	{
		NetPlayer playerFound = null;

		for (int i=0;i<numPlayers;i++)
		{
			if( connectedPlayers[i].playerID == playerID )
			{
				playerFound = connectedPlayers[i];

				break;
			}
		}

		return playerFound;
	}

	/// <summary>
	/// Same search, also giving the list index, or -1 when the player is not found.
	/// </summary>
	public NetPlayer GetNetPlayer(ulong playerID, out int index)
	{
		NetPlayer playerFound = null;

		index = -1;

		for (int i=0;i<numPlayers;i++)
		{
			if( connectedPlayers[i].playerID == playerID )
			{
				playerFound = connectedPlayers[i];

				index = i;

				break;
			}
		}

		return playerFound;
	}

	public NetPlayer GetRandomPlayer()
	{
		if( IsSinglePlayer )
		{
			Debug.LogError("GetRandomPlayer shouldnt be called in single player!");
		}

		// The int Random.Range excludes its max, so the pick runs from 0 to numPlayers - 1.
		return connectedPlayers[UnityEngine.Random.Range(0, numPlayers)];
	}

	public NetPlayer GetRandomLivingPlayer()
	{
		if( IsSinglePlayer )
		{
			Debug.LogError("GetRandomPlayer shouldnt be called in single player!");
		}

		// Starts at a random index and wraps, so every player is checked once; with 3 players and
		// rand 2 the order is 2, 0, 1. The local player's state comes from
		// EntityManager.MainPlayer, others from their model. Returns null when all are dead.
		int rand = UnityEngine.Random.Range(0, numPlayers);

		for( int i=0;i<numPlayers;i++ )
		{
			NetPlayer np = connectedPlayers[(i+rand)%numPlayers];

			if( np.self )
			{
				if( !EntityManager.MainPlayer.IsDead() )
				{
					return np;
				}
			}
			else if( !np.netPlayerModel.IsDead() )
			{
				return np;
			}
		}

		return null;
	}

	/// <summary>
	/// Drops entries older than minTicks; i-- revisits the slot that the next entry shifted into
	/// after RemoveAt.
	/// </summary>
	public static void RemoveRecentServerConnections(long minTicks)
	{
		for( int i=0;i<RecentServerConnections.Count;i++ )
		{
			ServerConnection sc = RecentServerConnections[i];

			if( sc.connectedTime < minTicks )
			{
				RecentServerConnections.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Returns null on an empty list; on equal times the first entry wins.
	/// </summary>
	public static ServerConnection GetOldestRecentServerConnection()
	{
		ServerConnection toReturn = null;

		long oldestTime = long.MaxValue;

		for( int i=0;i<RecentServerConnections.Count;i++ )
		{
			if( RecentServerConnections[i].connectedTime < oldestTime )
			{
				oldestTime = RecentServerConnections[i].connectedTime;

				toReturn = RecentServerConnections[i];
			}
		}

		return toReturn;
	}

	/// <summary>
	/// Refreshes the time of every entry with that server ID, or appends a new entry if none
	/// matches.
	/// </summary>
	public static void AddRecentServerConnection(ulong serverId, long ticks)
	{
		bool alreadyContains = false;

		for( int i=0;i<RecentServerConnections.Count;i++ )
		{
			if( RecentServerConnections[i].serverId == serverId )
			{
				RecentServerConnections[i].connectedTime = ticks;

				alreadyContains = true;
			}
		}

		if( !alreadyContains )
		{
			RecentServerConnections.Add(new ServerConnection(serverId, ticks));
		}
	}

	/// <summary>
	/// With the default window of 200,000,000 ticks, an entry stamped 15 s ago counts as recent and
	/// one stamped 25 s ago does not.
	/// </summary>
	public static bool IsRecentServerConnection(ulong serverId, long withinTicks = RecentConnectionsTicksLength)
	{
		bool toReturn = false;

		for( int i=0;i<RecentServerConnections.Count;i++ )
		{
			if( RecentServerConnections[i].serverId == serverId )
			{
				if( RecentServerConnections[i].connectedTime >= DateTime.Now.Ticks - withinTicks )
				{
					toReturn = true;

					break;
				}
			}
		}

		return toReturn;
	}

	public class ServerConnection
	{
		public ulong serverId;
		public long connectedTime = -1000000;

		public ServerConnection(ulong serverId, long connectedTime)
		{
			this.serverId = serverId;
			this.connectedTime = connectedTime;
		}
	}

	#region NetPlayer stuff

	/// <summary>
	/// Per-peer record shared by the roster, handshake, ping and targeting code.
	/// </summary>
	public class NetPlayer
	{
		public enum State
		{
			Unknown,
			Connecting,
			Connected,
			Disconnected,
			Disconnecting,
			
		}

		public ulong playerID;
		public State state;
		public float lastPingTime;
		
		public string playerName = string.Empty;
		
		public string ipAddress;
		
		public bool host;

		public object implementationObject;
		
		public NetPlayerModel netPlayerModel;

		public bool self;

		public int ping;

		/// <summary>
		/// Milliseconds from GetCurrentTicksAsMS, refreshed by each handshake received from this
		/// peer.
		/// </summary>
		public long lastHandshake;
		
		public bool timedOut;

		public NetPlayer()
		{
			
		}

		/// <summary>
		/// A player whose ID equals this peer's own PlayerID is targeted through
		/// CharacterManager.player rather than a network model.
		/// </summary>
		public IEnemyTarget GetEnemyTarget()
		{
			if( playerID == PlayerID )
			{
				return CharacterManager.player;
			}

			return netPlayerModel;
		}

		public string DebugInfoString
		{
			get
			{
				return playerName+"-"+playerID+"-"+ipAddress;
			}
		}

		/// <summary>
		/// Local player health comes from EntityManager.MainPlayer; remote players rely on
		/// netPlayerModel.
		/// </summary>
		public bool  IsDead()
		{
			if( self )
			{
				return EntityManager.MainPlayer.IsDead();
			}
			else
			{
				return netPlayerModel.IsDead();
			}
		}
	}

	#endregion

	public static void SendChatMessage(string message)
	{
		// Chat goes reliably to the other peers only, not back to this one.
		Instance.TNObjectSendMessage(true, SendTarget.Others, false, null, Instance.tnObject, (byte)PTTRNet.RFC_Chat, message);
	}

	public static void SendChatNotification(string message, Color32 colour)
	{
		Instance.TNObjectSendMessage(true, SendTarget.Others, false, null, Instance.tnObject, (byte)PTTRNet.RFC_ChatNotification, message, colour.r, colour.g, colour.b);
	}

	/// <summary>
	/// The two ChatReceived overloads are told apart by their RFC IDs; the sender's name is
	/// attached on receipt, not sent.
	/// </summary>
	[RFC((byte)PTTRNet.RFC_Chat)]
	protected void ChatReceived(string message)
	{
		if( CurrentPacketSender != null )
		{
			NetChat.AddChatMessage(CurrentPacketSender.playerName, message);
		}
	}

	/// <summary>
	/// Only RGB travels; notifications are shown fully opaque.
	/// </summary>
	[RFC((byte)PTTRNet.RFC_ChatNotification)]
	protected void ChatReceived(string message, byte R, byte G, byte B)
	{
		if( CurrentPacketSender != null )
		{
			NetChat.AddChatNotification(message, new Color32(R, G, B, 255));
		}
	}

	/// <summary>
	/// Stamps LastPingMS and sends unreliable ping requests (byte 0) to all others; replies are
	/// timed against that stamp.
	/// </summary>
	public static void SendPings()
	{
		CurrentMS = DateTime.UtcNow.Ticks / 10000L;

		LastPingMS = CurrentMS;

		Instance.TNObjectSendMessage(false, SendTarget.Others, false, null, Instance.tnObject, (byte)PTTRNet.RFC_Ping, (byte)0);
	}
	
	/// <summary>
	/// Byte 0 is a request, answered with byte 1 to that sender alone; any other byte is a reply,
	/// and its round trip is now minus LastPingMS. For example, a ping sent at 1000 ms with a reply
	/// at 1080 ms gives 80.
	/// </summary>
	[RFC((byte)PTTRNet.RFC_Ping)]
	[Skip]
	protected void PingRequest(byte request)
	{
		if(CurrentPacketSender != null && Instance != null)
		{
			if(request == 0)
			{
				if(CurrentPacketSender.implementationObject != null)
				{
					Instance.TNObjectSendMessage(false, SendTarget.Specific, false, CurrentPacketSender.implementationObject, Instance.tnObject, (byte)PTTRNet.RFC_Ping, (byte)1);
				}
			}
			else
			{
				CurrentMS = DateTime.UtcNow.Ticks / 10000L;
				CurrentPacketSender.ping = (int)(CurrentMS - LastPingMS);

				//A little bit hacky, but gets host ping onto the client to display correctly
				if(CurrentPacketSender.host)
				{
					PingToHost = CurrentPacketSender.ping;
				}
			}
		}
	}

	public static void Handshake()
	{
		// Unreliable and sent to others only; Update calls this once per HandshakeFrequency.
		Instance.TNObjectSendMessage(false, SendTarget.Others, false, null, Instance.tnObject, (byte)PTTRNet.RFC_Handshake, (byte)0);
	}

	/// <summary>
	/// The first handshake from a peer marks it Connected and recomputes AllPlayersConnected; every
	/// handshake refreshes its lastHandshake.
	/// </summary>
	[Skip][RFC((byte)PTTRNet.RFC_Handshake)]
	protected void HandshakeRequest(byte request)
	{
		if( CurrentPacketSender != null )
		{
			if( CurrentPacketSender.state != NetPlayer.State.Connected )
			{
				CurrentPacketSender.state = NetPlayer.State.Connected;

				PlayerConnectionStateChange = true;

				CheckForAllPlayersConnected();
			}

			CurrentPacketSender.lastHandshake = GetCurrentTicksAsMS();
		}
	}

	/// <summary>
	/// Resets every timer to now, so CheckForHandshakeTimeouts gives all peers a fresh 15 seconds.
	/// </summary>
	public static void MakeAllHandshakesCurrent()
	{
		for( int i=0;i<Instance.numPlayers;i++ )
		{
			NetPlayer np = Instance.connectedPlayers[i];
			
			if( np != null )
			{
				np.lastHandshake = GetCurrentTicksAsMS();
			}
		}
	}

	/// <summary>
	/// The local player never times out. At 100,000 ms the cutoff is 85,000, so a last handshake at
	/// 84,000 counts as a timeout.
	/// </summary>
	protected void CheckForHandshakeTimeouts()
	{
		long cutOffTime = GetCurrentTicksAsMS() - MaxHandshakeDelayMS;

		for( int i=0;i<numPlayers;i++ )
		{
			NetPlayer np = connectedPlayers[i];
			
			if( !np.self && np.lastHandshake < cutOffTime )
			{
				Debug.Log(np.playerName+" timed out");
				
				// On the host, a timed-out peer loses its roster slot and is removed, and the
				// host's own session info is reassigned from thisServer.
				if( IsMultiplayerAndHost )
				{
					//remove...

					RemoveValidPlayer(np.playerID);
					
					PlayerDisconnected(np);
					
					//resync session info to tell everyone who left
					SyncSessionInfo(SessionRandomSeed,ValidServerPlayerIDs,ServerListManager.thisServer.levelName,ServerListManager.thisServer.levelInfo,ServerListManager.thisServer.ugcLevelInfo);
				}
				else
				{
					//since we are playing single player - if the host DCs then the server is actually gone - doesnt apply to being host

					np.timedOut = true;

					// A client only marks timed-out peers; losing the host is the only timeout
					// that ends the session.
					if( np.host )
					{
						PlayerDisconnected(np);
					}
				}
			}
		}
	}

	/// <summary>
	/// Stays true unless some non-local peer has not handshaken yet; with no other peers it stays
	/// true.
	/// </summary>
	public static void CheckForAllPlayersConnected()
	{
		AllPlayersConnected = true;

		for( int i=0;i<Instance.numPlayers;i++ )
		{
			NetPlayer np = Instance.connectedPlayers[i];
			
			if( !np.self && np.state != NetPlayer.State.Connected )
			{
				AllPlayersConnected = false;

				break;
			}
		}
	}

	/// <summary>
	/// Handles the host's SendSessionInfo; it replaces the roster array wholesale rather than
	/// merging it.
	/// </summary>
	[Skip][RFC((byte)PTTRNet.RFC_SyncSessionInfo)]
	protected void SyncSessionInfo(int seed, ulong[] validPlayers, string serverLevel, int serverLevelInfo, ulong serverUGCLevelInfo)
	{
		SessionRandomSeed = seed;

		ValidServerPlayerIDs = validPlayers;

		CurrentServerLevelName = serverLevel;
		CurrentServerLevelInfo = serverLevelInfo;
		CurrentServerUGCLevelInfo = serverUGCLevelInfo;
	}

	public static bool IsPlayerIDValid(ulong playerID)
	{
		bool toReturn = false;

		// 0 always returns false because RemoveValidPlayer marks freed slots with 0.
		if( playerID != 0 )
		{
			int l = ValidServerPlayerIDs.Length;
			
			for (int i=0;i<l;i++)
			{
				if (ValidServerPlayerIDs[i] == playerID)
				{
					toReturn = true;
					break;
				}
			}
		}

		return toReturn;
	}

	/// <summary>
	/// Zeroes the first match and keeps the array length, so slot positions stay stable.
	/// </summary>
	public static void RemoveValidPlayer(ulong playerID)
	{
		int l = ValidServerPlayerIDs.Length;

		for (int i=0;i<l;i++)
		{
			if( ValidServerPlayerIDs[i] == playerID )
			{
				ValidServerPlayerIDs[i] = 0;
				break;
			}
		}
	}

	/// <summary>
	/// 100 ns ticks divided by 10,000 give milliseconds.
	/// </summary>
	public static long GetCurrentTicksAsMS()
	{
		return DateTime.UtcNow.Ticks / 10000L; 
	}

	/// <summary>
	/// Fills all four slots, padding missing or null players with 0; two players give [id0, id1, 0,
	/// 0].
	/// </summary>
	public static void SetupConstantPlayerIDArray()
	{
		for( int i=0;i<(int)MaxPlayers;i++ )
		{
			if( i < Instance.connectedPlayers.Count )
			{
				NetPlayer np = Instance.connectedPlayers[i];
				
				if( np != null )
				{
					ConstantPlayerIDs[i] = np.playerID;
				}
				else
				{
					ConstantPlayerIDs[i] = 0;
				}
			}
			else
			{
				ConstantPlayerIDs[i] = 0;
			}
		}
	}

	/// <summary>
	/// Leaves OurPlayerListIndex unchanged when no local entry is found.
	/// </summary>
	public static void SetOurPlayerListIndex()
	{
		for( int i=0;i<Instance.numPlayers;i++ )
		{
			NetPlayer np = Instance.connectedPlayers[i];
			
			if( np != null && np.self )
			{
				OurPlayerListIndex = i;
				break;
			}
		}
	}
}
