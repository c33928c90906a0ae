/*
 * Builds thumbnail grids for installed user-made levels: a subscribed panel ordered by the sort
 * scroller, and an optional favourites panel. Each list is rebuilt from
 * JALVIRIOSteamUGC.InstalledLevels on enable and through the callbacks registered for
 * subscribed-level changes; the subscribed list is also rebuilt when the sort index changes. Only
 * available levels that are up to date or out of date, with a file version from 1 to 3, are
 * listed, and favourites also need isFavourited. ListUGCLevels destroys the old thumbnails, lays
 * new ones out three per row and resizes the panel to fit.
 */
using System.Collections.Generic;
using UnityEngine;

public class FinalMenuUGCLevels : MonoBehaviour
{
	/// <summary>
	/// Highest score first; nulls sort before all levels.
	/// </summary>
	public class LevelRatingComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if(x == null && y == null)
			{
				return 0;
			}

			if(x == null)
			{
				return -1;
			}

			if(y == null)
			{
				return 1;
			}

			if(x.score > y.score)
			{
				return -1;
			}

			if(x.score < y.score)
			{
				return 1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Unplayed before played, nulls first; ties compare equal and List.Sort is unstable, so the
	/// order within each group may change.
	/// </summary>
	public class LevelUnplayedComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if(x == null && y == null)
			{
				return 0;
			}

			if(x == null)
			{
				return -1;
			}

			if(y == null)
			{
				return 1;
			}

			if(x.hasPlayed == y.hasPlayed)
			{
				return 0;
			}

			if(!x.hasPlayed)//unplayed first
			{
				return -1;
			}

			return 1;
		}
	}

	/// <summary>
	/// Latest timeAddedToUserList first; nulls first.
	/// </summary>
	public class LevelTimeAddedComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if(x == null && y == null)
			{
				return 0;
			}
			
			if(x == null)
			{
				return -1;
			}
			
			if(y == null)
			{
				return 1;
			}
			
			if(x.timeAddedToUserList == y.timeAddedToUserList)
			{
				return 0;
			}
			
			if(x.timeAddedToUserList < y.timeAddedToUserList)
			{
				return 1;
			}
			
			return -1;
		}
	}

	/// <summary>
	/// Latest timeCreated first; nulls first.
	/// </summary>
	public class LevelTimeCreatedComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if(x == null && y == null)
			{
				return 0;
			}
			
			if(x == null)
			{
				return -1;
			}
			
			if(y == null)
			{
				return 1;
			}
			
			if(x.timeCreated == y.timeCreated)
			{
				return 0;
			}
			
			if(x.timeCreated < y.timeCreated)
			{
				return 1;
			}
			
			return -1;
		}
	}

	public static JALVIRIOSteamUGC.UGCInstalled SelectedLevel;
	public static bool NewLevelSelected = false;

	public RectTransform panelFavourites;
	public RectTransform panelSubscribed;
	public FinalMenuScrollerButton scrollerSort;
	public GameObject levelThumbPrefab;
	
	private bool panelFavouritesShowing;
	private int scrollerSortIndex = 0;
	/// <summary>
	/// Grid layout: the first thumbnail sits at (25, -10), columns are 325 apart and rows yOffset
	/// apart, which is negative so rows go downward.
	/// </summary>
	private float xOffsetLeft = 25.0f;
	private float yOffsetTop = -10.0f;
	private float xOffset = 325.0f;
	public float yOffset = -250.0f;
	private List<GameObject> favouritesThumbObjects = new List<GameObject>();
	private List<GameObject> subscribedThumbObjects = new List<GameObject>();
	private List<GameObject> getMoreThumbObjects = new List<GameObject>();

	private void OnEnable()
	{
        // Without an initialized SteamManager, the subscribed panel gets 16 null entries, so 16
        // thumbnails are set up with null.
        if(SteamManager.Initialized)
        {
    		// Each callback registered here is removed in OnDisable.
    		JALVIRIOSteamUGC.RegisterSubscribedLevelChange(SetupSubscribedList);
    		SetupSubscribedList();

    		if(panelFavourites != null)
    		{
    			JALVIRIOSteamUGC.RegisterSubscribedLevelChange(SetupFavouritesList);
    			SetupFavouritesList();
    		}
        }
        else
        {
            List<JALVIRIOSteamUGC.UGCInstalled> test = new List<JALVIRIOSteamUGC.UGCInstalled>();

            for(int i = 0; i < 16; i++)
            {
                test.Add(null);
            }

            ListUGCLevels(panelSubscribed, test, ref subscribedThumbObjects);
        }
	}

	private void OnDisable()
	{
		JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(SetupSubscribedList);

		if(panelFavourites != null)
		{
			JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(SetupFavouritesList);
		}
	}

	private void Update()
	{
		// A sort change rebuilds only the subscribed list.
		if(scrollerSort.index != scrollerSortIndex)
		{
			scrollerSortIndex = scrollerSort.index;
			SetupSubscribedList();
		}

		if(panelFavourites != null && panelFavourites.gameObject.activeInHierarchy)
		{
			panelFavouritesShowing = true;

			// While the favourites panel is visible, its select element points at the first
			// thumbnail so FinalMenuSelectElement.SelectElement can focus it.
			if(favouritesThumbObjects != null && favouritesThumbObjects.Count > 0)
			{
				panelFavourites.GetComponent<FinalMenuSelectElement>().firstElement = favouritesThumbObjects[0];
			}
		}
		else
		{
			panelFavouritesShowing = false;
		}
	}

	private void SetupFavouritesList()
	{
		List<JALVIRIOSteamUGC.UGCInstalled> fillWithLevels = new List<JALVIRIOSteamUGC.UGCInstalled>();

		for(int i = 0; i < JALVIRIOSteamUGC.InstalledLevels.Count; i++)
		{
			if(JALVIRIOSteamUGC.InstalledLevels[i].IsAvailable())
			{
				if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.UpToDate || JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate)
				{
					byte version;
					string name = LevelEditor.GetLevelNameFromFile(JALVIRIOSteamUGC.InstalledLevels[i].levelFile, out version);

					// Only levels whose file reports a version from 1 to 3 are listed; 0 and
					// values above 3 are skipped.
					if(version <= 3 && version != 0)
					{
						if(JALVIRIOSteamUGC.InstalledLevels[i].isFavourited)
						{
							fillWithLevels.Add(JALVIRIOSteamUGC.InstalledLevels[i]);
						}
					}
				}
				else if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles)
				{
					//Do nothing
				}
				else if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.Downloading)
				{
					//Do nothing
				}
			}
			else
			{
				//Not available or blacklisted
			}
		}

		ListUGCLevels(panelFavourites, fillWithLevels, ref favouritesThumbObjects);
	}

	private void SetupSubscribedList()
	{
		List<JALVIRIOSteamUGC.UGCInstalled> fillWithLevels = new List<JALVIRIOSteamUGC.UGCInstalled>();

		for(int i = 0; i < JALVIRIOSteamUGC.InstalledLevels.Count; i++)
		{
			if(JALVIRIOSteamUGC.InstalledLevels[i].IsAvailable())
			{
				if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.UpToDate || JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate)
				{
					byte version;
					string name = LevelEditor.GetLevelNameFromFile(JALVIRIOSteamUGC.InstalledLevels[i].levelFile, out version);

					if(version <= 3 && version != 0)
					{
						fillWithLevels.Add(JALVIRIOSteamUGC.InstalledLevels[i]);
					}
				}
				else if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles)
				{
					//Do nothing
				}
				else if(JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.Downloading)
				{
					//Do nothing
				}
			}
			else
			{
				//Not available or blacklisted
			}
		}
		
		// Index 0 reverses InstalledLevels order by inserting each level at the front, so A, B, C
		// becomes C, B, A; index 1 sorts by score, 2 puts unplayed first and 3 puts newest created
		// first; any other index keeps the original order.
		if(scrollerSort.index == 0)
		{
			JALVIRIOSteamUGC.UGCInstalled[] array = fillWithLevels.ToArray();
			fillWithLevels.Clear();

			for(int i = 0; i < array.Length; i++)
			{
				fillWithLevels.Insert(0, array[i]);
			}
		}
		else if(scrollerSort.index == 1)
		{
			LevelRatingComparer comparer = new LevelRatingComparer();
			fillWithLevels.Sort(comparer);
		}
		else if(scrollerSort.index == 2)
		{
			LevelUnplayedComparer comparer = new LevelUnplayedComparer();
			fillWithLevels.Sort(comparer);
		}
		else if(scrollerSort.index == 3)
		{
			LevelTimeCreatedComparer comparer = new LevelTimeCreatedComparer();
			fillWithLevels.Sort(comparer);
		}
		
		ListUGCLevels(panelSubscribed, fillWithLevels, ref subscribedThumbObjects);
	}

	private void ListUGCLevels(RectTransform parent, List<JALVIRIOSteamUGC.UGCInstalled> ugcInstalled, ref List<GameObject> panelObjects)
	{
		// Thumbnails from the previous build are destroyed before the new ones are made.
		for(int i = 0; i < panelObjects.Count; i++)
		{
			Destroy(panelObjects[i]);
		}

		panelObjects.Clear();

		int max = ugcInstalled.Count;
		int y = 0;
		int x = 0;
		
		for(int i = 0; i < max; i++)
		{
			GameObject go = (GameObject)Instantiate(levelThumbPrefab, parent);
			// The second argument is true only for an instance with no favourites panel.
			go.GetComponent<MenuElementUGCLevel>().Setup(ugcInstalled[i], panelFavourites == null, false);
			panelObjects.Add(go);
			
			RectTransform rect = go.GetComponent<RectTransform>();
			rect.localScale = Vector3.one;
			rect.anchoredPosition = new Vector2(xOffsetLeft + x * xOffset, yOffsetTop + y * yOffset);
			
			// The cell advances only if another thumbnail follows, so x and y end on the last
			// filled cell. With 7 levels the cells are (0,0) to (2,0), (0,1) to (2,1), then (0,2),
			// and y ends at 2.
			if(i + 1 < max)
			{
				x += 1;
				
				if(x >= 3)
				{
					x = 0;
					y += 1;
				}
			}
		}
		
		Vector2 size = parent.sizeDelta;
		// Height covers y + 1 rows plus 10: with y 2 and yOffset -250, |-10 + 3 × -250| + 10 =
		// 770. An empty list is still sized for one row: |-10 - 250| + 10 = 270.
		size.y = Mathf.Abs(yOffsetTop + ((y + 1) * yOffset)) + 10.0f;
		parent.sizeDelta = size;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonOpenWorkshop()
	{
		GameManager.OpenURL("http://steamcommunity.com/app/YOUR_STEAM_APP_ID/workshop/");
	}
}
