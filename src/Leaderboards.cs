/*
 * Keeps one Leaderboard object per name and per Type, which GetLeaderboard creates on the first
 * request. The static helpers use it to register callbacks or start downloads. A Leaderboard's
 * DownloadScores picks the StatsManager request from its type, and scoresDownloaded stores the
 * returned entries and then notifies the registered callbacks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Steamworks;

public class Leaderboards
{
	public enum Type
	{
		Global = 0,
		Friends,
		NearPlayer,
	}

	/// <summary>
	/// There is one dictionary per Type value, indexed by (int)type, so this array's order must
	/// follow the enum values 0, 1 and 2.
	/// </summary>
	public static Dictionary<string, Leaderboard>[] leaderboards = new Dictionary<string, Leaderboard>[]
	{
		new Dictionary<string, Leaderboard>(40),
		new Dictionary<string, Leaderboard>(40),
		new Dictionary<string, Leaderboard>(40),
	};

	public static void RegisterCallback(string leaderboardName, Type type, Leaderboard.CompleteCallback callback)
	{
		// Null or empty names are ignored, so no entry is created for them.
		if (!string.IsNullOrEmpty(leaderboardName))
		{
			var leaderboard = GetLeaderboard(leaderboardName, type);
			leaderboard.RegisterCallback(callback);
		}
	}

	public static void UnregisterCallback(string leaderboardName, Type type, Leaderboard.CompleteCallback callback)
	{
		if (!string.IsNullOrEmpty(leaderboardName))
		{
			var leaderboard = GetLeaderboard(leaderboardName, type);
			leaderboard.UnregisterCallback(callback);
		}
	}

	public static void DownloadScores(string leaderboardName, Type type)
	{
		if (!string.IsNullOrEmpty(leaderboardName))
		{
			var leaderboard = GetLeaderboard(leaderboardName, type);
			leaderboard.DownloadScores();
		}
	}

	public static Leaderboard GetLeaderboard(string leaderboardName, Type type)
	{
		Leaderboard leaderboard = null;
		// On a cache miss, the entry is created with its name and type and stored, so later calls
		// with the same name and type share one object and its callbacks.
		if (!leaderboards[(int)type].TryGetValue(leaderboardName, out leaderboard))
		{
			leaderboard = new Leaderboard();
			leaderboard.name = leaderboardName;
			leaderboard.type = type;
			leaderboards[(int)type][leaderboardName] = leaderboard;
		}
		return leaderboard;
	}

	public class Leaderboard
	{
		public delegate void CompleteCallback(Leaderboard leaderboard, bool success);

		public string name;
		public Type type;
        public CompleteCallback callback;
		public StatsManager.LeaderboardEntry[] entries = new StatsManager.LeaderboardEntry[0];

		public void DownloadScores()
		{
			if (type == Type.Global)
			{
				StatsManager.DownloadLeaderboardScores(name, 1, 20, scoresDownloaded);
			}
			else if (type == Type.Friends)
			{
				StatsManager.DownloadLeaderboardScoresFriends(name, scoresDownloaded);
			}
			else if (type == Type.NearPlayer)
			{
				StatsManager.DownloadLeaderboardScoresAroundPlayer(name, 4, 5, scoresDownloaded);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void scoresDownloaded(StatsManager.LeaderboardJob job, bool success)
		{
			// On success the entries are replaced only when the job's leaderboard name equals this
			// name; a job for another name is ignored without any callback. On failure the old
			// entries remain and the callbacks get false without that name check.
			if (success)
			{
				// Update only if belongs to this leaderboard
				if (job.leaderboardName == name)
				{
					entries = job.leaderboardEntries;
					if (callback != null)
					{
						// Each delegate in the invocation list is invoked separately with success
						// true.
						Delegate[] callbacks = callback.GetInvocationList();
						for(int i = 0; i < callbacks.Length; ++i)
						{
							if(callbacks[i] != null)
							{
								CompleteCallback c = (CompleteCallback)callbacks[i];
								c(this, true);
							}
						}
					}
				}
			}
			else
			{
				Debug.Log("Failed to download leaderboard scores " + name);
				if (callback != null)
				{
					callback(this, false);
				}
			}
		}

		public void RegisterCallback(CompleteCallback callback)
		{
			if (this.callback == null)
			{
				this.callback = callback;
			}
			else
			{
				this.callback += callback;
			}

			// Notify right away if we already have scores
			if (entries != null && entries.Length > 0 && this.callback != null)
			{
				this.callback(this, true);
			}
		}

		public void UnregisterCallback(CompleteCallback callback)
		{
			if (this.callback != null)
			{
				// Removing a callback that was never registered leaves the chain unchanged.
				this.callback -= callback;
			}
		}
	}
}
