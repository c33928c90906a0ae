/*
 * Downloads a '|'-separated list of thumbnail atlas images from a server. It saves each listed
 * image that is not already on disk into the local atlas directory, then prunes that directory so
 * each known level keeps at most ten atlases. Start issues the list request, and Update polls it
 * and then each atlas request in turn, with DownloadAtlas picking the next missing file. When
 * neither request is active, Update prunes once and HasDownloaded turns true. GetAtlasesForLevel
 * loads matching JPEG files into textures cached per level, and loading any scene other than the
 * hub frees that cache.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
public class AnimatedGIFAtlases : MonoBehaviour
{
	/*
		Desc:		This Class Is Responsible For Download The List Of Currrent Animated GIF Atlas Used For Thumbnails From The Server 
	*/
	private const string AtlasListURL = "http://atlas-server.example/gifs/atlasImageList.txt";

	public static AnimatedGIFAtlases Instance = null;

	private string atlasServerDirectory = string.Empty;				// Web Location Of AnimatedGIF Atlases
	private List<string> atlasList = new List<string>();			    // List Of The Atlas Files To Be Downloaded

	/// <summary>
	/// Shared by the list request and the atlas requests; only one is active at a time, selected by
	/// isGettingList and isDownloading.
	/// </summary>
	private WWW downloadWWW;										//	Downloading Class
	public bool HasDownloaded														// True Once Downloading Has Finished
	{
		get { return finishedDownloading; }
	} 
	private bool isGettingList;
	private bool isDownloading;
	private bool finishedDownloading;								// Is Finished When Not Currently Downloading Any Files
	private int currentAtlasIndex;								//	Currently Downloading

	private Texture2D[] atlasTextures =  new Texture2D[0];

	/// <summary>
	/// Keyed by level name; holds the array GetAtlasesForLevel built for that level until
	/// UnloadTextureAtlasResources clears it.
	/// </summary>
	private Dictionary<string, Texture2D[]> loadedAtlasTextures = new Dictionary<string, Texture2D[]>(5);

	private static string[] AvailableLevels = { "BikerBar", "Disco", "Prison", "PirateCove", "Sandbox" };
	private void OnEnable()
	{
		Instance = this;
		SceneManager.sceneLoaded += SceneLoaded;
	}

	private void OnDestroy() 
	{
		SceneManager.sceneLoaded -= SceneLoaded;
	}

	private void Start()
	{
		// Begin Downloading The List Of Animated GIF Atlases
		isGettingList = true;
		downloadWWW = new WWW(AtlasListURL);
	}

	private void SceneLoaded(Scene scene, LoadSceneMode sceneMode) {
		if (scene.name != "BeneathHub") {
			UnloadTextureAtlasResources();
		}
	}

	private void Update()
	{
		if(isGettingList)
		{
			// On a request error, list fetching stops and Update's final block then treats the
			// work as finished.
			if(downloadWWW == null || !string.IsNullOrEmpty(downloadWWW.error))
			{
				Debug.Log("Failed getting atlas list");
				downloadWWW.Dispose();
				downloadWWW = null;
				isGettingList = false;
			}
			else if(downloadWWW.isDone && !string.IsNullOrEmpty(downloadWWW.text))
			{
				// The text is split on '|': for "dir/|a.jpg|b.jpg" the directory is "dir/" and the
				// candidates are "a.jpg" and "b.jpg".
				string[] dataSplit = downloadWWW.text.Split('|');
				if(dataSplit.Length > 1)
				{
					// First Line Will Contain The Web Directory
					atlasServerDirectory = dataSplit[0];

					// All Other Lines Will Contain Animated GIF Atlas File Names

					for(int i = 1; i < dataSplit.Length; ++i)
					{
						// Only bare file names are accepted, so each saved file is written
						// directly into the local atlas directory.
						if(!string.IsNullOrEmpty(dataSplit[i]) && IsLocalFileName(dataSplit[i]))
						{
							atlasList.Add(dataSplit[i]);
						}
					}

					downloadWWW.Dispose();
					downloadWWW = null;
					isGettingList = false;

					// If Any Atlases Are To Be Downloaded Then Download Them
					if(atlasList.Count > 0)
					{
						currentAtlasIndex = 0;
						DownloadAtlas();
					}
				}
			}
		}
		else if(isDownloading)
		{
			if(downloadWWW == null || !string.IsNullOrEmpty(downloadWWW.error))
			{
				Debug.Log("Failed downloading GIF Atlas: " + atlasList[currentAtlasIndex] + ". " + (downloadWWW != null? downloadWWW.error : "null"));
				
				downloadWWW.Dispose();
				downloadWWW = null;
				isDownloading = false;
			}
			else if(downloadWWW.isDone)
			{
				// Save To File And Move Onto Next GIF Atlas
				File.WriteAllBytes(Path.Combine(SaveManager.LocalAtlasGifDirectory(), this.atlasList[this.currentAtlasIndex]), downloadWWW.bytes);

				downloadWWW.Dispose();
				downloadWWW = null;
				
				isDownloading = false;

				currentAtlasIndex++;
				if(currentAtlasIndex < atlasList.Count)
				{
					DownloadAtlas();
				}
			}
		}

		// Runs once both phases are idle, whether they ended by success, error or an empty list;
		// the finishedDownloading guard makes the prune happen once.
		if (!isDownloading && !isGettingList) {
			if (!finishedDownloading)
				DeleteOldFiles (Directory.GetFiles (SaveManager.LocalAtlasGifDirectory (), "*.jpg"));

			finishedDownloading = true;
		}
	}

	/// <summary>
	/// Rejects names with invalid file or path characters, "." and "..", rooted paths and names
	/// with a directory part; "sub/a.jpg" fails because Path.GetFileName returns "a.jpg".
	/// </summary>
	private static bool IsLocalFileName(string name)
	{
		if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
			return false;
		return name != "." && name != ".." && name == Path.GetFileName(name) && !Path.IsPathRooted(name);
	}

	/// <summary>
	/// Skips entries whose file already exists, then either requests the first missing one or, when
	/// none is left, ends the download phase and prunes.
	/// </summary>
	private void DownloadAtlas()
	{
		while(currentAtlasIndex < atlasList.Count)
		{
			// Check If Atlas Already Downloaded
			if(File.Exists(Path.Combine(SaveManager.LocalAtlasGifDirectory(), this.atlasList[this.currentAtlasIndex])))
			{
				currentAtlasIndex++;
			}
			else
			{
				break;
			}
		}

		if(currentAtlasIndex < atlasList.Count)
		{
			// Plain concatenation, so the directory entry in the list must end with a separator.
			string atlasLocation = this.atlasServerDirectory + atlasList[currentAtlasIndex];
			downloadWWW = new WWW(atlasLocation);
			isDownloading = true;
		}
		else
		{
			isDownloading = false;
			if (!finishedDownloading)
				DeleteOldFiles (Directory.GetFiles (SaveManager.LocalAtlasGifDirectory (), "*.jpg"));
			
			finishedDownloading = true;
		}
	}

	/// <summary>
	/// On the first call for a level, loads up to max local JPEGs whose file name (the text after
	/// the last '/') contains the level text, then trims the array to the number loaded; max 4 with
	/// two matches gives length 2. Later calls for that level return the cached array whatever max
	/// is.
	/// </summary>
	public Texture2D[] GetAtlasesForLevel (int max, string level)
	{
		Texture2D[] atlasesForLevel = null;
		if (!loadedAtlasTextures.TryGetValue (level, out atlasesForLevel)) {
			atlasesForLevel = new Texture2D[max];
			var localWebDirectory = SaveManager.LocalAtlasGifDirectory ();
			var localAtlasFiles = Directory.GetFiles (localWebDirectory, "*.jpg");
			var localAtlasFilesLength = localAtlasFiles.Length;
			var loadedCount = 0;
			for (int i = 0; i < localAtlasFilesLength; i++) {
				var path = localAtlasFiles [i];
				var idx = path.LastIndexOf ('/');
				if (idx > 0) {
					var name = path.Substring (idx + 1, path.Length - idx - 1);
					if (name.Contains (level)) {
						var texture = new Texture2D (2, 2);
						if (texture.LoadImage (File.ReadAllBytes (localAtlasFiles [i]))) {
							texture.name = name.Replace (".jpg", string.Empty);
							atlasesForLevel [loadedCount] = texture;
							loadedCount++;
							if (loadedCount == max) {
								break;
							}
						}
					}
				}
			}

			if (loadedCount < max) {
				System.Array.Resize (ref atlasesForLevel, loadedCount);
			}

			loadedAtlasTextures [level] = atlasesForLevel;
		}

		return atlasesForLevel;
	}

	/// <summary>
	/// Treats each file name as dash-separated fields, the third a level name and the fourth an
	/// integer time: "x-y-Disco-1500-z.jpg" is a Disco file with time 1500. Files with fewer than
	/// five fields, an unknown level or a non-integer time are deleted; then, per level, the
	/// smallest-time entry is removed until ten remain.
	/// </summary>
	void DeleteOldFiles (string[] files)
	{
		var filesCount = files.Length;
		var levelsCount = AvailableLevels.Length;
		var levelHashFiles = new List<string> [levelsCount];
		var levelHashFileIndexes = new List<int> [levelsCount];
		var removeFiles = new List<string> ();
		for (int i = 0; i < levelsCount; i++) {
			levelHashFiles [i] = new List<string> (20);
			levelHashFileIndexes [i] = new List<int> (20);
		}

		for (int i = 0; i < filesCount; i++) {
			var f = files [i];
			if (!f.EndsWith (".jpg")) { // What is this file doing here? It should only have jpgs.
				removeFiles.Add (f);
				continue;
			}

			var fsplit = Path.GetFileName (f).Split ('-');
			if (fsplit.Length < 5) {
				removeFiles.Add (f);
				continue;
			}
				
			var levelName = fsplit [2];
			var time = fsplit [3];
			var levelIndex = LevelIndex (levelName);
			var t = 0;
			if (levelIndex < 0 || !int.TryParse (time, out t)) {
				removeFiles.Add (f);
				continue;
			}

			levelHashFiles [levelIndex].Add (f);
			levelHashFileIndexes [levelIndex].Add (t);
		}
			
		for (int i = 0; i < levelsCount; i++) {
			// Each pass finds the smallest time; on a tie the earliest entry is removed because
			// only a strictly smaller time replaces it.
			while (levelHashFiles [i].Count > 10) {
				var oldestTime = int.MaxValue;
				var oldestIdx = 0;
				for (int j = 0; j < levelHashFiles[i].Count; j++) {
					var tempTime = levelHashFileIndexes [i] [j];
					if (tempTime < oldestTime) {
						oldestTime = tempTime;
						oldestIdx = j;
					}
				}

				removeFiles.Add (levelHashFiles [i] [oldestIdx]);
				levelHashFiles [i].RemoveAt (oldestIdx);
				levelHashFileIndexes [i].RemoveAt (oldestIdx);
			}
		}

		var removeFilesCount = removeFiles.Count;
		for (int i = 0; i < removeFilesCount; i++) {
			Debug.Log ("Deleting old atlas file: " + removeFiles [i]);
			File.Delete (removeFiles [i]);
		}
	}

	public int LevelIndex (string levelName)
	{
		var numLevels = AvailableLevels.Length;
		for (int i = 0; i < numLevels; i++) {
			if (levelName == AvailableLevels [i]) {
				return i;
			}
		}

		return -1;
	}

	void UnloadTextureAtlasResources ()
	{
		// Enumerates a copy of the entries because assigning to the dictionary while enumerating
		// it directly would invalidate the enumerator.
		var iterator = new List<KeyValuePair<string, Texture2D[]>> (loadedAtlasTextures).GetEnumerator ();
		while (iterator.MoveNext ()) {
			var textures = iterator.Current.Value;
			if (textures != null) {
				var tl = textures.Length;
				for (int i = 0; i < tl; i++) {
					if (textures [i] != null) {
						DestroyImmediate (textures [i]);
					}
				}
			}
			loadedAtlasTextures [iterator.Current.Key] = null;
		}

		loadedAtlasTextures.Clear ();
	}
}
