/*
 * Connects the shared stats manager to Steam through Steamworks: it reads and writes user stats
 * and runs queued leaderboard jobs as a state machine that advances one step per call.
 * ProcessLeaderboardJobs takes a job off the queue when none is active. ProcessLeaderboardJob then
 * looks up the named leaderboard asynchronously and either submits a score or downloads entries.
 * Score submission depends on a session ticket whose progress is held in AuthTicketStep: 0 means
 * none, 1 means received, and 2 means submitted and waiting to be cancelled. Setup must register
 * the callbacks before any request, because the call-result fields stay null until then.
 */
using System;
using UnityEngine;
using Steamworks;
using System.Text;

public class SteamStatsManager : StatsManager
{
    /// <summary>
    /// Compared with the game ID carried by stats callbacks, so that callbacks belonging to other
    /// games are ignored.
    /// </summary>
    private CGameID m_GameID;

	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;
	/// <summary>
	/// Each CallResult is bound to one API call handle through Set and fires once when that call
	/// completes.
	/// </summary>
	protected CallResult<LeaderboardFindResult_t> m_LeaderboardResultsFound;
	protected CallResult<LeaderboardScoreUploaded_t> m_LeaderboardScoresUploaded;
	protected CallResult<LeaderboardScoresDownloaded_t> m_LeaderboardScoresDownloaded;

