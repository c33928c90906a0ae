/*
 * Lists one leaderboard's entries in a scroll view. ShowLeaderboardType clears the rows and moves
 * the download callback to the leaderboard fetched for the name and display type. It then starts a
 * download. ScoresDownloaded rebuilds the rows from a template, 40 units apart, and resizes the
 * scroll content to fit them. OnDestroy unregisters the last callback.
 */
using Beebyte.Obfuscator;

using UnityEngine;
using UnityEngine.UI;

public class LeaderboardMenu : MonoBehaviour
{
	public enum DisplayType
	{
		Global,
		Friends,
		Player
	}

	public bool loadingData;

	public GameObject entryTemplate;
	private GameObject[] entryObjects;
	public Transform scrollContent;

	private const float offsetY = -40f;

	private string currentLeaderboardName = string.Empty;
	private Leaderboards.Leaderboard currentLeaderboard;
	private DisplayType displayType;

	private StatsManager.LeaderboardEntry[] currentEntries;

	public static Leaderboards.Type DisplayTypeToLeaderboardType(DisplayType dType)
	{
		// The cast works only while Global, Friends and Player line up with the values of
		// Leaderboards.Type.
		return (Leaderboards.Type)dType;
	}

	void OnDestroy()
	{
		if(currentLeaderboard != null)
		{
			currentLeaderboard.UnregisterCallback(ScoresDownloaded);
		}
	}

	public bool SetDisplayType(DisplayType newDisplayType)
	{
		DisplayType previousDisplayType = displayType;
		displayType = newDisplayType;

		// Returns whether the type changed, so a caller can decide whether to reload; nothing is
		// fetched here.
		return previousDisplayType != displayType;
	}

	public void ShowLeaderboardForLevel(int levelIndex)
	{
		ShowLeaderboardType(Stats.GetLeaderboardNameForLevel(levelIndex));
	}

	public void ShowLeaderboardForArenaChallenge(int challengeNumber)
	{
		ShowLeaderboardType(Stats.GetLeaderboardNameForArenaChallenge(challengeNumber));
	}

	public void ShowLeaderboardType(string leaderboardName)
	{
		ClearList();
		
		// A null name leaves the list empty, and the previous leaderboard keeps its callback
		// registered.
		if(leaderboardName != null)
		{
			loadingData = true;
			currentLeaderboardName = leaderboardName;
			// The old leaderboard's callback is removed first, so a late download from it cannot
			// reach this menu.
			if(currentLeaderboard != null)
			{
				currentLeaderboard.UnregisterCallback(ScoresDownloaded);
			}
			currentLeaderboard = Leaderboards.GetLeaderboard(leaderboardName, DisplayTypeToLeaderboardType(displayType));
			if(currentLeaderboard != null)
			{
				currentLeaderboard.RegisterCallback(ScoresDownloaded);
				currentLeaderboard.DownloadScores();
			}
		}
	}

	[SkipRenameAttribute]
	private void ScoresDownloaded(Leaderboards.Leaderboard leaderboard, bool success)
	{
		loadingData = false;
		if(success)
		{
			// Results for any leaderboard other than the one last requested are dropped, but
			// loadingData is still cleared.
			if(leaderboard.name == currentLeaderboardName)
			{
				currentEntries = leaderboard.entries;
				PopulateList();
			}
		}
		else
		{
			Debug.Log("Failed to download leaderboard scores");
		}
	}

	private void ClearList()
	{
		if(entryObjects != null)
		{
			for(int l = 0; l < entryObjects.Length; l++)
			{
				Destroy(entryObjects[l]);
			}
		}
		if(scrollContent)
		{
			RectTransform scrollContentRect = scrollContent.GetComponent<RectTransform>();
			if(scrollContentRect)
			{
				Vector2 vSize = scrollContentRect.sizeDelta;
				// An empty list leaves 20 units of height, the same padding PopulateList adds
				// below the rows.
				vSize.y = 20f;
				scrollContentRect.sizeDelta = vSize;
			}
		}
		entryObjects = null;
	}

	private void PopulateList()
	{
		ClearList();

		if(currentEntries != null && entryTemplate)
		{
			int entryCount = currentEntries.Length;

			entryObjects = new GameObject[entryCount];

			RectTransform entryRect = entryTemplate.GetComponent<RectTransform>();

			for(int i = 0; i < entryCount; i++)
			{			
				entryObjects[i] = Instantiate<GameObject>(entryTemplate);

				RectTransform rect = entryObjects[i].GetComponent<RectTransform>();

				entryObjects[i].SetActive(true);
				
				rect.SetParent(entryRect.parent);

				Vector2 vPos = entryRect.anchoredPosition;
				// Rows step down from the template's own position: row 0 sits on it, and row 2 is
				// 80 units below.
				vPos.y += offsetY * i;
				rect.anchoredPosition = vPos;
				rect.sizeDelta = entryRect.sizeDelta;
				rect.right = entryRect.right;
				rect.localScale = entryRect.localScale;
				
				LeaderboardEntryUI lbui = entryObjects[i].GetComponent<LeaderboardEntryUI>();

				lbui.Set(currentEntries[i].globalRank, currentEntries[i].username, currentEntries[i].score);
			}
			
			if(scrollContent)
			{
				RectTransform scrollRect = scrollContent.GetComponent<RectTransform>();
				
				Vector2 vSize = scrollRect.sizeDelta;
				
				// Three entries give 3 * 40 + 20 = 140 units of content height.
				vSize.y = entryCount * 40f + 20f;
				
				scrollRect.sizeDelta = vSize;
			}
		}
	}
}
