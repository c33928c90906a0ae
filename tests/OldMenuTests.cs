using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OldMenuTests : CoopTest
{
	// Job 33: the older server browser reads the list from the list server (here a small HTTP server on this machine, at
	// the address setting). A failed download is reported to it, which clears the list it showed, and it can ask again.
	// The list's lines are read into servers (nine fields; a short line is refused), servers not updated within 10 s of
	// the list's time are dropped, and the browser lists the rest nearest first, those not yet pinged last.
	[Fact]
	public void TheServerBrowserReadsTheListServerAfterAFailedDownloadAndListsNearestFirst()
	{
		TcpListener port = new TcpListener(IPAddress.Loopback, 0);
		port.Start();
		string address = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/lobby/servers/";
		port.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add(address);
		server.Start();
		string[] answers =
		{
			null,
			"1000<br>7;Ann's Game;127.0.0.1;0;1;4;2;0.7.2;1000<br>8;Bob's Game;127.0.0.1;1;2;2;1;0.7.2;995<br>"
				+ "9;Old Game;127.0.0.1;0;1;4;1;0.6.1;980<br>10;Broken;127.0.0.1<br>",
		};
		Task.Run(() =>
		{
			foreach (string answer in answers)
			{
				HttpListenerContext request = server.GetContext();
				request.Response.StatusCode = answer == null ? 503 : 200;
				byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
				request.Response.OutputStream.Write(body, 0, body.Length);
				request.Response.Close();
			}
		});
		string baseURL = ServerListManager.BaseURL;
		ServerListManager.BaseURL = address;
		GameObject menu = new GameObject("Menu");
		menu.AddComponent<ServerListManager>();
		ServerBrowser browser = menu.AddComponent<ServerBrowser>();
		ServerBrowser.serverList.Add(new ServerInfo { serverName = "Gone" });
		try
		{
			browser.RefreshServers();
			Assert.True(ServerListManager.IsDownloadingList);
			RunUntil(() => !ServerListManager.IsDownloadingList);
			Assert.Empty(ServerBrowser.serverList);
			browser.RefreshServers();
			RunUntil(() => !ServerListManager.IsDownloadingList);
			Assert.Equal(new[] { "Ann's Game", "Bob's Game" }, ServerBrowser.serverList.Select(s => s.serverName).OrderBy(n => n));
		}
		finally
		{
			ServerListManager.BaseURL = baseURL;
			server.Close();
		}
		Assert.Single(errors);
		ServerInfo ann = ServerBrowser.serverList.Single(s => s.serverID == 7);
		ServerInfo bob = ServerBrowser.serverList.Single(s => s.serverID == 8);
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
