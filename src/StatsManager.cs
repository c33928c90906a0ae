/*
 * Keeps a static name-to-Stat table and mirrors it to a platform backend through one subclass
 * instance. The first access to Instance runs Init, which creates the backend, registers every
 * stat through Stats.AddStats and asks for a download; OnStatsUpdate then copies backend values
 * into the table. SetStat writes locally and marks the table dirty, and Update, called repeatedly,
 * pushes the whole table once statsValid is true. A push happens when one is requested or when the
 * table is dirty and 20 seconds have passed. Leaderboard requests are queued as LeaderboardJob
 * objects, and the subclass's ProcessLeaderboardJobs consumes them during Update. Stats must be
 * registered before SetStat or GetStatInt can see them.
 */
using System.Collections.Generic;

public abstract class StatsManager
{
    /// <summary>
    /// Holds both an int and a float slot. The type field decides which slot is synced with the
    /// backend.
    /// </summary>
    public class Stat
    {
        public enum Type
        {
            Int,
            Float,
        }

        public string name;
        public Type type;
        public float floatValue;
        public int intValue;

        public Stat(string name, Type type, int intValue, float floatValue)
        {
            this.name = name;
            this.type = type;
            this.intValue = intValue;
            this.floatValue = floatValue;
        }
    }

    public class Achievement
    {
        public string name;
        public bool achieved;

        public Achievement(string name, bool achieved)
        {
            this.name = name;
            this.achieved = achieved;
        }
    }

    public struct LeaderboardEntry
    {
        public ulong userID;
        public string username;
        public int globalRank;
        public int score;
        public bool loading;
    }

    /// <summary>
    /// Each helper below sets one request flag. findMin and findMax hold a rank range for
    /// downloadScores and the counts before and after the player for downloadScoresAroundPlayer.
    /// </summary>
    public class LeaderboardJob
    {
        public delegate void CompleteCallback(LeaderboardJob job, bool success);

        public int jobNumber;
        public string leaderboardName;
        public bool uploadScore;
        public bool downloadScores;
        public bool downloadScoresFriends;
        public bool downloadScoresAroundPlayer;
        public int score;
        public int findMin;
        public int findMax;
        public LeaderboardEntry[] leaderboardEntries;
        public CompleteCallback callback;
        public int internalJobData;
    }


    /// <summary>
    /// Minimum gap in seconds between automatic uploads of dirty stats.
    /// </summary>
    protected const float TimeBetweenStatUploads = 20f;

    protected static StatsManager _Instance = null;
    public static Dictionary<string, Stat> GameStats = new Dictionary<string, Stat>(100);
    public static Dictionary<string, Achievement> GameAchievements = new Dictionary<string, Achievement>(50);

    public static Queue<LeaderboardJob> LeaderboardJobs = new Queue<LeaderboardJob>(10);
    /// <summary>
    /// Source of job numbers, so the first job is numbered 1. All four request helpers share it.
    /// </summary>
    private static int NumLeaderboardJobs = 0;

    /// <summary>
    /// Per-level counters that NewLevel sets back to zero.
    /// </summary>
    public static int CurrentLevelShockwaves = 0;
    public static int CurrentLevelBerserks = 0;
    public static int CurrentLevelSmites = 0;
    public static int CurrentLevelWeaponsUsed = 0;
    public static int CurrentLevelWeaponsBroken = 0;



