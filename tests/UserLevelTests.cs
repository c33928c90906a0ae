/*
 * Takes Workshop levels from a saved file to the play scene. MakeLevelFile builds and saves a
 * small level in the editor and returns its file, Installed wraps a file as an installed Workshop
 * entry, and the tests play it from a thumbnail, record which levels were played, and turn away
 * files from a newer format or ones that do not load. Played ids are kept in the PlayedLevels
 * preference as a ~-separated list that a new run reads back. Bad files are made by decompressing
 * a real LZ4 level file, changing bytes and compressing it again.
 */
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class UserLevelTests : UserLevelTest
{
	// A level made in the editor and saved: two rooms, a platform, stairs and the end zone.
	static string MakeLevelFile(string name)
	{
		LevelEditor editor = LevelScenes.CreateLevelEditor();
		Host.Step();
		editor.AddRoom(new Vector3(6f, 0f, -5f), new Vector3(9f, 0f, 0f), 4f);
		editor.AddPlatform(new Vector3(-2f, 0f, -2f), new Vector3(0f, 0f, 0f), 1f);
		editor.AddStairs(new Vector3(3f, 0f, 3f));
		editor.ugcLevel.playerSpawns[0].position = new Vector3(0f, 0f, 4f);
		editor.ugcLevel.ambientR = 200;
		editor.ChangeLevelName(name);
		// The file is saved under the level name with its spaces removed.
		editor.SaveLevel(name.Replace(" ", string.Empty));
		string file = LevelEditor.CurrentLevelFile;
		// Unity destroys objects at the end of the frame, so the step makes sure the editor is
		// gone before the caller goes on.
		Object.Destroy(editor.gameObject);
		Host.Step();
		return file;
	}

	static JALVIRIOSteamUGC.UGCInstalled Installed(ulong id, string file, string title)
	{
		JALVIRIOSteamUGC.UGCInstalled level = new JALVIRIOSteamUGC.UGCInstalled();
		level.publishedFileId = new PublishedFileId_t(id);
		level.levelFile = file;
		level.title = title;
		return level;
	}

	[Fact]
	public void PlayingAWorkshopLevelFromItsThumbnailRebuildsItInThePlayScene()
	{
		StartGame();
		string file = MakeLevelFile("Shared Level");
		MenuElementUGCLevel thumbnail = LevelScenes.CreateLevelThumbnail();
		thumbnail.Setup(Installed(5, file, "Shared Level"));

		GameScenes.CreateLoadingScreen();
		thumbnail.Play();
		Host.Step();
		Assert.Equal("LevelEditorPlay", SceneManager.GetActiveScene().name);
		Assert.Equal(file, LevelEditor.LevelFileToPlay);
		Assert.Equal("Shared Level", LevelEditor.LoadingLevelName);
		// Pressing play on the thumbnail also records the level's id as played.
		Assert.Equal(new ulong[] { 5 }, JALVIRIOSteamUGC.GetPlayedLevelsArray());

		LevelEditorPlay play = LevelScenes.CreateLevelEditorPlay();
		// Two frames are enough for the play scene to rebuild the level from the file.
		Host.Run(2);
		Assert.True(LevelEditorPlay.StartedPlaying);
		Assert.True(GameManager.IsUGC);
		Assert.False(GameManager.InMenu);
		Assert.Equal("Shared Level", play.ugcLevel.levelName);
		Assert.Equal(2, Object.FindObjectsOfType<LevelEditorRoom>().Length);
		Assert.Single(Object.FindObjectsOfType<LevelEditorStairs>());
		Assert.Equal(2, Object.FindObjectsOfType<LevelEditorPlatform>().Length); // the platform and the end zone
		Assert.Single(Object.FindObjectsOfType<LevelExitZone>());
		Assert.Equal(new Vector3(0f, 0f, 4f), play.playerPositions[0].position);
		// The enemy reset point sits one unit above the player spawn.
		Assert.Equal(new Vector3(0f, 1f, 4f), Object.FindObjectOfType<Level>().enemyResetPoint.position);
		// The ambient red byte of 200 becomes 200/255 in the light colour.
		Assert.Equal(200f / 255f, RenderSettings.ambientLight.r, 3);
		Assert.Empty(errors);
	}

	[Fact]
	public void EachPlayedLevelIsListedOnceAndTheNextRunKnowsThem()
	{
		JALVIRIOSteamUGC.UGCInstalled seven = Installed(7, null, "Seven");
		JALVIRIOSteamUGC.InstalledLevels.Add(seven);
		int changes = 0;
		JALVIRIOSteamUGC.RegisterSubscribedLevelChange(() => ++changes);
		JALVIRIOSteamUGC.SetLevelAsPlayed(5);
		JALVIRIOSteamUGC.SetLevelAsPlayed(7);
		// Playing level 5 a second time adds nothing, so each id is listed once in order of first
		// play.
		JALVIRIOSteamUGC.SetLevelAsPlayed(5);
		Assert.Equal("5~7", PlayerPrefs.GetString("PlayedLevels"));
		Assert.Equal(new ulong[] { 5, 7 }, JALVIRIOSteamUGC.GetPlayedLevelsArray());
		// Only level 7 is in InstalledLevels, and its entry is marked as played; one change notice
		// comes from the three calls.
		Assert.True(seven.hasPlayed);
		Assert.Equal(1, changes);

		// When the list is parsed, parts that are not numbers and the empty trailing part are
		// skipped.
		PlayerPrefs.SetString("PlayedLevels", "5~not a level~7~");
		Assert.Equal(new ulong[] { 5, 7 }, JALVIRIOSteamUGC.GetPlayedLevelsArray());

		Application.Quit(); // Unity writes the preferences when the game quits
		Host.Reset();
		StartGame();
		Assert.True(GameManager.HasPlayedUGCLevel(5));
		Assert.True(GameManager.HasPlayedUGCLevel(7));
		Assert.False(GameManager.HasPlayedUGCLevel(6));
	}

	[Fact]
	public void ALevelFromANewerGameOrAnUnreadableFileIsNotPlayed()
	{
		StartGame();
		string file = MakeLevelFile("Good Level");

		// A newer editor's file (version 4) and a missing file are refused in the menu.
		byte[] decompressed = new byte[0];
		// Byte 0 of the decompressed file is its format version, so setting it to 4 makes the file
		// look like it comes from a newer editor.
		Assert.True(LZ4.decompressBuffer(File.ReadAllBytes(file), ref decompressed, true));
		decompressed[0] = 4;
		byte[] compressed = new byte[0];
		LZ4.compressBuffer(decompressed, ref compressed, 9, true);
		string newer = Path.Combine(dataPath, "newer.lev");
		File.WriteAllBytes(newer, compressed);
		GameManager.PlayUGCLevel(Installed(8, newer, "Newer"));
		GameManager.PlayUGCLevel(Installed(9, Path.Combine(dataPath, "gone.lev"), "Gone"));
		Host.Step();
		// Neither file leaves the menu or is recorded as played, and the newer one logs a
		// future-version error.
		Assert.Equal("FinalMenu", SceneManager.GetActiveScene().name);
		Assert.Empty(JALVIRIOSteamUGC.GetPlayedLevelsArray());
		Assert.Contains(errors, e => e.StartsWith("Attempted to load level from a future version"));

		// A file whose header reads but whose level does not load sends the play scene back to the menu.
		decompressed[0] = 3;
		for (int i = decompressed.Length - 200; i < decompressed.Length; ++i)
		{
			decompressed[i] = 0;
		}
		LZ4.compressBuffer(decompressed, ref compressed, 9, true);
		string broken = Path.Combine(dataPath, "broken.lev");
		File.WriteAllBytes(broken, compressed);
		GameScenes.CreateLoadingScreen();
		GameManager.PlayUGCLevel(Installed(10, broken, "Broken"));
		Host.Step();
		// The play scene still opens; only when it tries to build the level does it give up and
		// return to the menu.
		Assert.Equal("LevelEditorPlay", SceneManager.GetActiveScene().name);
		LevelScenes.CreateLevelEditorPlay();
		Host.Run(2);
		Assert.False(LevelEditorPlay.StartedPlaying);
		Assert.Equal("FinalMenu", SceneManager.GetActiveScene().name);
	}
}
