/*
 * Keeps the chat history in a static list shared by every caller and formats the latest entries as
 * Unity rich text. Adding a message or notification sets ChatUpdated, which stays set until a
 * caller clears it.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class NetChat
{
    public struct ChatMessage
    {
        public enum Type
        {
            Message,
            Notification
        }

        public string playerName;
        public string chatMessage;
        public Type type;
        public Color colour;

        public ChatMessage(string playerName, string chatMessage)
        {
            this.playerName = playerName;
            this.chatMessage = chatMessage;
            this.type = Type.Message;
            colour = Color.white;
        }

        public ChatMessage(string playerName, string chatMessage, Type type, Color colour)
        {
            this.playerName = playerName;
            this.chatMessage = chatMessage;
            this.type = type;
            this.colour = colour;
        }
    }

    /// <summary>
    /// Player lines show a bold name at size 16, notifications are bold text in a hex colour; each
    /// ends with a newline.
    /// </summary>
    private const string ChatMessageStringFormat = "<size=16><b>{0}:</b></size> {1}\n";
    private const string ChatNotificationStringFormat = "<size=16><color={0}><b>{1}</b></color></size>\n";

    public static bool ChatUpdated = false;
    private static StringBuilder stringBuilder = new StringBuilder();

    public static List<ChatMessage> Messages = new List<ChatMessage>();

    public static void AddChatMessage(string playerName, string chatMessage)
    {
        Messages.Add(new ChatMessage(playerName, chatMessage));
        ChatUpdated = true;
    }

    public static void AddChatNotification(string chatMessage, Color colour)
    {
        Messages.Add(new ChatMessage(null, chatMessage, ChatMessage.Type.Notification, colour));
        ChatUpdated = true;
    }

    /// <summary>
    /// Does not set ChatUpdated, so code polling that flag sees no change until the next entry is
    /// added.
    /// </summary>
    public static void ClearMessages()
    {
        Messages.Clear();
    }

    public static string ChatMessagesAsString(int numRecentMessages = 10)
    {
        // Setting Capacity to 0 after Length 0 releases the previous buffer on each call.
        stringBuilder.Length = 0;
        stringBuilder.Capacity = 0;

        int count = Messages.Count;
        // Keeps only the last numRecentMessages entries; e.g. 20 messages with 15 requested starts
        // at index 5, and fewer than 15 starts at 0.
        int start = count - numRecentMessages;

        if(start < 0)
        {
            start = 0;
        }

        for(int i = start; i < count; i ++)
        {
            // Notifications are recognised by a null playerName rather than by type.
            if (Messages[i].playerName == null)
            {
                stringBuilder.Append(string.Format(ChatNotificationStringFormat, JALVIRIOMath.ColorToRGBHex(Messages[i].colour), Messages[i].chatMessage));
            }
            else
            {
                stringBuilder.Append(string.Format(ChatMessageStringFormat, Messages[i].playerName, Messages[i].chatMessage));
            }
        }

        return stringBuilder.ToString();
    }

    public static void ClearNotifications()
    {
        // Walks backwards so RemoveAt does not shift unvisited entries and skip any.
        for(int i = Messages.Count - 1; i >= 0; i --)
        {
            if (Messages[i].type == ChatMessage.Type.Notification)
            {
                Messages.RemoveAt(i);
            }
        }
    }
}
