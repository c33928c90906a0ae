/*
 * Holds the game's shared constants (level indices, scene names, play modes and menu modes),
 * static helpers that translate between them, and bookkeeping of build versions. ReadBuildInfo
 * runs once: it loads a BuildID text resource, reads the version of the previous run from
 * SettingsManager, then saves the current version. FirstRunOfVersion and
 * LastRunVersionWasEarlierThan call ReadBuildInfo first, so they always compare against the
 * previous run's value, not the one just saved. Scenario scene names are a base name plus a
 * "-Standard" or "-Challenge" suffix, which GetLevelName adds and StripPlayModeSuffix removes.
 */
using UnityEngine;

public class PaintTheTownRed : MonoBehaviour
{
	public static string Version = "0.7.2";
	public static string EarlyAccessVersionNumber = "7";
	/// <summary>
	/// Starts equal to Version and is replaced from the BuildID resource when that resource has at
	/// least two lines.
	/// </summary>
	public static string RuntimeVersion = Version;
	public static string RuntimeBuildID = "Unknown";

    //Server URLS (Inside and Outside of unity player)
	public const string ServerURL = "http://stats.example/paintthetownred/";
    public const string UsersStatsSubDir = "userstats/";
    public const string LeaderboardSetPage = "lbup.php";

	public const string LastBuildRanSetting = "LastBuildRan";

	// Level Ids Presented to the user
	public const int LevelIndex_Menu 	= 10;
	/// <summary>
	/// Menu and Arena use values outside 0 to 4, so they cannot clash with the scenario indices
	/// that BaseSceneNameFromLevelIndex maps by raw number.
	/// </summary>
	public const int LevelIndex_Arena	= 20;
	public const int LevelIndex_BikerBar = 0;
	public const int LevelIndex_Disco = 1;
	public const int LevelIndex_Prison = 2;
	public const int LevelIndex_PirateCove = 3;
    public const int LevelIndex_Sandbox = 4;

	public const int PlayMode_Standard = 0;
	public const int PlayMode_Challenge = 1;

	public const int MultiplayerMode_SinglePlayer = 0;
	public const int MultiplayerMode_Coop = 1;
	
	public const string LevelName_Splash = "Splash";
	public const string LevelName_Menu = "BaseMenu";
	public const string LevelName_Arena = "Arena";
	public const string LevelName_FinalMenu = "FinalMenu";
	public const string LevelName_LevelEditor = "LevelEditor";
    public const string LevelName_LevelEditorPlay = "LevelEditorPlay"; // Loads all the world assets
	public const string LevelName_BikerBar = "BikerBar";
	public const string LevelName_Disco = "Disco";
	public const string LevelName_Prison = "Prison";
	public const string LevelName_PirateCove = "PirateCove";
    public const string LevelName_Sandbox = "Sandbox";
	
	public const int MenuGameMode_Scenario = 0;
	public const int MenuGameMode_Arena = 1;
	public const int MenuGameMode_Beneath = 2;
	
	/// <summary>
	/// Makes ReadBuildInfo run once per process. LastRunVersion stays null when no setting existed,
	/// and the version checks treat that as a first run.
	/// </summary>
	static bool HasReadBuildInfo = false;
	static string LastRunVersion;

	public static void ReadBuildInfo()
	{
		if (!HasReadBuildInfo)
		{
			RuntimeBuildID = "Unknown Build ID";
			TextAsset buildVersionTextAsset = Resources.Load("BuildID") as TextAsset;
			if (buildVersionTextAsset != null)
			{
				string[] lines = buildVersionTextAsset.text.Split('\n');
				if (lines.Length > 1)
				{
					RuntimeBuildID = lines[0];
					RuntimeVersion = lines[1];
				}
			}

			// Read before the save below overwrites the setting with the current version; this
			// order is what lets LastRunVersion hold the previous run.
			if (SettingsManager.HasSetting(LastBuildRanSetting) )
			{
				LastRunVersion = SettingsManager.GetString(LastBuildRanSetting);
				Debug.Log("Last Run Version: " + LastRunVersion);
			}
			
			SettingsManager.SaveSetting (LastBuildRanSetting, RuntimeVersion);
			
			HasReadBuildInfo = true;
		}
	}

	public static bool FirstRunOfVersion()
	{
		ReadBuildInfo();

		// True when there was no earlier run or the stored string differs in any way, e.g. "0.7.1"
		// against "0.7.2".
		if ( LastRunVersion == null || LastRunVersion != RuntimeVersion )
			return true;
		
		return false;
	}