    /// <summary>
    /// Init assigns _Instance before calling UpdateStats, so the Instance access inside it does not
    /// recurse.
    /// </summary>
    public static StatsManager Instance 
    { 
        get
        {
            if (_Instance == null)
            {
                Init();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// requestedStats records an accepted download request, and statsValid gates every automatic
    /// upload. storeStats is an explicit or retry request, and statsRequireUpload marks unsent
    /// local changes.
    /// </summary>
    protected static bool requestedStats = false;
    protected static bool statsValid = false;
    protected static bool storeStats = false;
    protected static bool statsRequireUpload = false;

    protected static bool IsProcessingLeaderboadJob = false;
    protected static LeaderboardJob CurrentLeaderboardJob = null;
    protected static float LastStatUploadTime = 0f;

    private static bool HasLoggedStats = false;


    protected static void Init()
    {
        // Assigned before Setup and UpdateStats, because UpdateStats goes through Instance.
        _Instance = new SteamStatsManager();
        _Instance.Setup();

        Stats.AddStats();
        // The result is ignored here and requestedStats stays false, so Update asks again once
        // SteamManager.Initialized is true.
        UpdateStats();
    }


    // call this at the start of each level - resets trackers used to determine per-playthru achievements (eg didn't use any shockwaves)
    public static void NewLevel()
    {
        StatsManager.CurrentLevelShockwaves = 0;
        StatsManager.CurrentLevelBerserks = 0;
        StatsManager.CurrentLevelSmites = 0;
        StatsManager.CurrentLevelWeaponsUsed = 0;
        StatsManager.CurrentLevelWeaponsBroken = 0;
    }

    protected abstract void Setup();

    protected abstract bool DownloadStats();
    // returns false if got stats request was rejected (e.g. not connected to SteamAPI), true if successful
    protected abstract bool UploadStats();
    // returns false if got upload request rejected  (e.g. not connected to SteamAPI), true if successful

    protected abstract void DoSetStat(string statName, int statInt);
    protected abstract void DoSetStat(string statName, float statFloat);
    protected abstract int DoGetStatInt(string statName);
    protected abstract float DoGetStatFloat(string statName);

    // create a statistic we are going to track (do this immediately after start for all tracked stats) - returns the statistic
    public static Stat AddStat(string statName, Stat.Type type)
    {
        // Replaces any existing entry of that name with a zeroed Stat.
        Stat stat = new Stat(statName, type, 0, 0f);
        GameStats[statName] = stat;
        return stat;
    }

    public static void UpdateStats()
    {
        Instance.DownloadStats();
    }

    // attempt to submit updated stats
    // can be incomplete, server doesn't care - you can change 3 stats and sent it, then later change some other stats
    public static void StoreStats(bool immediate = false) // if upload failed, will try again transparently later
    {
        if (!immediate)
        {
            storeStats = true; // will call DoStoreStats() on next Update()
        }
        else
        {
            DoStoreStats();
        }
    }


    public static void Update()
    {
        Instance.InstanceUpdate();

        if (SteamManager.Initialized)
        {
            Instance.ProcessLeaderboardJobs();

            if (!requestedStats)
            {
                // Repeated on every call until a request is accepted.
                bool result = Instance.DownloadStats(); // request global stats
                requestedStats = result;
            }
            if (statsValid)
            {
                // Example: with the last upload at 100 s and the table dirty, the push is tried
                // once realtimeSinceStartup passes 120. Because LastStatUploadTime starts at 0,
                // the first automatic push waits 20 s from startup.
                if (storeStats || (statsRequireUpload && (LastStatUploadTime < UnityEngine.Time.realtimeSinceStartup - StatsManager.TimeBetweenStatUploads)))
                {
                    DoStoreStats();
                }
            }
        }
    }

    protected abstract void InstanceUpdate();

    protected static void DoStoreStats()
    {
        // Returning here leaves storeStats unchanged, so a pending request is retried on each
        // Update.
        if (UAlyticsRec.Cheating(false))
        {
            return;
        }
        // Pushes every registered stat, not just the changed ones.
        Dictionary<string, Stat>.Enumerator it = StatsManager.GameStats.GetEnumerator();
        while (it.MoveNext())
        {
            Stat stat = it.Current.Value;
            if (stat.type == Stat.Type.Int)
            {
                Instance.DoSetStat(stat.name, stat.intValue);
            }
            else if (stat.type == Stat.Type.Float)
            {
                Instance.DoSetStat(stat.name, stat.floatValue);
            }
        }
        
        bool result = Instance.UploadStats();
        if (result)
        {
            statsRequireUpload = false;
            LastStatUploadTime = UnityEngine.Time.realtimeSinceStartup;
        }
        // After a failure storeStats stays true, so the next Update retries without waiting for
        // the 20 s gap.
        storeStats = !result;
    }

    /// <summary>
    /// Overwrites each local value with the backend's value. It does not clear statsRequireUpload,
    /// so local changes not yet sent are lost.
    /// </summary>
    public static void OnStatsUpdate()
    {
        Dictionary<string, Stat>.Enumerator it = StatsManager.GameStats.GetEnumerator();
        while (it.MoveNext())
        {
            Stat stat = it.Current.Value;
            if (stat.type == Stat.Type.Int)
            {
                stat.intValue = Instance.DoGetStatInt(stat.name);
            }
            else if (stat.type == Stat.Type.Float)
            {
                stat.floatValue = Instance.DoGetStatFloat(stat.name);
            }
        }
    }


    /// <summary>
    /// The returned number equals job.jobNumber, which lets a caller match the callback's job to
    /// its request.
    /// </summary>
    public static int UploadLeaderboardScore(string leaderboard, int score, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;
        StatsManager.LeaderboardJob job = new StatsManager.LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.uploadScore = true;
        job.leaderboardName = leaderboard;
        job.score = score;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);
        return NumLeaderboardJobs;
    }

    public static int DownloadLeaderboardScores(string leaderboard, int from, int to, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;
        StatsManager.LeaderboardJob job = new StatsManager.LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.downloadScores = true;
        job.leaderboardName = leaderboard;
        job.findMin = from;
        job.findMax = to;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);
        return NumLeaderboardJobs;
    }

    public static int DownloadLeaderboardScoresFriends(string leaderboard, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;
        StatsManager.LeaderboardJob job = new StatsManager.LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.downloadScoresFriends = true;
        job.leaderboardName = leaderboard;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);
        return NumLeaderboardJobs;
    }

