using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MultiplayerTests : CoopTest
{
	// Job 17: the host picks a level and hosts; Steam enters the new lobby; a friend joins and shows in the player list.
	[Fact]
	public void HostingAGameOpensALobbyAndListsWhoJoins()
	{
		GameScenes.StartGame();
		FinalMenuMultiplayer menu = CoopScenes.CreateMultiplayerMenu();
		menu.anyLevelSelect.scrollerScenario.Index = 2;
		Host.Step();

		menu.ButtonHostPublic();
		ServerInfo server = ServerListManager.thisServer;
		Assert.Equal("NonSteam's Game", server.serverName);
		Assert.Equal("Prison", server.levelName);
		Assert.Equal(2, server.maxPlayers);
		Assert.Equal(PaintTheTownRed.RuntimeVersion, server.version);
		Assert.False(NetworkManager.IsMultiplayer);

		EnterLobbyAsHost(1000);
		Assert.True(NetworkManager.IsMultiplayerAndHost);
		Assert.Equal(new CSteamID(1000), server.data);
		NetworkManager.NetPlayer bob = PlayerJoins(76561198000000002, "Bob");
		Assert.Equal(new ulong[] { 76561198000000002 }, NetworkManager.ValidServerPlayerIDs);
		Assert.Equal("Prison", NetworkManager.CurrentServerLevelName);

		Host.Step();
		Assert.True(menu.connectedObjectsHost[0].activeSelf);
		Assert.False(menu.connectedObjectsClient[0].activeSelf);
		Assert.Equal("DISCONNECT", menu.backButton.Label);
		ConnectedPlayerEntryUI[] entries = Object.FindObjectsOfType<ConnectedPlayerEntryUI>();
		Assert.Single(entries);
		Assert.Equal("Bob", entries[0].textName.text);

		menu.ButtonBack();
		Assert.True(NetworkManager.IsSinglePlayer);
		Assert.Equal(0, NetworkManager.Instance.numPlayers);
		AssertOnlySteamAbsenceLogged();
	}

	// Job 18: the list Steam's lobby search gives is shown (a lobby of another version cannot be joined); joining one
	// enters it as a client.
	[Fact]
	public void JoiningAGameFromTheListEntersItsLobbyAsAClient()
	{
		GameScenes.StartGame();
		FinalMenuMultiplayer menu = CoopScenes.CreateMultiplayerMenu();
		Host.Step();
		Assert.NotNull(NetworkManager.ServerListCompleteCallback); // the list refreshes while not connected

		ServerInfo ann = new ServerInfo("Ann's Game", 0, 1, "Disco", 4, 1, PaintTheTownRed.RuntimeVersion);
		ann.data = new CSteamID(2000);
		ServerInfo old = new ServerInfo("Old Game", 0, 1, "Prison", 2, 1, "0.6.1");
		old.data = new CSteamID(3000);
		NetworkManager.ServerListCompleteCallback(true, new[] { ann, old });
		FinalMenuServerEntryUI[] entries = Object.FindObjectsOfType<FinalMenuServerEntryUI>();
		Assert.Equal(2, entries.Length);
		FinalMenuServerEntryUI annEntry = System.Array.Find(entries, e => e.textName.text == "Ann's Game");
		FinalMenuServerEntryUI oldEntry = System.Array.Find(entries, e => e.textName.text == "Old Game");
		Assert.Equal("1/4", annEntry.textPlayers.text);
		Assert.Equal("Wrong Version (0.6.1)", oldEntry.textError.text);

		oldEntry.JoinButton();
		Assert.Null(FinalMenuMultiplayer.JoinServerID);
		annEntry.JoinButton();
		Assert.Equal(new CSteamID(2000), FinalMenuMultiplayer.JoinServerID);

		SteamCallback(Net, "OnLobbyEnter", new LobbyEnter_t { m_ulSteamIDLobby = 2000 }, false);
		Assert.True(NetworkManager.IsMultiplayerAndNotHost);
		Host.Step();
		Assert.True(menu.connectedObjectsClient[0].activeSelf);
		Assert.False(menu.connectedObjectsHost[0].activeSelf);
		Assert.False(menu.tabMenu.tabObjects[0].activeSelf);
		Assert.Equal("DISCONNECT", menu.backButton.Label);
		AssertOnlySteamAbsenceLogged();
	}

	// Job 19: the host starts a co-op level; it waits for the client, whose "level loaded" packet (RFC 230) comes in over
	// the wire, is decoded and run on the scene manager; then the host loads the level under a new packet id.
	[Fact]
	public void TheHostLoadsTheLevelOnceTheClientReportsIn()
	{
		GameScenes.StartGame();
		Net.StartServer(0, "Ann's Game", 1, "Disco", 2, null, -1, 0);
		EnterLobbyAsHost(1000);
		NetworkManager.NetPlayer bob = PlayerJoins(76561198000000002, "Bob");
		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		uint packetID = NetworkManager.CurrentLevelPacketID;

		GameManager.LoadLevel("Disco-Standard");
		Host.Run(3);
		Assert.True(NetSceneManager.Instance.IsLoading());
		Assert.Equal("FinalMenu", SceneManager.GetActiveScene().name);
		AssertOnlySteamAbsenceLogged();

		PacketArrives(bob, 1, PTTRNet.RFC_LoadLevel, -1, -1, 0UL, -1, false, bob.playerID, false, 0, byte.MaxValue);
		Host.Step();
		Assert.Equal("Disco-Standard", SceneManager.GetActiveScene().name);
		Assert.NotEqual(packetID, NetworkManager.CurrentLevelPacketID);
		Assert.False(NetSceneManager.Instance.IsLoading());

		// In the level, a client's blows reach the host as damage from that player: the enemy turns on the client's
		// model (left inactive: the parts of its prefab are not here), and the kill is not the host player's.
		PTTRPlayer player = BrawlScenes.CreatePlayer();
		GameObject model = new GameObject("Bob");
		model.SetActive(false);
		bob.netPlayerModel = model.AddComponent<NetPlayerModel>();
		Enemy enemy = BrawlScenes.CreateEnemy(new Vector3(0f, 0f, 3f));
		enemy.gameObject.AddComponent<TNet.TNObject>().uid = 30;
		Host.Step();
		PacketArrives(bob, 30, PTTRNet.RFC_EnemyDamage, 0.25f, Vector3.forward, true);
		Host.Step();
		Assert.Same(bob.netPlayerModel, enemy.GetTarget());
		PacketArrives(bob, 30, PTTRNet.RFC_EnemyDamage, 1000f, Vector3.forward, true);
		Host.Step();
		Assert.True(enemy.isDead);
		Assert.Equal(0f, player.power);
	}

	// A joining player counts as connected once its handshake comes in; packets from someone not in the game are not
	// run; a level packet sent before the host moved to the next level is dropped, the same packet for the current
	// level is run.
	[Fact]
	public void PacketsRunOnlyFromPlayersInTheGameAndForTheCurrentLevel()
	{
		GameScenes.StartGame();
		Net.StartServer(0, "Ann's Game", 1, "Disco", 2, null, -1, 0);
		EnterLobbyAsHost(1000);
		NetworkManager.NetPlayer bob = PlayerJoins(76561198000000002, "Bob");
		Assert.False(NetworkManager.AllPlayersConnected);
		PacketArrives(bob, 1, PTTRNet.RFC_Handshake, (byte)0);
		Host.Step();
		Assert.Equal(NetworkManager.NetPlayer.State.Connected, bob.state);
		Assert.True(NetworkManager.AllPlayersConnected);

		NetworkManager.NetPlayer stranger = new NetworkManager.NetPlayer { playerID = 76561198000000009, implementationObject = new CSteamID(76561198000000009) };
		PacketArrives(stranger, 1, PTTRNet.RFC_Chat, "let me in");
		Host.Step();
		Assert.Empty(NetChat.Messages);

		byte[] broken = { 1, 2, 3 };
		PacketArrives(bob, 1, PTTRNet.RFC_HostReceiveVoxelObjectChange, 5u, broken);
		NetworkManager.SwapCurrentLevelPacketID();
		Host.Step();
		AssertOnlySteamAbsenceLogged();
		PacketArrives(bob, 1, PTTRNet.RFC_HostReceiveVoxelObjectChange, 5u, broken);
		Host.Step();
		Assert.Equal(new[] { "ClientSyncBlocks: Failed to decompress newBlocks data" }, errors);
	}

	// Quick join searches until Steam's lobby search comes back empty; a list refresh that Steam answers with no lobbies
	// clears the servers shown before.
	[Fact]
	public void QuickJoinAndRefreshEndWhenSteamFindsNoLobby()
	{
		GameScenes.StartGame();
		FinalMenuMultiplayer menu = CoopScenes.CreateMultiplayerMenu();
		menu.ButtonQuickJoin();
		Host.Step();
		Assert.True(NetworkManager.Instance.IsTryingToConnect);
		Assert.StartsWith("SEARCHING", menu.findGameButton.Label);
		SteamCallback(Net, "OnLobbyMatchList", new LobbyMatchList_t { m_nLobbiesMatching = 0 }, false);
		Host.Step();
		Assert.True(NetworkManager.FailedToFindMatchOnLastAttempt);
		Assert.False(NetworkManager.Instance.IsTryingToConnect);
		Assert.Equal("QUICK JOIN", menu.findGameButton.Label);

		ServerInfo ann = new ServerInfo("Ann's Game", 0, 1, "Disco", 4, 1, PaintTheTownRed.RuntimeVersion);
		ann.data = new CSteamID(2000);
		NetworkManager.ServerListCompleteCallback(true, new[] { ann });
		Host.Step();
		Assert.Single(Object.FindObjectsOfType<FinalMenuServerEntryUI>());
		menu.ButtonRefresh();
		SteamCallback(Net, "OnLobbyMatchList", new LobbyMatchList_t { m_nLobbiesMatching = 0 }, false);
		Host.Run(2);
		Assert.Empty(Object.FindObjectsOfType<FinalMenuServerEntryUI>());
		Assert.Empty(menu.serverList);
		AssertOnlySteamAbsenceLogged();
	}
}
