/// <summary>
/// Stats manager for Xbox One whose overrides all do nothing. Stat getters return zero and every
/// request method returns false, so callers see each operation as not performed. Because
/// ProcessLeaderboardJobs is empty, queued leaderboard jobs are never dequeued here and their
/// callbacks are never invoked.
/// </summary>
public class XboxOneStatsManager : StatsManager
{
    protected override void Setup()
    {
    }
    
    protected override bool DownloadStats()
    {
        bool result = false;
        
        return result;
    }
    
    
    protected override bool UploadStats()
    {
        bool result = false;

        return result;
    }
    
    protected override void DoSetStat(string statName, int statInt)
    {}
    
    protected override void DoSetStat(string statName, float statFloat)
    {}
    
    protected override int DoGetStatInt(string statName)
    {
        return 0;
    }
    
    protected override float DoGetStatFloat(string statName)
    {
        return 0.0f;
    }
	
	protected override void InstanceUpdate()
	{}

    protected override void ProcessLeaderboardJobs()
    {}

    protected override void FindLeaderboard(string leaderboardName)
    {}

    protected override bool UploadLeaderboardScore(int score)
    {
        return false;
    }

    protected override bool DownloadLeaderboardScores(int from, int to)
    {
        return false;
    }

    protected override bool DownloadLeaderboardScoresFriends()
    {
        return false;
    }

    protected override bool DownloadLeaderboardScoresAroundPlayer(int numBefore, int numAfter)
    {
        return false;
    }
}