    public static int DownloadLeaderboardScoresAroundPlayer(string leaderboard, int numBefore, int numAfter, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;
        StatsManager.LeaderboardJob job = new StatsManager.LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.downloadScoresAroundPlayer = true;
        job.leaderboardName = leaderboard;
        job.findMin = numBefore;
        job.findMax = numAfter;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);
        return NumLeaderboardJobs;
    }

    /// <summary>
    /// Backend hooks for leaderboards. The static helpers above only enqueue jobs.
    /// </summary>
    protected abstract void ProcessLeaderboardJobs();
    protected abstract void FindLeaderboard(string leaderboardName);
    protected abstract bool UploadLeaderboardScore(int score);
    protected abstract bool DownloadLeaderboardScores(int from, int to);
    protected abstract bool DownloadLeaderboardScoresAroundPlayer(int numBefore, int numAfter);
    protected abstract bool DownloadLeaderboardScoresFriends();



    /// <summary>
    /// Names that are not registered are ignored without a message. Nothing is written while the
    /// cheating check returns true.
    /// </summary>
    public static void SetStat(string statName, int statInt)
    {
        if (UAlyticsRec.Cheating(false))
        {
            return;
        }
        if (StatsManager.GameStats.ContainsKey(statName))
        {
            StatsManager.GameStats[statName].intValue = statInt;
            statsRequireUpload = true;
        }
    }

    public static void SetStat(string statName, float statFloat)
    {
        if (UAlyticsRec.Cheating(false))
        {
            return;
        }
        if (StatsManager.GameStats.ContainsKey(statName))
        {
            StatsManager.GameStats[statName].floatValue = statFloat;
            statsRequireUpload = true;
        }
    }

    /// <summary>
    /// Returns -1 for an unregistered name. A registered stat that has never been loaded reads 0.
    /// </summary>
    public static int GetStatInt(string statName)
    {
        if (StatsManager.GameStats.ContainsKey(statName))
        {
            return StatsManager.GameStats[statName].intValue;
        }
        return -1;
    }

    public static float GetStatFloat(string statName)
    {
        if (StatsManager.GameStats.ContainsKey(statName))
        {
            return StatsManager.GameStats[statName].floatValue;
        }
        return -1f;
    }
}
