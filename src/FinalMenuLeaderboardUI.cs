/*
 * Shows one leaderboard at a time as a scrolling list. ShowLeaderboardType clears the list, moves
 * its download callback from the previous leaderboard to one fetched by name and display type, and
 * starts a download. ScoresDownloaded fills the list only if the result belongs to the name
 * requested most recently. Rows are clones of a hidden template spaced 40 units apart, and the
 * scroll content's height is resized to fit them. SetDisplayType switches the visible header and
 * reports whether the type changed, so the caller decides whether to reload.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class FinalMenuLeaderboardUI : MonoBehaviour
{
    /// <summary>
    /// Vertical step between rows; PopulateList sizes the content with the same 40 units per row.
    /// </summary>
    const float offsetY = -40f;

    public GameObject entryTemplate;
	GameObject[] entryObjects;
	public GameObject[] typeHeaders;
	public Transform scrollContent;

    Leaderboards.Leaderboard currentLeaderboard;
    string currentLeaderboardName = string.Empty;
    /// <summary>
    /// Defaults to Global, the first enum value, so that header shows until SetDisplayType is
    /// called.
    /// </summary>
    FinalMenuLeaderboardUI.DisplayType displayType;
    StatsManager.LeaderboardEntry[] currentEntries;

    public bool loadingData;

    /// <summary>
    /// Converted to Leaderboards.Type by numeric value, so order matters: Global 0, Friends 1 and
    /// Player 2 map to the Leaderboards.Type values 0, 1 and 2.
    /// </summary>
    public enum DisplayType
    {
        Global, Friends, Player
    }

	public static Leaderboards.Type DisplayTypeToLeaderboardType(DisplayType dType)
	{
		return (Leaderboards.Type)((int)dType);
	}

    void OnEnable()
    {
        // The template is only a source to clone; it stays hidden, and each clone is activated on
        // its own.
        this.entryTemplate.SetActive(false);

		for (int t = 0; t < this.typeHeaders.Length; t++)
		{
			this.typeHeaders[t].SetActive(t == (int)this.displayType);
		}
    }

    /// <summary>
    /// Detaches from the last requested leaderboard so its completion callback is not left pointing
    /// at this object.
    /// </summary>
    void OnDestroy()
    {
        if (currentLeaderboard != null)
        {
            currentLeaderboard.UnregisterCallback(new Leaderboards.Leaderboard.CompleteCallback(this.ScoresDownloaded));
        }
    }

    /// <summary>
    /// Returns true only when the type actually differs; FinalMenuArena reloads the leaderboard
    /// only on true.
    /// </summary>
    public bool SetDisplayType(FinalMenuLeaderboardUI.DisplayType newDisplayType)
    {
		FinalMenuLeaderboardUI.DisplayType prevDisplayType = this.displayType;
        this.displayType = newDisplayType;
		
		for (int t = 0; t < this.typeHeaders.Length; t++)
		{
			this.typeHeaders[t].SetActive(t == (int)this.displayType);
		}
		
		bool displayTypeChanged = !(prevDisplayType == this.displayType);
		return displayTypeChanged;
    }

    public void ShowLeaderboardForLevel(int levelIndex)
    {
		ShowLeaderboardType(Stats.GetLeaderboardNameForLevel(levelIndex));
    }
	
	public void ShowLeaderboardForArenaChallenge(int challengeNumber)
	{
		ShowLeaderboardType(Stats.GetLeaderboardNameForArenaChallenge(challengeNumber));	
	}
	
	/// <summary>
	/// A null name only clears the list and leaves the previous leaderboard's callback registration
	/// and loadingData as they were.
	/// </summary>
	public void ShowLeaderboardType(string leaderboardName)
	{
		ClearList();

        if (leaderboardName != null)
        {
            this.loadingData = true;
            this.currentLeaderboardName = leaderboardName;

            if (currentLeaderboard != null)
            {
                // Unregistering the old leaderboard first keeps its results from reaching this
                // list.
                currentLeaderboard.UnregisterCallback(new Leaderboards.Leaderboard.CompleteCallback(this.ScoresDownloaded));
            }

			// If GetLeaderboard returns null, nothing is downloaded and loadingData stays true.
			currentLeaderboard = Leaderboards.GetLeaderboard(leaderboardName, DisplayTypeToLeaderboardType(displayType));

            if (currentLeaderboard != null)
            {
                currentLeaderboard.RegisterCallback(new Leaderboards.Leaderboard.CompleteCallback(ScoresDownloaded));
                currentLeaderboard.DownloadScores();
            }
        }
	}

    [SkipRename]
    void ScoresDownloaded(Leaderboards.Leaderboard leaderboard, bool success)
    {
        this.loadingData = false;
        if (success)
        {
            if (leaderboard.name == currentLeaderboardName)
            {
                this.currentEntries = leaderboard.entries;
                PopulateList();
            }
        }
        else
        {
            Debug.Log("Failed to download leaderboard scores");
        }

    }

    /// <summary>
    /// Destroys all rows and shrinks the scroll content to its 20-unit empty height, the same base
    /// that PopulateList adds to.
    /// </summary>
    void ClearList()
    {
        if (this.entryObjects != null)
        {
			for (int i = 0; i < this.entryObjects.Length; i++)
			{
				Destroy(this.entryObjects[i]);
			}
        }
		
        if (scrollContent)
        {
			RectTransform sheet = this.scrollContent.GetComponent<RectTransform>();
			if (sheet)
			{
                Vector2 sheetPos = sheet.sizeDelta;
				sheetPos.y = 20f;
				sheet.sizeDelta = sheetPos;
			}
        }
		
        this.entryObjects = null;
    }

    void PopulateList()
    {
        // Clearing first ensures rows from an earlier result do not remain under the new ones.
        this.ClearList();

        if (this.currentEntries != null && this.entryTemplate)
        {
            int entries = this.currentEntries.Length;
            this.entryObjects = new GameObject[entries];
            for (int i = 0; i < entries; i++)
            {
                 RectTransform templateTransform = this.entryTemplate.GetComponent<RectTransform>();
                 this.entryObjects[i] = Instantiate(this.entryTemplate);
                 RectTransform entryObjectTransform = this.entryObjects[i].GetComponent<RectTransform>();
                 this.entryObjects[i].SetActive(true);
                 entryObjectTransform.SetParent(templateTransform.parent);
                 Vector2 position = templateTransform.anchoredPosition;
                 // Row i sits 40*i units below the template: the third row, i = 2, lands at the
                 // template's y minus 80.
                 position.y += offsetY * i;
                 entryObjectTransform.anchoredPosition = position;
                 entryObjectTransform.sizeDelta = templateTransform.sizeDelta;
                 entryObjectTransform.right = templateTransform.right;
                 entryObjectTransform.localScale = templateTransform.localScale;
                LeaderboardEntryUI leaderboardEntry = this.entryObjects[i].GetComponent<LeaderboardEntryUI>();
                leaderboardEntry.Set(this.currentEntries[i].globalRank, this.currentEntries[i].username, this.currentEntries[i].score);
            }
			
            if (this.scrollContent)
            {
                Vector2 sheetPosition = this.scrollContent.GetComponent<RectTransform>().sizeDelta;
                // The height fits every row plus the 20-unit base: 5 entries give 5*40 + 20 = 220.
                sheetPosition.y = entries * 40f + 20f;
                this.scrollContent.GetComponent<RectTransform>().sizeDelta = sheetPosition;
            }
        }
    }
}
