using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OldMenuTests : CoopTest
{
	// Job 33: the older server browser asks the list server (its address set to this machine); the request fails, as
	// offline, and the browser can ask again.
	[Fact]
	public void TheServerBrowserAsksTheListServerAgainAfterAFailedDownload()
	{
		ServerListManager.BaseURL = "http://127.0.0.1/lobby/servers/";
		GameObject menu = new GameObject("Menu");
		menu.AddComponent<ServerListManager>();
		ServerBrowser browser = menu.AddComponent<ServerBrowser>();

		browser.RefreshServers();
		Assert.True(ServerListManager.IsDownloadingList);
		Host.Run(3);
		Assert.False(ServerListManager.IsDownloadingList);
		Assert.Empty(ServerBrowser.serverList);
		browser.RefreshServers();
		Assert.True(ServerListManager.IsDownloadingList);
		Host.Run(3);
		Assert.False(ServerListManager.IsDownloadingList);
		AssertOnlySteamAbsenceLogged();
	}

	// The list server's lines are read into servers (nine fields; a short line is refused), servers not updated within
	// 10 s of the list's time are dropped, and the browser lists the rest nearest first, those not yet pinged last.
	[Fact]
	public void ServerListLinesAreReadAndListedNearestFirst()
	{
		GameObject menu = new GameObject("Menu");
		ServerListManager manager = menu.AddComponent<ServerListManager>();
		ServerBrowser browser = menu.AddComponent<ServerBrowser>();
		string[] lines =
		{
			"7;Ann's Game;127.0.0.1;0;1;4;2;0.7.2;1000",
			"8;Bob's Game;127.0.0.1;1;2;2;1;0.7.2;995",
			"9;Old Game;127.0.0.1;0;1;4;1;0.6.1;980",
			"10;Broken;127.0.0.1",
		};
		foreach (string line in lines)
		{
			ServerInfo server = new ServerInfo();
			if (server.SetData(line))
			{
				manager.servers[server.serverID] = server;
			}
		}
		Assert.Single(errors);
		manager.RemoveOutOfDateServers(1000);
		Assert.Equal(new uint[] { 7, 8 }, manager.servers.Keys.OrderBy(k => k));
		ServerInfo ann = manager.servers[7];
		ServerInfo bob = manager.servers[8];
		Assert.Equal("Ann's Game", ann.serverName);
		Assert.Equal(4, ann.maxPlayers);
		Assert.Equal(2, ann.numPlayers);
		Assert.False(ann.hasPassword);
		Assert.True(bob.hasPassword);
		Assert.Equal(ServerInfo.GameModeArena, bob.gameMode);

		ServerInfo near = new ServerInfo { serverName = "Near", ping = 30 };
		ann.ping = 80;
		bob.ping = -1;
		browser.GotServerList(true, new[] { bob, ann, near });
		Assert.Equal(new[] { "Near", "Ann's Game", "Bob's Game" }, ServerBrowser.serverList.Select(s => s.serverName));
	}

	// The microfiche reader scrolls to the wanted newspaper and stops on it, also when turned back while scrolling.
	[Fact]
	public void TheMicroficheStopsOnTheWantedNewspaper()
	{
		new GameObject("Camera").AddComponent<AmplifyMotionEffect>();
		MicroficheScroller scroller = CoopScenes.Build<MicroficheScroller>("Microfiche");
		scroller.images = new[] { CoopScenes.Build<RawImage>("Frame0"), CoopScenes.Build<RawImage>("Frame1"), CoopScenes.Build<RawImage>("Frame2") };
		scroller.inBetweenImages = new Texture[] { new Texture2D(4, 4), new Texture2D(4, 4) };
		scroller.gameObject.SetActive(true);
		Texture disco = new Texture2D(4, 4);
		Texture prison = new Texture2D(4, 4);

		scroller.ScrollToImage(disco, 2f, true);
		Host.Run(5);
		scroller.ScrollToImage(prison, 2f, false);
		for (int frames = 0; scroller.isScrolling && frames < 1200; frames++)
		{
			Host.Step();
		}
		Assert.False(scroller.isScrolling);
		Assert.Same(prison, scroller.images[1].texture);
		Assert.Empty(errors);
	}
}