	protected Callback<ValidateAuthTicketResponse_t> m_ValidateAuthTicketResponse;
	protected Callback<MicroTxnAuthorizationResponse_t> m_MicroTxnAuthorizationResponse;
	protected Callback<GetAuthSessionTicketResponse_t> m_GetAuthSessionTicketResponse;
	private CallResult<EncryptedAppTicketResponse_t> OnEncryptedAppTicketResponseCallResult;
	private CallResult<StoreAuthURLResponse_t> OnStoreAuthURLResponseCallResult;
    protected override void Setup()
	{
		// When Steam isn't ready, every handler field stays null. The request methods check this
		// same condition before they touch them.
		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			m_GameID = new CGameID(SteamUtils.GetAppID());

			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
			m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
			m_LeaderboardResultsFound = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
			m_LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
			m_ValidateAuthTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create(OnValidateAuthTicketResponse);
			m_MicroTxnAuthorizationResponse = Callback<MicroTxnAuthorizationResponse_t>.Create(OnMicroTxnAuthorizationResponse);
			m_GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);
			OnEncryptedAppTicketResponseCallResult = CallResult<EncryptedAppTicketResponse_t>.Create(OnEncryptedAppTicketResponse);
		}
	}

	private string currentLeaderboardName = string.Empty;

	/// <summary>
	/// Caches the last leaderboard that was found, together with currentLeaderboardName, so that
	/// later jobs on the same name skip the lookup.
	/// </summary>
	private bool hasLeaderboard;
	/// <summary>
	/// True while a FindLeaderboard call is outstanding. ProcessLeaderboardJob does nothing for the
	/// current job until it clears.
	/// </summary>
	private bool findingLeaderboard;
	private SteamLeaderboard_t currentLeaderboard;
	private int numLeaderboardEntries;
	private SteamLeaderboardEntries_t currentLeaderboardEntries;
	private LeaderboardEntry_t[] leaderboardEntryArray;
	/// <summary>
	/// Set when downloaded entries still have unknown usernames. Later job steps then retry the
	/// name lookup instead of downloading again.
	/// </summary>
	private bool jobIsFindingNames;
	/// <summary>
	/// Set once a download has been requested, so the same download isn't issued again on every
	/// step.
	/// </summary>
	private bool jobWaitingForCallback;

	/// <summary>
	/// Hex text of the current session ticket, sent with score submissions.
	/// </summary>
	private string currentTicket = string.Empty;
	private byte[] m_Ticket;
	private uint m_pcbTicket;
	private HAuthTicket m_HAuthTicket;
	private const float AuthTicketStepAttemptTime = 15.0f;
	private int AuthTicketStep = 0;
	private float LastAuthTicketStepTime;
	/// <summary>
	/// Seconds that InstanceUpdate waits after a submission before it cancels the ticket.
	/// </summary>
	private const float AuthTicketCancelTime = 15.0f;
	
	/// <summary>
	/// Requests a ticket only when none is in progress (step 0). The hex text may be filled in at
	/// once, but the step only moves to 1 when OnGetAuthSessionTicketResponse reports success.
	/// </summary>
	private void GetAuthTicket()
	{
		if (SteamManager.Initialized && AuthTicketStep == 0)
		{
			LastAuthTicketStepTime = Time.realtimeSinceStartup;
			Debug.Log(Time.realtimeSinceStartup + ": Getting Auth Ticket");
			m_Ticket = new byte[1024];
			// The handle is kept so that CancelAuthTicket can release this ticket. m_pcbTicket
			// receives the number of bytes actually written into the 1024-byte buffer.
			m_HAuthTicket = SteamUser.GetAuthSessionTicket(m_Ticket, 1024, out m_pcbTicket);
			if (m_pcbTicket > 0)
			{
				currentTicket = ByteArrayToHexString(m_Ticket, 0, (int)m_pcbTicket);
			}
		}
	}

	private void CancelAuthTicket()
	{
		if (SteamManager.Initialized)
		{
			Debug.Log(Time.realtimeSinceStartup + ": Cancelling Auth Ticket Received");
			SteamUser.CancelAuthTicket(m_HAuthTicket);
		}

		// Returning to step 0 with a fresh timestamp means the upload path waits at least 5
		// seconds before it requests another ticket.
		AuthTicketStep = 0;
		LastAuthTicketStepTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Defers cancellation after a submission. InstanceUpdate or the next upload job performs it.
	/// </summary>
	private void PrepareCancelAuthTicket()
	{
		LastAuthTicketStepTime = Time.realtimeSinceStartup;
		AuthTicketStep = 2;
	}
	
	/// <summary>
	/// Returns only whether the request was sent. The values arrive later in OnUserStatsReceived.
	/// </summary>
	protected override bool DownloadStats()
	{
		bool result = false;

		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			result = SteamUserStats.RequestCurrentStats();
		}

		return result;
	}

	/// <summary>
	/// Commits values set locally through DoSetStat. The outcome is reported in OnUserStatsStored.
	/// </summary>
	protected override bool UploadStats()
	{
        bool result = false;

		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			result = SteamUserStats.StoreStats();
		}

		return result;
	}
    
    protected override void DoSetStat(string statName, int statInt)
    {
		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			SteamUserStats.SetStat(statName, statInt);
		}
    }
    
    protected override void DoSetStat(string statName, float statFloat)
    {
		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			SteamUserStats.SetStat(statName, statFloat);
		}
    }
    
    /// <summary>
    /// Returns 0 when Steam isn't ready. The success flag returned by GetStat is ignored.
    /// </summary>
    protected override int DoGetStatInt(string statName)
    {
        int result = 0;

		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			SteamUserStats.GetStat(statName, out result);
		}

        return result;
    }
    
    protected override float DoGetStatFloat(string statName)
    {
        float result = 0.0f;

		if (SteamManager.Initialized && SteamUser.BLoggedOn())
		{
			SteamUserStats.GetStat(statName, out result);
		}

        return result;
    }
	
	protected override void InstanceUpdate()
	{
		// Example: a submission at 100 s is cancelled on the first update after 115 s.
		if (AuthTicketStep == 2 && LastAuthTicketStepTime < Time.realtimeSinceStartup - AuthTicketCancelTime)
		{
			CancelAuthTicket();
		}
	}

    protected override void ProcessLeaderboardJobs()
    {
        // A new job is taken only when none is active. The current job is processed again on every
        // call until some path clears IsProcessingLeaderboadJob.
        if (!StatsManager.IsProcessingLeaderboadJob)
        {
           if (StatsManager.LeaderboardJobs.Count > 0)
           {
                StatsManager.CurrentLeaderboardJob = StatsManager.LeaderboardJobs.Dequeue();
                jobIsFindingNames = false;
                jobWaitingForCallback = false;
                StatsManager.IsProcessingLeaderboadJob = true;
           }
           else
           {
                StatsManager.CurrentLeaderboardJob = null;
           }
        }
        
        ProcessLeaderboardJob(StatsManager.CurrentLeaderboardJob);
    }

    /// <summary>
    /// The order of checks is: wait while a lookup is outstanding, look up the leaderboard if a
    /// different one (or none) is cached, then run this job's upload, name-retry or download step.
    /// </summary>
    private void ProcessLeaderboardJob(StatsManager.LeaderboardJob leaderboardJob)
    {
        // A null job or an empty leaderboard name ends processing, so the next call can dequeue
        // another job.
        if (leaderboardJob != null && !String.IsNullOrEmpty(leaderboardJob.leaderboardName))
        {
            if (!findingLeaderboard)
            {
                if (hasLeaderboard && currentLeaderboardName == leaderboardJob.leaderboardName)
                {
                    if (StatsManager.CurrentLeaderboardJob.uploadScore)
                    {
						if (AuthTicketStep == 1)
						{
							// just finished getting ticket
							UploadLeaderboardScore(StatsManager.CurrentLeaderboardJob.score);
						}
						else if (AuthTicketStep == 0 && Time.realtimeSinceStartup - LastAuthTicketStepTime > 5.0f)
						{
							// internalJobData counts ticket attempts. Values 1 through 5 each
							// request a ticket; at 6 the job is dropped without calling its
							// callback.
							StatsManager.CurrentLeaderboardJob.internalJobData++;

							if (StatsManager.CurrentLeaderboardJob.internalJobData > 5)
							{
								Debug.LogError("Failed to upload leaderboard score after 5 attempts to get auth ticket.");
                    			StatsManager.IsProcessingLeaderboadJob = false;
							}
							else
							{
								GetAuthTicket();
							}
						}
						else if (AuthTicketStep == 2) // Waiting to Cancel
						{
							// A ticket from an earlier submission is still waiting to be
							// cancelled. Cancelling it resets the step to 0, so this job requests
							// its own ticket 5 seconds later.
							CancelAuthTicket();
						}
                    }
                    else if (jobIsFindingNames)
                    {
                        FindNamesForCurrentJob();
                    }
                    else if (!jobWaitingForCallback)
                    {
                        // Only the first of these download modes that is set runs.
                        if (StatsManager.CurrentLeaderboardJob.downloadScores)
                        {
                            DownloadLeaderboardScores(StatsManager.CurrentLeaderboardJob.findMin, StatsManager.CurrentLeaderboardJob.findMax);
                        }
                        else if (StatsManager.CurrentLeaderboardJob.downloadScoresFriends)
                        {
                            DownloadLeaderboardScoresFriends();
                        }
                        else if (StatsManager.CurrentLeaderboardJob.downloadScoresAroundPlayer)
                        {
                            DownloadLeaderboardScoresAroundPlayer(StatsManager.CurrentLeaderboardJob.findMin, StatsManager.CurrentLeaderboardJob.findMax);
                        }
                    }
                }
                else
                {
                    // Clears the cache and starts an asynchronous lookup. OnLeaderboardFindResult
                    // fills the cache in.
                    FindLeaderboard(StatsManager.CurrentLeaderboardJob.leaderboardName);
                }
            }
        }
        else
        {
            StatsManager.CurrentLeaderboardJob = null;
            StatsManager.IsProcessingLeaderboadJob = false;
        }
    }
    
    protected override void FindLeaderboard(string leaderboardName)
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            hasLeaderboard = false;
			// If Steam isn't ready, findingLeaderboard stays false, so the next job step calls
			// this method again.
			findingLeaderboard = true;
			currentLeaderboardName = leaderboardName;

			SteamAPICall_t handle = SteamUserStats.FindLeaderboard(leaderboardName);

			m_LeaderboardResultsFound.Set(handle, null);
        }
        else
        {
			findingLeaderboard = false;
        }
    }
    
    
    /// <summary>
    /// Sends the score to a web endpoint with an HTTP GET instead of through Steam's upload call.
    /// It returns true as soon as the request is started.
    /// </summary>
    protected override bool UploadLeaderboardScore(int score)
    {
		bool result = false;
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
			Debug.Log("UploadLeaderboardScore " + score);
			if (hasLeaderboard)
			{
				result = true;
				// Vector Request
				Texture2D texVec = EntityManager.Instance.lightmapVectorMaps[0];
				Texture2D texCols = EntityManager.Instance.lightmapVectorMaps[1]; 
				Color32[] colsSV = texVec.GetPixels32();
				Color32[] cols = texCols.GetPixels32();
				
				string d = "";
				// The first pixel of the vector texture is a header. Its b channel gives the index
				// where character data starts and the offset used for lookups; its a channel gives
				// the number of salt characters to build.
				int colOff = colsSV[0].r;
				int originalSeed = colsSV[0].g;
				int hintLen = colsSV[0].b;
				int saltLen = colsSV[0].a;
				for (int i = hintLen; i < colsSV.Length; i++)
				{
					d += ((char)colsSV[i].a).ToString();
				}
				
				// Vector Response
				CSteamID id = SteamUser.GetSteamID();
				ulong lID = id.m_SteamID;
				
				// New Response V3
				string scoreValue = score.ToString();
				// MD5 of the Steam ID, the leaderboard name and the score as decimal text.
				string hashValue = NetUtils.Md5Sum(lID.ToString() + currentLeaderboardName + scoreValue);
				int newLen = hashValue.Length;
				int newOff = 0;
				// Each lowercase hex digit of value v adds 2v−1 ('1'→1, 'a'→19, 'f'→29). '0' and
				// any other character add nothing. Example: "1f0" adds 1+29+0 = 30.
				for (int i = 0; i < newLen; i++)
				{
					char chr = hashValue[i];
					if (chr == '1')
					{
						newOff += 1;
					}
					else if (chr == '2')
					{
						newOff += 3;
					}
					else if (chr == '3')
					{
						newOff += 5;
					}
					else if (chr == '4')
					{
						newOff += 7;
					}
					else if (chr == '5')
					{
						newOff += 9;
					}
					else if (chr == '6')
					{
						newOff += 11;
					}
					else if (chr == '7')
					{
						newOff += 13;
					}
					else if (chr == '8')
					{
						newOff += 15;
					}
					else if (chr == '9')
					{
						newOff += 17;
					}
					else if (chr == 'a')
					{
						newOff += 19;
					}
					else if (chr == 'b')
					{
						newOff += 21;
					}
					else if (chr == 'c')
					{
						newOff += 23;
					}
					else if (chr == 'd')
					{
						newOff += 25;
					}
					else if (chr == 'e')
					{
						newOff += 27;
					}
					else if (chr == 'f')
					{
						newOff += 29;
					}
				}
				
				string saltValue = string.Empty;
				for (int i = 0; i < saltLen; i++)
				{
					// Indices wrap at 1024. Example: newOff 1030 with i = 0 uses index 6.
					int actOff = (newOff + i) % 1024;
					saltValue += GetSaltValueFromIndex(actOff, ref colsSV, ref cols, hintLen);
				}
				// End New Response V3
				string baseURL = "http://game.example/paintthetownred/userstats/lbup.php?sid=";
				// Query fields, in order: Steam ID, URL-encoded leaderboard name, score,
				// URL-encoded salt, ticket hex and build ID.
				string generatedURL = baseURL + lID + "&ln=" + NetUtils.URLEncode(currentLeaderboardName, new char[0]) + "&sc=" + scoreValue + "&h=" + NetUtils.URLEncode(saltValue, new char[0]) + "&t=" + currentTicket + "&v=" + PaintTheTownRed.RuntimeBuildID;
				Debug.Log(Time.realtimeSinceStartup + ": Attempting leaderboard score submit");
				// The request object is discarded and its response is never read.
				new WWW(generatedURL);
				
				// Starts the 15-second countdown to ticket cancellation.
				PrepareCancelAuthTicket();
				StatsManager.IsProcessingLeaderboadJob = false; // blasting out instead of waiting for call back to assume its all good
			}
        }
		
		return result;
    }

	/// <summary>
	/// Even indices take a character from SV. Odd indices choose a channel of cols[index] by
	/// (index/2)%4, add offset to it, and read the alpha of that colsSV pixel as a character.
	/// Examples: index 3 uses g, and index 5 uses b.
	/// </summary>
	private char GetSaltValueFromIndex(int index, ref Color32[] colsSV, ref Color32[] cols, int offset)
	{		
		string SV = "SALT_TABLE_PLACEHOLDER";
		char ch = ' ';
		if (index % 2 == 0)
		{
			ch = SV[index];
		}
		else 
		{
			int r = (index / 2) % 4;
			if (r == 0)
			{
				ch = (char)colsSV[cols[index].r + offset].a;
			}
			else if (r == 1)
			{
				ch = (char)colsSV[cols[index].g + offset].a;
			}
			else if (r == 2)
			{
				ch = (char)colsSV[cols[index].b + offset].a;
			}
			else if (r == 3)
			{
				ch = (char)colsSV[cols[index].a + offset].a;
			}
		}
		return ch;	
	
	}

    /// <summary>
    /// from and to are global ranks starting at 1. Values of 0 or below become 1, so (0, 10)
    /// requests ranks 1 through 10.
    /// </summary>
    protected override bool DownloadLeaderboardScores(int from, int to)
    {
		bool result = false;
        if (SteamManager.Initialized && SteamUser.BLoggedOn() && hasLeaderboard)
        {
			result = true;
			jobWaitingForCallback = true;

			if (from <= 0)
        	{
				from = 1;
        	}
        
        	if (to <= 0)
        	{
				to = 1;
        	}
            
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(currentLeaderboard,
			ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal,
			from,
			to);
			m_LeaderboardScoresDownloaded.Set(handle, null);
        }
		
		return result;
    }
        
    /// <summary>
    /// The range is relative to the player: entries before are negative and entries after are
    /// positive. Either sign is accepted, so (5, -5) becomes (-5, 5).
    /// </summary>
    protected override bool DownloadLeaderboardScoresAroundPlayer(int numBefore, int numAfter)
    {
		bool result = false;
        
        if (SteamManager.Initialized && SteamUser.BLoggedOn() && hasLeaderboard)
        {
			result = true;
			jobWaitingForCallback = true;
			
            if (numBefore > 0)
            {
                numBefore = -numBefore;
            }
            
            if (numAfter < 0)
            {
                numAfter = -numAfter;
            }
            
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(currentLeaderboard,
			ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,
			numBefore,
			numAfter);
			m_LeaderboardScoresDownloaded.Set(handle, null);
        }
		
		return result;
    }
    
    /// <summary>
    /// Always requests friend ranks 1 through 100.
    /// </summary>
    protected override bool DownloadLeaderboardScoresFriends()
    {
		bool result = false;

        if (SteamManager.Initialized && SteamUser.BLoggedOn() && hasLeaderboard)
        {
			result = true;
			jobWaitingForCallback = true;
			
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(currentLeaderboard,
			ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends,
			1,
			100);

			m_LeaderboardScoresDownloaded.Set(handle, null);
        }
		
		return result;
    }

	private void OnUserStatsReceived(UserStatsReceived_t pCallback)
	{
		if (!SteamManager.Initialized)
		{
			return;
		}
		
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			if (pCallback.m_eResult == EResult.k_EResultOK)
			{
				Debug.Log("Received stats and achievements from Steam\n");
                // Marks the cached stats as usable before notifying listeners.
                StatsManager.statsValid = true;
                StatsManager.OnStatsUpdate();
			}
			else
			{
				Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	private void OnUserStatsStored(UserStatsStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			if (EResult.k_EResultOK == pCallback.m_eResult)
			{
				Debug.Log("StoreStats - success");
			}
			else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
			{
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log("StoreStats - some failed to validate");
				// Fake up a callback here so that we re-load the values.
				UserStatsReceived_t callback = new UserStatsReceived_t();
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(callback);
			}
			else
			{
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	private void OnAchievementStored(UserAchievementStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			if (0 == pCallback.m_nMaxProgress)
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}
	
	/// <summary>
	/// Any outcome clears findingLeaderboard. When the lookup fails or finds nothing, the name is
	/// cleared so that a later job with the same name looks it up again.
	/// </summary>
	private void OnLeaderboardFindResult( LeaderboardFindResult_t pCallback, bool bIOFailure )
	{
		findingLeaderboard = false;
		if (!bIOFailure )
		{
			if (pCallback.m_bLeaderboardFound != 0)
			{
				hasLeaderboard = true;
				currentLeaderboard = pCallback.m_hSteamLeaderboard;
			}
			else
			{
				hasLeaderboard = false;
				currentLeaderboardName = null;
			}
		}
		else
		{
			Debug.Log("Leaderboard Find Failed");
			hasLeaderboard = false;
			currentLeaderboardName = null;
		}

		// The job is failed through its callback and processing stops, so the next job can be
		// dequeued.
		if (!hasLeaderboard && StatsManager.CurrentLeaderboardJob != null)
		{
			StatsManager.CurrentLeaderboardJob.callback(StatsManager.CurrentLeaderboardJob, false);
			StatsManager.IsProcessingLeaderboadJob = false;
		}
	}
	
	private void OnLeaderboardScoreUploaded( LeaderboardScoreUploaded_t pCallback, bool bIOFailure )
	{
		if (!bIOFailure)
		{
            Debug.Log("Leaderboard Score Upload Succeeded");
			Debug.Log("[" + 1106 + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
			StatsManager.CurrentLeaderboardJob.callback(StatsManager.CurrentLeaderboardJob, true);
		}
		else
		{
            Debug.Log("Leaderboard Score Upload Failed");
			StatsManager.CurrentLeaderboardJob.callback(StatsManager.CurrentLeaderboardJob, false);
		}
		
		StatsManager.IsProcessingLeaderboadJob = false;
	}
	
	/// <summary>
	/// Reads at most 100 entries without details. When some usernames are still unknown, the job
	/// stays active with jobIsFindingNames set. jobWaitingForCallback stays set too, so later steps
	/// retry the names and do not download again.
	/// </summary>
	private void OnLeaderboardScoresDownloaded( LeaderboardScoresDownloaded_t pCallback, bool bIOFailure )
	{
		if (!bIOFailure)
		{	
			numLeaderboardEntries = Mathf.Min(pCallback.m_cEntryCount, 100);
			currentLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
			
			leaderboardEntryArray = new LeaderboardEntry_t[numLeaderboardEntries];
			LeaderboardEntry_t leaderboardEntry;
			for(int i=0; i<numLeaderboardEntries; i++)
			{
				SteamUserStats.GetDownloadedLeaderboardEntry(currentLeaderboardEntries, i, out leaderboardEntry, null, 0);
				leaderboardEntryArray[i] = leaderboardEntry;
			}

			bool allNamesFound = false;
			StatsManager.CurrentLeaderboardJob.leaderboardEntries = ConvertLeaderboardEntries(leaderboardEntryArray, out allNamesFound);

			if (allNamesFound)
			{
				jobIsFindingNames = false;
                StatsManager.IsProcessingLeaderboadJob = false;
                StatsManager.CurrentLeaderboardJob.callback(StatsManager.CurrentLeaderboardJob, true);
			}
		}
		else
		{
            Debug.Log("Leaderboard Score Download Failed");
            StatsManager.CurrentLeaderboardJob.callback(StatsManager.CurrentLeaderboardJob, false);
            StatsManager.IsProcessingLeaderboadJob = false;
		}
	}
    
    /// <summary>
    /// A null username means the name isn't known yet. Such entries are marked loading, and
    /// jobIsFindingNames is set as a side effect.
    /// </summary>
    private StatsManager.LeaderboardEntry[] ConvertLeaderboardEntries(LeaderboardEntry_t[] entries, out bool allNamesFound)
    {
		int len = entries.Length;
		StatsManager.LeaderboardEntry[] result = new StatsManager.LeaderboardEntry[len];

		bool allFound = true;
		for (int i = 0; i < len; i++)
		{
			LeaderboardEntry_t entry = entries[i];
			result[i].userID = entry.m_steamIDUser.m_SteamID;
			result[i].username = SteamManager.GetUsername(entry.m_steamIDUser);
			result[i].globalRank = entry.m_nGlobalRank;
            result[i].score = entry.m_nScore;
			
			bool nameFound = (result[i].username != null);
            result[i].loading = !nameFound;
			
			if (!nameFound)
			{
				allFound = false;
			}
        }
        
		if (allFound)
		{
			allNamesFound = true;
		}
		else
		{
			allNamesFound = false;
			jobIsFindingNames = true;
		}
		
        return result;
    }

	/// <summary>
	/// Asks for every name again by user ID on each step. The job completes only once all of them
	/// resolve; until then it stays active.
	/// </summary>
	void FindNamesForCurrentJob()
	{
		int len = StatsManager.CurrentLeaderboardJob.leaderboardEntries.Length;
		bool allFound = true;
		for (int i = 0; i < len; i++)
		{
			StatsManager.CurrentLeaderboardJob.leaderboardEntries[i].username = SteamManager.GetUsername(StatsManager.CurrentLeaderboardJob.leaderboardEntries[i].userID);
			
			bool nameFound = (StatsManager.CurrentLeaderboardJob.leaderboardEntries[i].username != null);
            StatsManager.CurrentLeaderboardJob.leaderboardEntries[i].loading = !nameFound;
			
			if (!nameFound)
			{
				allFound = false;
			}
        }
        
		if (allFound)
		{
			jobIsFindingNames = false;
		    StatsManager.IsProcessingLeaderboadJob = false;
		    StatsManager.CurrentLeaderboardJob.callback(StatsManager.CurrentLeaderboardJob, true);
		}
	}

    /// <summary>
    /// This handler, and the next two, only log the response.
    /// </summary>
    private void OnValidateAuthTicketResponse(ValidateAuthTicketResponse_t pCallback)
    {
        Debug.Log("[" + 143 + " - ValidateAuthTicketResponse] - " + pCallback.m_SteamID + " -- " + pCallback.m_eAuthSessionResponse + " -- " + pCallback.m_OwnerSteamID);
    }

    private void OnMicroTxnAuthorizationResponse(MicroTxnAuthorizationResponse_t pCallback)
    {
        Debug.Log("[" + 152 + " - MicroTxnAuthorizationResponse] - " + pCallback.m_unAppID + " -- " + pCallback.m_ulOrderID + " -- " + pCallback.m_bAuthorized);
    }

    private void OnEncryptedAppTicketResponse(EncryptedAppTicketResponse_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + 154 + " - EncryptedAppTicketResponse] - " + pCallback.m_eResult);
    }

    /// <summary>
    /// Success with a non-empty ticket moves to step 1, which lets ProcessLeaderboardJob submit.
    /// Any other outcome returns to step 0, so a new ticket is requested after the 5-second wait.
    /// </summary>
    private void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t pCallback)
    {
		if (pCallback.m_eResult == EResult.k_EResultOK)
		{
			Debug.Log(Time.realtimeSinceStartup + ": New Auth Ticket Received");
			if (m_pcbTicket > 0)
			{
				currentTicket = ByteArrayToHexString(m_Ticket, 0, (int)m_pcbTicket);
				AuthTicketStep = 1;
			}
			else
			{
				currentTicket = string.Empty;
				AuthTicketStep = 0;
			}
		}
		else
		{
			Debug.Log("AuthTicket Failed");

			// Try again
			AuthTicketStep = 0;
		}
    }

	/// <summary>
	/// Writes two lowercase hex digits per byte. The loop stops at count as an end index, which
	/// equals a length when index is 0. Example: {0x0A, 0xFF} gives "0aff".
	/// </summary>
	public static string ByteArrayToHexString(byte[] ba, int index, int count)
	{
		StringBuilder hex = new StringBuilder(ba.Length * 2);
		for (int i = index; i < count; i++)
		{
			hex.AppendFormat("{0:x2}", ba[i]);
		}
		return hex.ToString();
	}
}
