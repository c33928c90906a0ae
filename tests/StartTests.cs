using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
	// Job 1: the start itself builds the first scene, fades the splash and reaches the main menu. Steam is not running
	// here, so SteamManager's own report of SteamAPI_Init failing is the one error the boot logs.
	[Fact]
	public void BootReachesTheMainMenu()
	{
		CollectErrors(true);
		Assert.Equal(0, Program.Main(new[] { "3600" }));
		Assert.Equal(Boot.MainMenuScene, SceneManager.GetActiveScene().name);
		Assert.True(GameManager.InMenu);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
		Assert.False(SteamManager.Initialized);
	}

	// Job 1's version logic: the last version run is read from the "LastBuildRan" setting once a run, then replaced by
	// this version; a version with fewer parts than the one compared to, and equal so far, is earlier.
	[Fact]
	public void TheLastVersionRunIsReadOnceAndComparedPartByPart()
	{
		// This is the value a previous run left. The first NewRun reads it before this run
		// replaces it.
		PlayerPrefs.SetString(PaintTheTownRed.LastBuildRanSetting, "0.5");
		NewRun();
		Assert.True(PaintTheTownRed.FirstRunOfVersion());
		Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.5.3"));
		// Parts compare as numbers, so 10 is later than 5, although "10" sorts before "5" as text.
		Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.10"));
		Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan("0.4.9"));
		Assert.Equal(PaintTheTownRed.RuntimeVersion, SettingsManager.GetString(PaintTheTownRed.LastBuildRanSetting));

		// The first run stored this version, so a second run finds nothing new.
		NewRun();
		Assert.False(PaintTheTownRed.FirstRunOfVersion());
		Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan(PaintTheTownRed.RuntimeVersion));
	}

	/// <summary>
	/// Clears the values cached once per run, so the next call reads the setting again as a fresh
	/// start would.
	/// </summary>
	static void NewRun()
	{
		typeof(PaintTheTownRed).GetField("HasReadBuildInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		typeof(PaintTheTownRed).GetField("LastRunVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}
}
