// Stand-in for TNet's TNManager, GameClient, Packet, Tools, UnityTools and DataNode (Tasharen Network).
// One process and no server: TNManager answers as TNet does offline (not connected, no UDP, no other players) and
// GameClient sends nothing. UnityTools.LoadPrefab loads through Resources (null for a missing prefab), GetDummyObject
// and Instantiate (with the rigidbody's velocities) work as in TNet. DataNode keeps a name/value tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

namespace TNet
{
	public enum Packet
	{
		RequestPing,
	}

	public static class TNManager
	{
		// TNet keeps the other players in a list; offline there are none.
		public sealed class PlayerList
		{
			public int size;
		}

		static readonly PlayerList mPlayers = new PlayerList();
		static readonly GameClient mClient = new GameClient();

		public static int lastChannelID
		{
			get { return 0; }
		}

		public static bool isConnected
		{
			get { return false; }
		}

		public static bool canUseUDP
		{
			get { return false; }
		}

		public static GameClient client
		{
			get { return mClient; }
		}

		public static PlayerList players
		{
			get { return mPlayers; }
		}

		// No sockets are opened here.
		public static bool StartUDP(int udpPort)
		{
			return false;
		}

		public static void StopUDP()
		{
		}
	}

	public class GameClient
	{
		readonly MemoryStream mStream = new MemoryStream();
		BinaryWriter mWriter;

		public BinaryWriter BeginSend(Packet type)
		{
			if (mWriter == null) mWriter = new BinaryWriter(mStream);
			mStream.SetLength(0);
			mWriter.Write((byte)type);
			return mWriter;
		}

		// Not connected: the packet is dropped.
		public void EndSend(IPEndPoint target)
		{
			mStream.SetLength(0);
		}
	}

	public static class Tools
	{
		public static IPEndPoint ResolveEndPoint(string address, int port)
		{
			if (string.IsNullOrEmpty(address)) return null;
			IPAddress ip;
			if (IPAddress.TryParse(address, out ip)) return new IPEndPoint(ip, port);
			try
			{
				IPAddress[] ips = Dns.GetHostAddresses(address);
				return (ips.Length > 0) ? new IPEndPoint(ips[0], port) : null;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}

	public static class UnityTools
	{
		static GameObject mDummy;

		public static GameObject LoadPrefab(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			return Resources.Load(path) as GameObject;
		}

		// An inactive object with a TNObject, kept across scene loads, used when a prefab cannot be found.
		public static GameObject GetDummyObject()
		{
			if (mDummy == null)
			{
				mDummy = new GameObject("Dummy Network Object");
				mDummy.SetActive(false);
				mDummy.AddComponent<TNObject>();
				UnityEngine.Object.DontDestroyOnLoad(mDummy);
			}
			return mDummy;
		}

		public static GameObject Instantiate(GameObject go, Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity)
		{
			if (go == null) return null;
			go = UnityEngine.Object.Instantiate(go, pos, rot) as GameObject;
			Rigidbody rb = go.GetComponent<Rigidbody>();
			if (rb != null)
			{
				bool kinematic = rb.isKinematic;
				rb.isKinematic = false;
				rb.velocity = velocity;
				rb.angularVelocity = angularVelocity;
				rb.isKinematic = kinematic;
			}
			return go;
		}
	}

	public class DataNode
	{
		public string name;
		public object value;
		public List<DataNode> children = new List<DataNode>();

		public DataNode()
		{
		}

		public DataNode(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public DataNode AddChild(string name, object value)
		{
			DataNode child = new DataNode(name, value);
			children.Add(child);
			return child;
		}
	}
}