	/// <summary>
	/// Compares dot-separated parts from left to right. "0.6.9" against "0.7" gives true, since 6
	/// &lt; 7. "0.7" against "0.7.1" gives true, since the parts match and 2 &lt; 3. "0.7.1"
	/// against "0.7" gives false, since the third part has no counterpart. A non-numeric part on
	/// either side counts as earlier, a negative part gives false, and no recorded run gives true.
	/// </summary>
	public static bool LastRunVersionWasEarlierThan(string compareToVersion)
	{
		ReadBuildInfo();

		if ( LastRunVersion != null)
		{
			string[] lastRunVersionSplit = LastRunVersion.Split('.');
			string[] compareToSplit = compareToVersion.Split('.');
			
			int smallerParts = lastRunVersionSplit.Length;
			int largerPartsLen = compareToSplit.Length;

			for(int i = 0; i < smallerParts; ++i)
			{
				if(i < largerPartsLen)
				{
					int lrvPart;
					int ctPart;
					if (int.TryParse(lastRunVersionSplit[i], out lrvPart) )
					{
						if (int.TryParse(compareToSplit[i], out ctPart) )
						{
							if (lrvPart < 0 || ctPart < 0)
							{
								return false;
							}

							if (lrvPart < ctPart)
							{
								return true;
							}
							else if (lrvPart > ctPart)
							{
								return false;
							}
						}
						else
						{
							return true;
						}
					}
					else
					{
						//Cant parse lastRunVersionSplit[i] to an int so this might be a DEV version
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			return smallerParts < largerPartsLen; //The parts compared are the same: earlier only if the last run's version has fewer parts.
		}
		else
		{
			return true;
		}
	}
	
	/// <summary>
	/// The menu index maps to the final menu scene, scenario indices get a play-mode suffix and
	/// Sandbox gets none. Any other index, Arena included, yields an empty string. E.g. (1,
	/// PlayMode_Challenge) gives "Disco-Challenge".
	/// </summary>
	public static string GetLevelName(int levelIndex, int playMode)
	{
		string levelName = string.Empty;
		
		if (levelIndex == LevelIndex_Menu)
		{
			levelName = LevelName_FinalMenu;
		}
		else if (levelIndex == LevelIndex_BikerBar)
		{
			levelName = LevelName_BikerBar + GetPlayModeSuffix(playMode);
		}
		else if (levelIndex == LevelIndex_Disco)
		{
			levelName = LevelName_Disco + GetPlayModeSuffix(playMode);
		}
		else if (levelIndex == LevelIndex_Prison)
		{
			levelName = LevelName_Prison + GetPlayModeSuffix(playMode);
		}
		else if (levelIndex == LevelIndex_PirateCove)
		{
			levelName = LevelName_PirateCove + GetPlayModeSuffix(playMode);
        }
        else if (levelIndex == LevelIndex_Sandbox)
        {
            levelName = LevelName_Sandbox;
        }
		
		return levelName;
	}
	
	/// <summary>
	/// Any playMode other than Standard, including -1, gets the challenge suffix.
	/// </summary>
	public static string GetPlayModeSuffix(int playMode)
	{
		if (playMode == PlayMode_Standard)
			return "-Standard";
		return "-Challenge";
	}
	
	public static bool DoesLevelHaveChallengeMode(int levelIndex)
	{
		if(levelIndex == LevelIndex_BikerBar || levelIndex == LevelIndex_Disco  || levelIndex == LevelIndex_Prison || levelIndex == LevelIndex_PirateCove)
		{
			return true;
		}
		return false;
	}
	
	
	/// <summary>
	/// Matches by prefix, so suffixed scene names resolve: "Prison-Standard" gives 2. Sandbox and
	/// non-scenario names give -1.
	/// </summary>
	public static int LevelIndexFromSceneName(string sceneName)
	{
		if (sceneName.StartsWith(LevelName_BikerBar))
			return LevelIndex_BikerBar;
		if (sceneName.StartsWith(LevelName_Disco))
			return LevelIndex_Disco;
		if (sceneName.StartsWith(LevelName_Prison))
			return LevelIndex_Prison;
		if (sceneName.StartsWith(LevelName_PirateCove))
			return LevelIndex_PirateCove;
	
		return -1;
	}
	
	/// <summary>
	/// Relies on the raw values of the scenario LevelIndex constants; any other index gives null.
	/// </summary>
	public static string BaseSceneNameFromLevelIndex(int index)
	{
		switch(index)
		{
		case 0:
			return LevelName_BikerBar;
		case 1:
			return LevelName_Disco;
		case 2:
			return LevelName_Prison;
		case 3:
			return LevelName_PirateCove;
		default:
			return null;
		}
	}
	
	/// <summary>
	/// Exact match only, so a suffixed name such as "Disco-Standard" returns false.
	/// </summary>
	public static bool IsScenario (string levelName)
	{
		if(levelName == LevelName_BikerBar || levelName == LevelName_Disco 
			|| levelName == LevelName_Prison || levelName == LevelName_PirateCove)
		{
			return true;
		}
		
		return false;
	}
	
	public static bool IsArena (string levelName)
	{
		return (levelName == LevelName_Arena);
	}

    public static bool IsMenu(string levelName)
    {
        if (levelName == LevelName_Menu || levelName == LevelName_FinalMenu || levelName == LevelName_Splash)
        {
            return true;
        }

        return false;
    }
	
	/// <summary>
	/// Exact match like IsScenario; suffixed or other names give -1.
	/// </summary>
	public static int GetScenarioID (string levelName)
	{
		if(levelName == LevelName_BikerBar)
		{
			return LevelIndex_BikerBar;
		}
		else if(levelName == LevelName_Disco)
		{
			return LevelIndex_Disco;
		}
		else if(levelName == LevelName_Prison)
		{
			return LevelIndex_Prison;
		}
		else if(levelName == LevelName_PirateCove)
		{
			return LevelIndex_PirateCove;
		}
		
		return -1;
	}
	
	
	/// <summary>
	/// Tests the suffix with EndsWith but removes it with Replace, which drops every occurrence.
	/// "Disco-Challenge" gives "Disco" with playMode 1; a name without a suffix comes back
	/// unchanged with playMode -1.
	/// </summary>
	public static string StripPlayModeSuffix(string levelName, out int playMode)
	{
		if (levelName.EndsWith(GetPlayModeSuffix(PlayMode_Standard)))
		{
			string strippedPlayMode = levelName.Replace(GetPlayModeSuffix(PlayMode_Standard), string.Empty);
			playMode = PlayMode_Standard;
			return strippedPlayMode;
		}
		else if (levelName.EndsWith(GetPlayModeSuffix(PlayMode_Challenge)))
		{
			string strippedPlayMode = levelName.Replace(GetPlayModeSuffix(PlayMode_Challenge), string.Empty);
			playMode = PlayMode_Challenge;
			return strippedPlayMode;
		}
		
		playMode = -1;
		return levelName;
	}
	
	public static bool DisplayLoadingScreenForLevel(string levelName)
	{
		bool result = false;
		if(levelName != LevelName_FinalMenu && levelName != LevelName_Menu && levelName != LevelName_Splash)
		{
			result = true;
		}
		return result;
	}
	
	/*
	 * Returns a string that will be used in user interface to describe a level.
	 */
	public static string LevelNameForDisplay(string levelName, bool showPlayMode, int arenaChallengeIndex = -1, ulong ugcLevel = 0)
	{
		// A nonzero ugcLevel with no name gets a placeholder, while an empty name with ugcLevel 0
		// is returned as is. Otherwise the suffix is stripped, the base name made friendly and the
		// mode added back in words: "BikerBar-Challenge" with showPlayMode gives "Biker Bar -
		// Challenge".
		int returnedPlayMode = -1;
		if (ugcLevel > 0 && string.IsNullOrEmpty(levelName))
		{
			levelName = "Unknown Player Created Level";
		}
		else if (!string.IsNullOrEmpty(levelName))
		{
			levelName = FriendlyLevelName(PaintTheTownRed.StripPlayModeSuffix(levelName, out returnedPlayMode), arenaChallengeIndex);
			if (showPlayMode)
			{
				if (returnedPlayMode == PlayMode_Standard)
				{
					levelName += " - Standard";
				}
				else if (returnedPlayMode == PlayMode_Challenge)
				{
					levelName += " - Challenge";
				}
			}
		}
	
		return levelName;
	}
	
	/// <summary>
	/// Disco and Prison map to themselves, and unknown names pass through unchanged.
	/// </summary>
	static string FriendlyLevelName(string levelName, int arenaChallengeIndex = -1)
	{
		if (levelName == PaintTheTownRed.LevelName_BikerBar)
		{
			levelName = "Biker Bar";
		}
		else if (levelName == PaintTheTownRed.LevelName_Disco)
		{
			levelName = PaintTheTownRed.LevelName_Disco;
		}
		else if (levelName == PaintTheTownRed.LevelName_Prison)
		{
			levelName = PaintTheTownRed.LevelName_Prison;
		}
		else if (levelName == PaintTheTownRed.LevelName_PirateCove)
		{
			levelName = "Pirate Cove";
		}
		else if (levelName == PaintTheTownRed.LevelName_Arena)
		{
			// arenaChallengeIndex is zero-based; the default of -1 yields "Arena Challenge 0".
			levelName = "Arena Challenge " + (arenaChallengeIndex+1);
		}
		else if (levelName == LevelName_LevelEditor)
		{
			levelName = "Level Editor";
		}
		
		return levelName;
	}

    /// <summary>
    /// Returns false for every scene.
    /// </summary>
    public static bool FramerateLimitedScene(string sceneName)
    {
        return false;
    }

    /// <summary>
    /// Plain string equality, so any difference at all marks two versions as incompatible.
    /// </summary>
    public static bool CompatibleMultiplayerVersion(string version1, string version2)
    {
        if (version1 == version2) // Have the same version
        {
            return true;
        }

        return false;
    }
}
