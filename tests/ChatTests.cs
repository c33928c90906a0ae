using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class ChatTests : CoopTest
{
	NetworkManager.NetPlayer bob;

	// In a co-op lobby (hosting, Bob joined) with the chat box of the menu scene.
	ChatUI OpenChatInLobby()
	{
		GameScenes.StartGame();
		Net.StartServer(0, "Ann's Game", 1, "Disco", 2, null, -1, 0);
		EnterLobbyAsHost(1000);
		bob = PlayerJoins(76561198000000002, "Bob");
		// The chat input can only be selected, as checked below, with an EventSystem present.
		new GameObject("EventSystem").AddComponent<EventSystem>();
		ChatUI chat = CoopScenes.Build<ChatUI>("Chat");
		chat.gameObject.SetActive(true);
		Host.Step();
		return chat;
	}

	// Job 20: Y opens the chat line, Enter sends it (shown at once, sent to the others); Bob's answer comes in over the
	// wire and is shown under it.
	[Fact]
	public void TypingAMessageShowsItAndTheAnswerArrives()
	{
		ChatUI chat = OpenChatInLobby();

		GameScenes.Press(KeyCode.Y);
		Assert.True(chat.typing);
		// While the line is open, the player cannot be controlled.
		Assert.False(PTTRPlayer.CanControl);
		Assert.Same(chat.chatInput.gameObject, EventSystem.current.currentSelectedGameObject);

		// The surrounding spaces are trimmed from the shown line.
		chat.chatInput.text = " anyone for Disco? ";
		GameScenes.Press(KeyCode.Return);
		Assert.False(chat.typing);
		Assert.Equal(string.Empty, chat.chatInput.text);
		// Steam is not running, so the local player is shown as NonSteam.
		Assert.Equal("<size=16><b>NonSteam:</b></size> anyone for Disco?\n", chat.chatList.text);

		PacketArrives(bob, 1, PTTRNet.RFC_Chat, "sure");
		Host.Run(2);
		Assert.Equal("<size=16><b>NonSteam:</b></size> anyone for Disco?\n<size=16><b>Bob:</b></size> sure\n", chat.chatList.text);
		Assert.True(PTTRPlayer.CanControl);
		AssertOnlySteamAbsenceLogged();
	}

	// Escape drops the line unsent and an empty line is not sent; a coloured notice from the host arrives as three
	// colour bytes and keeps its colour; the box shows the last 15 lines; a new chat box drops the old notices.
	[Fact]
	public void ChatSendsOnlyRealLinesAndShowsNoticesInTheirColour()
	{
		ChatUI chat = OpenChatInLobby();
		GameScenes.Press(KeyCode.Y);
		chat.chatInput.text = "never mind";
		GameScenes.Press(KeyCode.Escape);
		GameScenes.Press(KeyCode.Y);
		chat.chatInput.text = "   ";
		GameScenes.Press(KeyCode.Return);
		// Neither the line dropped with Escape nor the blank line reached the messages.
		Assert.Empty(NetChat.Messages);

		// Color.yellow is (1, 0.92, 0.016). As bytes that is 255, 235 and 4, which is the #FFEB04
		// shown below.
		Color32 yellow = Color.yellow;
		PacketArrives(bob, 1, PTTRNet.RFC_ChatNotification, "Auto-start in 10 seconds", yellow.r, yellow.g, yellow.b);
		Host.Run(2);
		Assert.Equal("<size=16><color=#FFEB04><b>Auto-start in 10 seconds</b></color></size>\n", chat.chatList.text);

		for (int i = 1; i <= 15; i++)
		{
			NetChat.AddChatMessage("Bob", "line " + i);
		}
		Host.Step();
		Assert.StartsWith("<size=16><b>Bob:</b></size> line 1\n", chat.chatList.text);
		Assert.EndsWith("line 15\n", chat.chatList.text);

		ChatUI next = CoopScenes.Build<ChatUI>("NextChat");
		next.gameObject.SetActive(true);
		Host.Step();
		// The fifteen messages outlive the chat box. The notice is not among them, so the new box
		// never shows it.
		Assert.Equal(15, NetChat.Messages.Count);
		Assert.DoesNotContain("Auto-start", next.chatList.text);
		AssertOnlySteamAbsenceLogged();
	}
}
