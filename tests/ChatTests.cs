using UnityEngine;
using Xunit;

public class ChatTests : GameTest
{
	public ChatTests()
	{
		NetChat.ClearMessages();
	}

	[Fact]
	public void ChatShowsTheRecentLinesAndColoursNotifications()
	{
		for (int i = 1; i <= 11; i++)
		{
			NetChat.AddChatMessage("bob", "line " + i);
		}
		// a notification sent by the host arrives as three colour bytes
		Color32 sent = Color.yellow;
		NetChat.AddChatNotification("Auto-start in 10 seconds", new Color32(sent.r, sent.g, sent.b, 255));

		string shown = NetChat.ChatMessagesAsString(3);
		Assert.Equal("<size=16><b>bob:</b></size> line 10\n<size=16><b>bob:</b></size> line 11\n"
			+ "<size=16><color=#FFEB04><b>Auto-start in 10 seconds</b></color></size>\n", shown);
		Assert.StartsWith("<size=16><b>bob:</b></size> line 1\n", NetChat.ChatMessagesAsString(20));

		NetChat.ClearNotifications();
		Assert.Equal(11, NetChat.Messages.Count);
		Assert.DoesNotContain("Auto-start", NetChat.ChatMessagesAsString(20));
	}
}
