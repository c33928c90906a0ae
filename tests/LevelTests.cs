using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests : PlayTest
{
	[Fact]
	public void ScenarioIsPlayedInTheChosenModeAndRestartsTheSameLevel()
	{
		GameScenes.StartGame();
		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		GameScenes.CreateScenarioMenu(PaintTheTownRed.LevelIndex_Prison, PaintTheTownRed.PlayMode_Challenge).Play();
		Host.Step();
		Assert.Equal("Prison-Challenge", SceneManager.GetActiveScene().name);
		GameScenes.CreateLevel();
		Host.Step();
		Assert.False(GameManager.InMenu);
		Assert.True(DifficultyManager.ChallengeMode);

		GameScenes.CreateLoadingScreen();
		GameManager.RestartLevel();
		Host.Step();
		Assert.Equal("Prison-Challenge", SceneManager.GetActiveScene().name);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void LevelNamesJoinAndSplitTheirPlayMode()
	{
		Assert.Equal("Prison-Challenge", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_Prison, PaintTheTownRed.PlayMode_Challenge));
		Assert.Equal("BikerBar-Standard", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_BikerBar, PaintTheTownRed.PlayMode_Standard));
		Assert.Equal("Sandbox", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_Sandbox, PaintTheTownRed.PlayMode_Challenge));
		Assert.Equal("FinalMenu", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_Menu, 0));

		int playMode;
		Assert.Equal("PirateCove", PaintTheTownRed.StripPlayModeSuffix("PirateCove-Standard", out playMode));
		Assert.Equal(PaintTheTownRed.PlayMode_Standard, playMode);
		Assert.Equal("Disco", PaintTheTownRed.StripPlayModeSuffix("Disco-Challenge", out playMode));
		Assert.Equal(PaintTheTownRed.PlayMode_Challenge, playMode);
		Assert.Equal("Arena", PaintTheTownRed.StripPlayModeSuffix("Arena", out playMode));
		Assert.Equal(-1, playMode);

		Assert.Equal("Pirate Cove - Standard", PaintTheTownRed.LevelNameForDisplay("PirateCove-Standard", true));
		Assert.Equal("Biker Bar", PaintTheTownRed.LevelNameForDisplay("BikerBar-Challenge", false));
		Assert.Equal("Arena Challenge 2", PaintTheTownRed.LevelNameForDisplay("Arena", false, 1));
		Assert.Equal("Unknown Player Created Level", PaintTheTownRed.LevelNameForDisplay(null, false, -1, 77ul));

		// The challenge time of a won level is stored under the index read back from the scene name.
		Assert.Equal(PaintTheTownRed.LevelIndex_Disco, PaintTheTownRed.LevelIndexFromSceneName("Disco-Challenge"));
		Assert.Equal(-1, PaintTheTownRed.LevelIndexFromSceneName("Arena"));
		Assert.True(PaintTheTownRed.IsScenario("Prison"));
		Assert.False(PaintTheTownRed.IsScenario("Prison-Standard"));
		Assert.True(PaintTheTownRed.IsMenu("FinalMenu"));
		Assert.False(PaintTheTownRed.IsMenu("LevelEditor"));
		Assert.False(PaintTheTownRed.DisplayLoadingScreenForLevel("FinalMenu"));
		Assert.True(PaintTheTownRed.DisplayLoadingScreenForLevel("Sandbox"));
	}
}
