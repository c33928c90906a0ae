// A store of all the custom game stats (all statistic entries in StatsManager.GameStats must be one of the below)

public class Stats
{
    /// <summary>
    /// Each constant is a key into StatsManager.GameStats. AddStats registers all of them as Int
    /// stats.
    /// </summary>
    public const string FirstRunRevision = "FirstRunRevision";
    public const string LastRunRevision = "LastRunRevision";

    /// <summary>
    /// Best times for the four leaderboard levels, stored in whole milliseconds.
    /// GetStatNameForLevelTime maps level index 0 to 3 onto these in order.
    /// </summary>
    public const string BikerBarChallengeTime = "BikerBar-Challenge-Time";
    public const string DiscoChallengeTime = "Disco-Challenge-Time";
    public const string PrisonChallengeTime = "Prison-Challenge-Time";
    public const string PirateCoveChallengeTime = "PirateCove-Challenge-Time";

    /// <summary>
    /// Registered as Int counters. Nothing in this class writes them.
    /// </summary>
    public const string Kills = "Kills";
    public const string Deaths = "Deaths";
    public const string Shockwaves = "Shockwaves";
    public const string Berserks = "Berserks";
    public const string Smite = "Smite";

    /// <summary>
    /// Combined with a challenge number to form a stat name, e.g. challenge 7 gives "Challenge-7"
    /// and "ChallengeProgress-7".
    /// </summary>
    private const string ChallengeTimePrefix = "Challenge-";
    private const string ChallengeProgressPrefix = "ChallengeProgress-";

    // leaderboard names
    public const string LeaderboardBikerBarChallenge = "3_BikerBar";
    /// <summary>
    /// GetLeaderboardNameForLevel picks these by level index, 0 for BikerBar up to 3 for
    /// PirateCove.
    /// </summary>
    public const string LeaderboardDiscoChallenge = "3_Disco";
    public const string LeaderboardPrisonChallenge = "3_Prison";
    public const string LeaderboardPirateCoveChallenge = "3_PirateCove";

    /// <summary>
    /// Challenge 12 gives the leaderboard name "3_ArenaChallenge-12".
    /// </summary>
    private const string LeaderboardArenaChallengePrefix = "3_ArenaChallenge-";



    // call this once, at the start of running the game
    public static void AddStats()
    {
        // AddStat replaces any entry of the same name with a zeroed Stat, so a second call would
        // wipe values already loaded.
        StatsManager.AddStat(Stats.FirstRunRevision, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.LastRunRevision, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.BikerBarChallengeTime, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.DiscoChallengeTime, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.PrisonChallengeTime, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.PirateCoveChallengeTime, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.Kills, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.Deaths, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.Shockwaves, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.Berserks, StatsManager.Stat.Type.Int);
        StatsManager.AddStat(Stats.Smite, StatsManager.Stat.Type.Int);
        // Registers time and progress stats for challenges 1 to 25, which is 50 entries. Higher
        // numbers build names that are not in GameStats, so SetStat ignores them and GetStatInt
        // returns -1.
        for (int i = 0; i < 25; i++)
        {
            StatsManager.AddStat(GetStatNameForChallengeTime(i + 1), StatsManager.Stat.Type.Int);
            StatsManager.AddStat(GetStatNameForChallengeProgress(i + 1), StatsManager.Stat.Type.Int);
        }
    }


    /// <summary>
    /// These four indices must match the ones handled by GetStatNameForLevelTime and
    /// GetLeaderboardNameForLevel.
    /// </summary>
    public static bool IsLevelIndexALeaderboardLevel(int levelIndex)
    {
        return levelIndex == 0 || levelIndex == 1 || levelIndex == 2 || levelIndex == 3;
    }

