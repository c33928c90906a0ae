using UnityEngine;
using UnityEngine.SceneManagement;

// Records memory tampering seen during the session (a secured health or power value that did not take a write). Once seen,
// Cheating answers true for the rest of the session and stats, best times and leaderboard scores are no longer written.
public static class UAlyticsRec
{
	static bool CheatSeen = false;
	static int Detections = 0;
	static int BlockedRecords = 0;

	// Start of a session: nothing seen yet.
	public static void Init()
	{
		CheatSeen = false;
		Detections = 0;
		BlockedRecords = 0;
	}

	public static void CheatDetected()
	{
		Detections++;
		if (!CheatSeen)
		{
			CheatSeen = true;
			Debug.LogWarning("Tampering detected: stats and leaderboards are disabled for this session.");
			JALVIRIOAnalytics.LogGoogleEvent("CheatDetected", SceneManager.GetActiveScene().name, Detections);
		}
	}

	// True when tampering has been seen this session. reportBlocked: the caller is about to drop a record because of it
	// (a best time or a leaderboard score), which is counted and reported.
	public static bool Cheating(bool reportBlocked)
	{
		if (CheatSeen && reportBlocked)
		{
			BlockedRecords++;
			JALVIRIOAnalytics.LogGoogleEvent("CheatRecordBlocked", SceneManager.GetActiveScene().name, BlockedRecords);
		}
		return CheatSeen;
	}
}
