// What the co-op, chat, leaderboard and older menu tests share: the game's co-op state a new run starts with, the
// menu objects those scenes would hold (plainest values), and the way in behind the Steam gate: Steam's callbacks and the
// packets its P2P thread would read are handed to the game's own private handlers, as Steam would hand them.
using System;
using System.Collections.Generic;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public abstract class CoopTest : GameTest, IDisposable
{
	protected CoopTest()
	{
		// Static co-op state would otherwise carry over from the previous test in the same
		// process.
		NetChat.ClearMessages();
		NetChat.ChatUpdated = false;
		ServerListManager.thisServer = null;
		NetworkManager.ServerListCompleteCallback = null;
		NetworkManager.CurrentServerLevelName = string.Empty;
		NetworkManager.CurrentServerLevelInfo = -1;
		NetworkManager.CurrentServerUGCLevelInfo = 0;
		NetworkManager.AllPlayersConnected = false;
		FinalMenuMultiplayer.JoinServerID = null;
		CollectErrors();
	}

	// Leaving the game: the managers are destroyed (the network manager disconnects), the lobby Steam would have closed
	// on leaving is forgotten, since Steam is not here to answer LeaveLobby, and the next run starts in standard mode
	// (a co-op level start switches to challenge mode).
	public new void Dispose()
	{
		base.Dispose();
		DifficultyManager.SetMode(false);
		// The field is private, so it is reset by reflection.
		typeof(SteamNetworkManager).GetField("CurrentLobbyID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, CSteamID.Nil);
	}

	// Steam is not running: its start-up fails and the lobby it would hold keeps no data; anything else logged is a fault.
	protected void AssertOnlySteamAbsenceLogged()
	{
		// CollectErrors is called without details here, so these expected Steam messages are
		// removed now.
		errors.RemoveAll(e => e.Contains("SteamAPI_Init() failed") || e.StartsWith("SetLobbyData: Failed to set data."));
		Assert.Empty(errors);
	}

	protected static SteamNetworkManager Net
	{
		get { return (SteamNetworkManager)NetworkManager.Instance; }
	}

	// Steam hands a callback or a call result to the handler the game registered for it.
	protected static void SteamCallback(object handlerOwner, string handler, params object[] data)
	{
		// The handler is found by the arguments' runtime types. Each argument must have exactly
		// the parameter's type, and a null argument throws on GetType.
		Type[] types = Array.ConvertAll(data, d => d.GetType());
		MethodInfo method = handlerOwner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, types, null);
		method.Invoke(handlerOwner, data);
	}

	// The host, alone in a lobby Steam has just created for the hosted game.
	protected static void EnterLobbyAsHost(ulong lobby)
	{
		SteamCallback(Net, "OnLobbyEnter", new LobbyEnter_t { m_ulSteamIDLobby = lobby });
	}

	// Another player in the lobby, as the game adds one when Steam reports a new lobby member; Steam names the player.
	protected static NetworkManager.NetPlayer PlayerJoins(ulong steamID, string name)
	{
		NetworkManager.NetPlayer player = Net.CreatePlayerFromSteamPlayer(new CSteamID(steamID));
		player.playerName = name;
		// The player is marked as connecting before NewPlayerJoined receives it.
		player.state = NetworkManager.NetPlayer.State.Connecting;
		Net.NewPlayerJoined(player);
		return player;
	}

	// A packet another player's game sent with TNObjectSendMessage, as the P2P receive thread reads it off the wire:
	// encoded by the game's own packet writer, queued for the next frame's Update.
	protected static void PacketArrives(NetworkManager.NetPlayer from, uint objectID, byte rfc, params object[] parameters)
	{
		SteamNetworkManager net = Net;
		TNet.TNObject target = TNet.TNObject.Find(1, objectID);
		// The game's writer leaves the encoded packet in its memoryStream. Position is the
		// packet's length.
		Invoke(net, "PrepareTNObjectPacket", target, rfc, parameters, false);
		System.IO.MemoryStream stream = (System.IO.MemoryStream)Field(net, "memoryStream");
		byte[] packet = new byte[(int)stream.Position];
		// GetBuffer returns the whole underlying buffer, longer than what was written, so only
		// Position bytes are copied.
		Array.Copy(stream.GetBuffer(), packet, packet.Length);
		Invoke(net, "AddPacketForProcessing", (byte)0, packet, (CSteamID)from.implementationObject);
	}

	static object Invoke(object owner, string method, params object[] args)
	{
		// Only instance methods that are not public are found. A name with several overloads
		// throws AmbiguousMatchException.
		return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
	}

	protected static object Field(object owner, string field)
	{
		// GetField does not return private fields declared on a base class, so each base type is
		// searched in turn.
		for (Type t = owner.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (f != null)
			{
				return f.GetValue(owner);
			}
		}
		throw new MissingFieldException(owner.GetType().Name, field);
	}
}