    public static void SetTimeStatForLevelIfImproved(int levelIndex, float time)
    {
        // When the cheating check returns true, neither the stat nor the leaderboard is touched.
        if (UAlyticsRec.Cheating(true))
        {
            return;
        }
        if (Stats.IsLevelIndexALeaderboardLevel(levelIndex))
        {
            string name = Stats.GetStatNameForLevelTime(levelIndex);
            if (!string.IsNullOrEmpty(name))
            {
                int currentTime = StatsManager.GetStatInt(name);
                // Converts seconds to rounded milliseconds, e.g. 12.3456 s becomes 12346 ms.
                int newTimeMS = UnityEngine.Mathf.RoundToInt(time * 1000f);
                // Results of 0 or 1 ms are dropped, e.g. a time of 0.0004 s rounds to 0.
                if (newTimeMS > 1)
                {
                    // A currentTime of 0 or less means no time is stored yet. That covers the zero
                    // from AddStat and the -1 for an unregistered name. Otherwise only a faster
                    // run is kept: with 15000 stored, 14000 replaces it and 16000 does not.
                    if ((currentTime <= 0) || (newTimeMS < currentTime))
                    {
                        // This only updates the local table and marks it dirty. The upload happens
                        // later, in StatsManager.Update.
                        StatsManager.SetStat(name, newTimeMS);
                    }
                    // The score is queued for the leaderboard even when it did not beat the stored
                    // stat.
                    Stats.SetLeaderboardScoreForLevel(levelIndex, newTimeMS);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("SetTimeStatForLevelIfImproved: null/empty level name");
            }
        }
        else
        {
            UnityEngine.Debug.LogError("SetTimeStatForLevelIfImproved: invalid levelIndex == " + levelIndex);
        }
    }

    public static void SetTimeStatForChallengeIfImproved(int challengeNumber, float time)
    {
        if (UAlyticsRec.Cheating(true))
        {
            return;
        }
        if (challengeNumber > 0)
        {
            string name = Stats.GetStatNameForChallengeTime(challengeNumber);

            // For a number above 25 this reads -1, so the time check passes. SetStat then ignores
            // the unknown name, but the leaderboard score is still queued.
            int currentTime = StatsManager.GetStatInt(name);
            int newTimeMS = UnityEngine.Mathf.RoundToInt(time * 1000f);
            if (newTimeMS > 1)
            {
                if ((currentTime <= 0) || (newTimeMS < currentTime))
                {
                    StatsManager.SetStat(name, newTimeMS);
                }
                Stats.SetLeaderboardScoreForChallenge(challengeNumber, newTimeMS);
            }
        }
        else
        {
            UnityEngine.Debug.LogError("SetTimeStatForChallengeIfImproved: challengeNumber == 0");
        }
    }

    /// <summary>
    /// Overwrites the stored time without comparing it and queues no leaderboard score.
    /// </summary>
    private static void SetTimeStatForChallenge(int challengeNumber, float time)
    {
        if (UAlyticsRec.Cheating(true))
        {
            return;
        }
        if (challengeNumber > 0)
        {
            string name = Stats.GetStatNameForChallengeTime(challengeNumber);
            int newTimeMS = UnityEngine.Mathf.RoundToInt(time * 1000f);
            StatsManager.SetStat(name, newTimeMS);
        }
        else
        {
            UnityEngine.Debug.LogError("SetTimeStatForChallenge: challengeNumber == 0");
        }
    }

    public static void SetProgressStatForChallengeIfImproved(int challengeNumber, int wavesCompleted)
    {
        if (UAlyticsRec.Cheating(true))
        {
            return;
        }
        if (challengeNumber > 0)
        {
            string name = Stats.GetStatNameForChallengeProgress(challengeNumber);

            int currentProgress = StatsManager.GetStatInt(name);
            // Keeps the highest wave count, e.g. with 4 stored, 6 replaces it and 3 does not. No
            // leaderboard score is sent.
            if ((currentProgress <= 0) || (wavesCompleted > currentProgress))
            {
                StatsManager.SetStat(name, wavesCompleted);
            }
        }
        else
        {
            UnityEngine.Debug.LogError("SetProgressStatForChallengeIfImproved: challengeNumber == 0");
        }
    }

    /// <summary>
    /// Returns the stored time in seconds, e.g. 14000 ms gives 14.0. The result is 0 if no time is
    /// set, -1 for a number of 0 or less, and -0.001 for an unregistered challenge, because
    /// GetStatInt gives -1.
    /// </summary>
    public static float GetTimeStatForChallenge(int challengeNumber) 
    {
        float seconds = -1f;

        if (challengeNumber > 0)
        {
            string name = Stats.GetStatNameForChallengeTime(challengeNumber);
            int timeMS = StatsManager.GetStatInt(name);
            seconds = timeMS * 0.001f;
        }
        else
        {
            UnityEngine.Debug.LogError("GetTimeStatForChallenge: challengeNumber == 0");
        }

        return seconds;
    }

    /// <summary>
    /// Returns 0 for a number of 0 or less, and -1 for an unregistered challenge.
    /// </summary>
    public static int GetProgressStatForChallenge(int challengeNumber)
    {
        int progress = 0;

        if (challengeNumber > 0)
        {
            string name = Stats.GetStatNameForChallengeProgress(challengeNumber);
            progress = StatsManager.GetStatInt(name);
        }
        else
        {
            UnityEngine.Debug.LogError("GetProgressStatForChallenge: challengeNumber == 0");
        }

        return progress;
    }

    /// <summary>
    /// A zero is logged but the name is still built, giving "Challenge-0".
    /// </summary>
    protected static string GetStatNameForChallengeTime(int challengeNumber)
    {
        if (challengeNumber == 0)
        {
            UnityEngine.Debug.LogError("GetStatNameForChallengeTime: challengeNumber == 0");
        }
        return Stats.ChallengeTimePrefix + challengeNumber.ToString();
    }

    protected static string GetStatNameForChallengeProgress(int challengeNumber)
    {
        if (challengeNumber == 0)
        {
            UnityEngine.Debug.LogError("GetStatNameForChallengeProgress: challengeNumber == 0");
        }
        return Stats.ChallengeProgressPrefix + challengeNumber.ToString();
    }

    /// <summary>
    /// Logs and returns null for any index outside 0 to 3. Callers check
    /// IsLevelIndexALeaderboardLevel first.
    /// </summary>
    protected static string GetStatNameForLevelTime(int levelIndex)
    {
        string result = null;
        if (levelIndex == 0)
        {
            result = Stats.BikerBarChallengeTime;
        }
        else if (levelIndex == 1)
        {
            result = Stats.DiscoChallengeTime;
        }
        else if (levelIndex == 2)
        {
            result = Stats.PrisonChallengeTime;
        }
        else if (levelIndex == 3)
        {
            result = Stats.PirateCoveChallengeTime;
        }
        else
        {
            UnityEngine.Debug.LogError("GetStatNameForLevelTime: invalid levelIndex == " + levelIndex);
        }
        return result;
    }

    /// <summary>
    /// Only queues an upload job and returns at once. OnLeaderboardScoreUploaded is stored on the
    /// job for the job processor to call.
    /// </summary>
    public static void SetLeaderboardScoreForChallenge(int challengeNumber, int timeMS)
    {
        if (UAlyticsRec.Cheating(true))
        {
            return;
        }
        if (challengeNumber > 0)
        {
            StatsManager.UploadLeaderboardScore(Stats.GetLeaderboardNameForArenaChallenge(challengeNumber), timeMS, OnLeaderboardScoreUploaded);
        }
        else
        {
            UnityEngine.Debug.LogError("SetLeaderboardScoreForChallenge: challengeNumber == 0");
        }
    }

    public static void SetLeaderboardScoreForLevel(int levelIndex, int timeMS)
    {
        if (UAlyticsRec.Cheating(true))
        {
            return;
        }
        if (Stats.IsLevelIndexALeaderboardLevel(levelIndex))
        {
            StatsManager.UploadLeaderboardScore(Stats.GetLeaderboardNameForLevel(levelIndex), timeMS, OnLeaderboardScoreUploaded);
        }
        else
        {
            UnityEngine.Debug.LogError("SetLeaderboardScoreForLevel: invalid levelIndex == " + levelIndex);
        }
    }

    /// <summary>
    /// Unlike GetStatNameForLevelTime, this returns null for other indices without logging
    /// anything.
    /// </summary>
    public static string GetLeaderboardNameForLevel(int levelIndex) 
    {
        string name = null;

        if (levelIndex == 0)
        {
            name = Stats.LeaderboardBikerBarChallenge;
        }
        else if (levelIndex == 1)
        {
            name = Stats.LeaderboardDiscoChallenge;
        }
        else if (levelIndex == 2)
        {
            name = Stats.LeaderboardPrisonChallenge;
        }
        else if (levelIndex == 3)
        {
            name = Stats.LeaderboardPirateCoveChallenge;
        }

        return name;
    }

    public static string GetLeaderboardNameForArenaChallenge(int challengeNumber) 
    {
        string name = null;

        if (challengeNumber == 0)
        {
            UnityEngine.Debug.LogError("GetLeaderboardNameForArenaChallenge: challengeNumber == 0");
        }
        else
        {
            name = Stats.LeaderboardArenaChallengePrefix + challengeNumber.ToString();
        }

        return name;
    }


    [Beebyte.Obfuscator.SkipRename]
    static void OnLeaderboardScoreUploaded(StatsManager.LeaderboardJob job, bool success)
    {
        if (!success)
        {
            UnityEngine.Debug.Log("Leaderboard score upload failed");
        }
        else
        {
            UnityEngine.Debug.Log("Leaderboard score upload succeeded");
        }
    }
}
