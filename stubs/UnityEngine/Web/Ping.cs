// Stand-in for UnityEngine's Ping (Unity is not here): there is no network, so a ping never answers
// (isDone stays false, time is -1) and callers time out.
using System;

namespace UnityEngine
{
	public sealed class Ping
	{
		public Ping(string address) { }

		public bool isDone { get { return false; } }
		public int time { get { return -1; } }

		public void DestroyPing() { }
	}
}
