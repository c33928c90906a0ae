/// <summary>
/// Stands in for a platform stats backend where every hook does nothing: stats are never sent or
/// fetched, and every stat reads as zero.
/// </summary>
public abstract class PS4StatsManager : StatsManager
{
    public PS4StatsManager() 
    {
    }


    protected override void Setup() 
    {
    }


    /// <summary>
    /// Returning false means StatsManager.Update leaves requestedStats unset and asks again on its
    /// next call.
    /// </summary>
    protected override bool DownloadStats()
    {
        bool success = false;
        return success;
    }

    protected override bool UploadStats() 
    {
        bool success = false;
        return success;
    }

    protected override void DoSetStat(string statName, int statInt) 
    {
    }

    protected override void DoSetStat(string statName, float statFloat) 
    {

    }

    protected override int DoGetStatInt(string statName) 
    {
        int result = 0;
        return result;
    }

    protected override float DoGetStatFloat(string statName) 
    {
        float result = 0f;
        return result;
    }

    protected override void InstanceUpdate() 
    {
    }       
}
