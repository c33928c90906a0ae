/*
 * Builds a LeaderboardScore with the player's identity filled in: the Steam ID when SteamManager
 * reports Steam as initialized, otherwise the username and user ID from GameManager, the latter
 * stored in steamID. The score fields are left at their defaults for the caller to set.
 */
using UnityEngine;
using Steamworks;

public class JALVIRIOLeaderboard
{
	public class LeaderboardScore
	{
		public string leaderboard;
		public string username;
		public string steamID;
		public float score;
		public float time;
		public int kills;
		public int deaths;
		public string userData1;
		public string userData2;
		public string userData3;
	}

	public JALVIRIOLeaderboard()
	{
	}

	public LeaderboardScore PrepareLeaderboardScore()
	{
		LeaderboardScore score = new LeaderboardScore();
		// Get the steam id if initialized
		if (SteamManager.Initialized)
		{
			score.steamID = SteamUser.GetSteamID().ToString();
		}
		//else get a game user id
		else
		{
			score.username = GameManager.GetUsername();
			score.steamID = GameManager.GetUserID();
		}
		return score;
	}

	public void UploadScore(LeaderboardScore score)
	{
	}

	public void DownloadScores(string leaderboard)
	{
	}
}
