using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

public class StatsTests : GameTest
{
	// A new run: no tampering seen, every stat at 0, no leaderboard jobs or downloaded boards.
	public StatsTests()
	{
		UAlyticsRec.Init();
		Stats.AddStats();
		StatsManager.LeaderboardJobs.Clear();
		// These field names must match StatsManager's exactly. GetField returns null for any other
		// name, and SetValue then throws.
		typeof(StatsManager).GetField("IsProcessingLeaderboadJob", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		typeof(StatsManager).GetField("CurrentLeaderboardJob", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// Downloaded boards are kept and shown at once when asked for again, so one test's board
		// must not reach another test's panel.
		foreach (var boards in Leaderboards.leaderboards)
		{
			boards.Clear();
		}
		CollectErrors();
	}

	/// <summary>
	/// This is a copy, so later queueing does not change an array already taken.
	/// </summary>
	static StatsManager.LeaderboardJob[] Jobs
	{
		get { return StatsManager.LeaderboardJobs.ToArray(); }
	}

	// The leaderboard panel of the scenario and arena menus, with its entry template and the three type headers.
	static FinalMenuLeaderboardUI CreateLeaderboardPanel()
	{
		FinalMenuLeaderboardUI panel = CoopScenes.Build<FinalMenuLeaderboardUI>("Leaderboard");
		panel.entryTemplate = CoopScenes.Build<LeaderboardEntryUI>("Entry", panel.scrollContent).gameObject;
		panel.typeHeaders = new[] { new GameObject("Global"), new GameObject("Friends"), new GameObject("Player") };
		panel.gameObject.SetActive(true);
		return panel;
	}

	// Steam's side of the job queue (run from StatsManager.Update only while Steam is up): the next job is taken.
	static StatsManager.LeaderboardJob SteamTakesNextJob()
	{
		// StatsManager.Instance must be a SteamStatsManager, or Invoke throws.
		typeof(SteamStatsManager).GetMethod("ProcessLeaderboardJobs", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(StatsManager.Instance, null);
		return (StatsManager.LeaderboardJob)typeof(StatsManager).GetField("CurrentLeaderboardJob", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
	}

	// ... and done with: its entries downloaded and their players' names found, the job is handed back to its owner.
	static void SteamFinishesJob(StatsManager.LeaderboardJob job, params StatsManager.LeaderboardEntry[] entries)
	{
		job.leaderboardEntries = entries;
		// The flag is cleared as Steam's handler would clear it, so the next SteamTakesNextJob can
		// take another job.
		typeof(StatsManager).GetField("IsProcessingLeaderboadJob", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		job.callback(job, true);
	}

	static StatsManager.LeaderboardEntry Entry(int rank, string name, int ms)
	{
		return new StatsManager.LeaderboardEntry { globalRank = rank, username = name, score = ms };
	}

	// Job 21: the panel asks for a level's global board; the download is queued for Steam; when Steam's job finishes
	// with its entries (names found), the panel lists them.
	[Fact]
	public void ALeaderboardIsDownloadedAndListed()
	{
		FinalMenuLeaderboardUI panel = CreateLeaderboardPanel();
		panel.ShowLeaderboardForLevel(1);
		Assert.True(panel.loadingData);
		StatsManager.LeaderboardJob job = Assert.Single(Jobs);
		Assert.Equal("3_Disco", job.leaderboardName);
		Assert.True(job.downloadScores);
		Assert.Equal(1, job.findMin);
		// The global board asks for ranks 1 to 20.
		Assert.Equal(20, job.findMax);

		Assert.Same(job, SteamTakesNextJob());
		SteamFinishesJob(job, Entry(1, "Ann", 61250), Entry(2, "Bob", 75000));
		Assert.False(panel.loadingData);
		// FindObjectsOfType gives no order, so the rows are sorted by their rank text.
		LeaderboardEntryUI[] rows = Object.FindObjectsOfType<LeaderboardEntryUI>().OrderBy(r => r.textNumber.text).ToArray();
		Assert.Equal(2, rows.Length);
		Assert.Equal("Ann", rows[0].textName.text);
		// 61250 ms is 1 minute, 1 second and 250 ms.
		Assert.Equal("1:01.25", rows[0].textTime.text);
		Assert.Equal("Bob", rows[1].textName.text);
		Assert.Empty(errors);
	}

	// Job 22: a challenge-mode level time (ms) is stored only when it beats the best; every run is posted to the level's
	// leaderboard, the slower ones too.
	[Fact]
	public void ABestTimeIsKeptOnlyWhenBeatenAndEveryRunIsPosted()
	{
		// 83.4567 s is 83456.7 ms, which rounds to 83457.
		Stats.SetTimeStatForLevelIfImproved(1, 83.4567f);
		Assert.Equal(83457, StatsManager.GetStatInt(Stats.DiscoChallengeTime));
		Stats.SetTimeStatForLevelIfImproved(1, 90f);
		Assert.Equal(83457, StatsManager.GetStatInt(Stats.DiscoChallengeTime));
		Stats.SetTimeStatForLevelIfImproved(1, 80f);
		Assert.Equal(80000, StatsManager.GetStatInt(Stats.DiscoChallengeTime));

		Assert.All(Jobs, j => Assert.True(j.uploadScore && j.leaderboardName == "3_Disco"));
		// The 90000 run did not beat the best, but it is posted too.
		Assert.Equal(new[] { 83457, 90000, 80000 }, Jobs.Select(j => j.score));
		Assert.Empty(errors);
	}

	// Scores that come in for a board no longer shown are not listed; a board already downloaded shows at once; an
	// empty board and a failed download end the loading; friends and around-me boards ask Steam for those ranges.
	[Fact]
	public void TheLeaderboardPanelListsOnlyTheBoardItShows()
	{
		FinalMenuLeaderboardUI panel = CreateLeaderboardPanel();
		panel.ShowLeaderboardForLevel(1);
		panel.ShowLeaderboardForArenaChallenge(2);
		// This is the level 1 job, finished after the panel had moved to the arena board.
		SteamFinishesJob(SteamTakesNextJob(), Entry(1, "Ann", 61250));
		Assert.True(panel.loadingData);
		Assert.Empty(Object.FindObjectsOfType<LeaderboardEntryUI>());

		// Steam finds the arena board empty
		SteamTakesNextJob();
		// The last argument is Steam's I/O failure flag.
		SteamCallback("OnLeaderboardScoresDownloaded", new LeaderboardScoresDownloaded_t { m_cEntryCount = 0 }, false);
		Assert.False(panel.loadingData);
		Assert.Empty(Object.FindObjectsOfType<LeaderboardEntryUI>());

		// Level 1's board was kept from the job above, so it shows at once.
		panel.ShowLeaderboardForLevel(1);
		Assert.False(panel.loadingData);
		Assert.Single(Object.FindObjectsOfType<LeaderboardEntryUI>());
		SteamTakesNextJob();
		SteamCallback("OnLeaderboardScoresDownloaded", new LeaderboardScoresDownloaded_t(), true);
		Assert.Single(Object.FindObjectsOfType<LeaderboardEntryUI>()); // the failed refresh keeps what is shown

		// Steam does not find the board: the loading ends and the next job is taken
		panel.ShowLeaderboardForLevel(2);
		SteamTakesNextJob();
		SteamCallback("OnLeaderboardFindResult", new LeaderboardFindResult_t { m_bLeaderboardFound = 0 }, false);
		Assert.False(panel.loadingData);
		panel.ShowLeaderboardForLevel(0);
		// Level 0's job comes next, so the failed find did not hold up the queue.
		Assert.Equal("3_BikerBar", SteamTakesNextJob().leaderboardName);

		panel.SetDisplayType(FinalMenuLeaderboardUI.DisplayType.Friends);
		panel.ShowLeaderboardForLevel(3);
		panel.SetDisplayType(FinalMenuLeaderboardUI.DisplayType.Player);
		panel.ShowLeaderboardForLevel(3);
		StatsManager.LeaderboardJob[] jobs = Jobs;
		Assert.True(jobs[jobs.Length - 2].downloadScoresFriends && jobs[jobs.Length - 2].leaderboardName == "3_PirateCove");
		Assert.True(jobs[jobs.Length - 1].downloadScoresAroundPlayer);
		Assert.Equal(4, jobs[jobs.Length - 1].findMin);
		Assert.Equal(5, jobs[jobs.Length - 1].findMax);
		Assert.Empty(errors);
	}

	static void SteamCallback(string handler, params object[] data)
	{
		typeof(SteamStatsManager).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(StatsManager.Instance, data);
	}

	// Arena: the best challenge time and the most waves are kept; a time of 1 ms or less, level 4 (no leaderboard) and
	// challenge 0 record nothing; unknown stats read -1 and are not created.
	[Fact]
	public void ChallengeStatsKeepTheBestAndIgnoreWhatIsNoRecord()
	{
		Stats.SetTimeStatForChallengeIfImproved(3, 12.3456f);
		Stats.SetTimeStatForChallengeIfImproved(3, 15f);
		// 12.3456 s is kept as 12346 ms and reads back as 12.346 s. The slower 15 s is not kept.
		Assert.Equal(12.346f, Stats.GetTimeStatForChallenge(3), 3);
		// Both runs are posted, the slower one too.
		Assert.Equal(new[] { "3_ArenaChallenge-3", "3_ArenaChallenge-3" }, Jobs.Select(j => j.leaderboardName));
		Stats.SetProgressStatForChallengeIfImproved(3, 2);
		Stats.SetProgressStatForChallengeIfImproved(3, 1);
		Assert.Equal(2, Stats.GetProgressStatForChallenge(3));
		Stats.SetProgressStatForChallengeIfImproved(3, 4);
		Assert.Equal(4, Stats.GetProgressStatForChallenge(3));

		StatsManager.LeaderboardJobs.Clear();
		// 0.001 s is 1 ms, which is not more than 1 ms, so nothing is stored or posted.
		Stats.SetTimeStatForLevelIfImproved(2, 0.001f);
		Assert.Equal(0, StatsManager.GetStatInt(Stats.PrisonChallengeTime));
		Stats.SetTimeStatForLevelIfImproved(4, 50f);
		Stats.SetTimeStatForChallengeIfImproved(0, 50f);
		Assert.Empty(Jobs);
		Assert.Equal(2, errors.Count);

		StatsManager.SetStat("Kilos", 5);
		// Kilos is not a registered stat. SetStat does not create it, and it reads -1.
		Assert.Equal(-1, StatsManager.GetStatInt("Kilos"));
	}

	// Once tampering is seen, no stat, best time or leaderboard score is recorded for the rest of the session.
	[Fact]
	public void AfterTamperingNothingIsRecorded()
	{
		Stats.SetTimeStatForLevelIfImproved(0, 70f);
		UAlyticsRec.CheatDetected();
		// This is set after tampering, so the faster 60 s is not kept and 70000 stays.
		Stats.SetTimeStatForLevelIfImproved(0, 60f);
		Stats.SetTimeStatForChallengeIfImproved(1, 30f);
		Stats.SetProgressStatForChallengeIfImproved(1, 5);
		StatsManager.SetStat(Stats.Kills, 10);

		Assert.Equal(70000, StatsManager.GetStatInt(Stats.BikerBarChallengeTime));
		Assert.Equal(0, StatsManager.GetStatInt("Challenge-1"));
		Assert.Equal(0, Stats.GetProgressStatForChallenge(1));
		Assert.Equal(0, StatsManager.GetStatInt(Stats.Kills));
		Assert.Single(Jobs);
	}
}