static class CoopScenes
{
	// A component on an inactive object of its own with a RectTransform; every empty public field of an engine type
	// gets a fresh object, and every empty field of one of the game's UI types a built one. The caller activates it.
	public static T Build<T>(string name, Transform parent = null, int depth = 0) where T : Component
	{
		return (T)Build(typeof(T), name, parent, depth);
	}

	static Component Build(Type type, string name, Transform parent, int depth)
	{
		GameObject holder = new GameObject(name);
		// The object is inactive, so Awake and OnEnable do not run before the fields are filled.
		holder.SetActive(false);
		if (parent != null)
		{
			holder.transform.SetParent(parent, false);
		}
		holder.AddComponent<RectTransform>();
		// A Selectable gets an Image to draw and a child Label with a Text.
		if (typeof(Selectable).IsAssignableFrom(type))
		{
			holder.AddComponent<Image>();
			GameScenes.UIChild(holder, "Label").AddComponent<Text>();
		}
		if (type == typeof(FinalMenuScrollerButton) || type == typeof(FinalMenuStandardButton))
		{
			// These buttons need a JALVIRIOButton on their object, added before them.
			holder.AddComponent<JALVIRIOButton>();
		}
		Component component = holder.AddComponent(type);
		Fill(component, true, depth);
		// Arrays Fill left empty get contents: five scroller labels (indices 0 to 4) and two tabs
		// with their objects.
		if (component is FinalMenuScrollerButton)
		{
			((FinalMenuScrollerButton)component).labels = new[] { "0", "1", "2", "3", "4" };
		}
		else if (component is TabMenu)
		{
			((TabMenu)component).tabNames = new[] { "HOST", "JOIN" };
			((TabMenu)component).tabObjects = new[] { new GameObject("HostTab"), new GameObject("JoinTab") };
		}
		else if (component is FinalMenuAnyLevelSelect)
		{
			((FinalMenuAnyLevelSelect)component).subscribedUGCPanel.AddComponent<CanvasGroup>();
		}
		return component;
	}

	// Gives every empty public field of the target a fresh object of its own, three levels down at most: an empty array,
	// a child GameObject or RectTransform, a built component of an engine type or, with gameTypes, of one of the game's;
	// the game's [Serializable] structs the target holds (property panels) are filled the same way.
	public static void Fill(object target, bool gameTypes, int depth = 0, Transform parent = null)
	{
		// Parent defaults to the target's transform. A struct target has none, so the recursive
		// call below passes one; without it the cast throws.
		parent = parent ?? ((Component)target).transform;
		foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type type = field.FieldType;
			object value = field.GetValue(target);
			// Only null arrays are replaced; existing arrays keep their contents.
			if (type.IsArray && value == null)
			{
				field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
			}
			else if (type == typeof(GameObject) && (GameObject)value == null)
			{
				GameObject child = new GameObject(field.Name);
				child.AddComponent<RectTransform>();
				child.transform.SetParent(parent, false);
				field.SetValue(target, child);
			}
			else if (typeof(Component).IsAssignableFrom(type) && (Component)value == null && depth < 3
				&& !type.IsAbstract && (type.Namespace == null ? gameTypes : type.Namespace.StartsWith("UnityEngine")))
			{
				// A Transform cannot be added as a component. A child's RectTransform stands in.
				if (typeof(Transform).IsAssignableFrom(type))
				{
					GameObject child = new GameObject(field.Name);
					child.transform.SetParent(parent, false);
					field.SetValue(target, child.AddComponent<RectTransform>());
					continue;
				}
				// A field typed Renderer gets a MeshRenderer.
				Component built = Build(type == typeof(Renderer) ? typeof(MeshRenderer) : type, field.Name, parent, depth + 1);
				// Components built for fields are activated at once. Only the outermost one is
				// left for the caller.
				built.gameObject.SetActive(true);
				field.SetValue(target, built);
			}
			else if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.IsDefined(typeof(SerializableAttribute)) && type.Namespace == null && depth < 3)
			{
				// Value is a boxed copy of the struct. Fill changes the box, and the next line
				// writes it back, or the changes would be lost.
				Fill(value, gameTypes, depth + 1, parent);
				field.SetValue(target, value);
			}
		}
	}

	// The co-op panel of the main menu: level choice, server type and player count, server and player lists.
	public static FinalMenuMultiplayer CreateMultiplayerMenu()
	{
		FinalMenuMultiplayer menu = Build<FinalMenuMultiplayer>("Coop");
		menu.connectedObjectsHost = new[] { new GameObject("HostPanel") };
		menu.connectedObjectsClient = new[] { new GameObject("ClientPanel") };
		// The server entry template goes under serverListScrollContent, which Build's Fill
		// created.
		menu.serverEntryTemplate = Build<FinalMenuServerEntryUI>("ServerEntry", menu.serverListScrollContent).gameObject;
		menu.playerListEntryTemplate = Build<ConnectedPlayerEntryUI>("PlayerEntry", menu.transform).gameObject;
		menu.gameObject.SetActive(true);
		return menu;
	}
}
