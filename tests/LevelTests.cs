// Scenario levels: played from the menu in the chosen mode and restarted, level names and level stages.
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
		// Play on the scenario menu loads the scene named by joining the level and the mode, here
		// Prison and Challenge. The entity manager and the loading screen are built before the
		// load.
		GameScenes.CreateScenarioMenu(PaintTheTownRed.LevelIndex_Prison, PaintTheTownRed.PlayMode_Challenge).Play();
		Host.Step();
		Assert.Equal("Prison-Challenge", SceneManager.GetActiveScene().name);
		// The level object is made only after the scene switch. One step later the game is out of
		// the menu with challenge mode on.
		GameScenes.CreateLevel();
		Host.Step();
		Assert.False(GameManager.InMenu);
		Assert.True(DifficultyManager.ChallengeMode);

		// A cell door opens by sliding aside from where it stands.
		GameObject cell = new GameObject("CellDoor");
		cell.transform.position = new Vector3(5f, 0f, 3f);
		cell.AddComponent<CellDoor>().Open();
		// The door starts at x 5. After 30 steps it is part way, between 5.3 and 5.9. After 70
		// steps in all it rests at 6.2, a slide of 1.2 along x with y and z unchanged.
		Host.Run(30);
		Assert.InRange(cell.transform.position.x, 5.3f, 5.9f);
		Host.Run(40);
		Assert.Equal(new Vector3(6.2f, 0f, 3f), cell.transform.position);

		GameScenes.CreateLoadingScreen();
		// A fresh loading screen is made before the restart, as before the first load. The restart
		// must bring back Prison-Challenge with its mode, not the bare level name.
		GameManager.RestartLevel();
		Host.Step();
		Assert.Equal("Prison-Challenge", SceneManager.GetActiveScene().name);
		// The logged errors are joined into the failure message, so a failing run shows every one
		// of them.
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void LevelNamesJoinAndSplitTheirPlayMode()
	{
		// Names join the level and the mode with a hyphen. Sandbox takes no suffix even in
		// challenge mode, and the menu index gives FinalMenu whatever mode is passed.
		Assert.Equal("Prison-Challenge", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_Prison, PaintTheTownRed.PlayMode_Challenge));
		Assert.Equal("BikerBar-Standard", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_BikerBar, PaintTheTownRed.PlayMode_Standard));
		Assert.Equal("Sandbox", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_Sandbox, PaintTheTownRed.PlayMode_Challenge));
		Assert.Equal("FinalMenu", PaintTheTownRed.GetLevelName(PaintTheTownRed.LevelIndex_Menu, 0));

		int playMode;
		// Stripping reverses the join: the suffix gives the mode. A name without a suffix comes
		// back whole with mode -1.
		Assert.Equal("PirateCove", PaintTheTownRed.StripPlayModeSuffix("PirateCove-Standard", out playMode));
		Assert.Equal(PaintTheTownRed.PlayMode_Standard, playMode);
		Assert.Equal("Disco", PaintTheTownRed.StripPlayModeSuffix("Disco-Challenge", out playMode));
		Assert.Equal(PaintTheTownRed.PlayMode_Challenge, playMode);
		Assert.Equal("Arena", PaintTheTownRed.StripPlayModeSuffix("Arena", out playMode));
		Assert.Equal(-1, playMode);

		// Display names put spaces between the words, and the bool adds the mode after a spaced
		// hyphen. Arena index 1 is shown as 2, and a null name with an id gives a fixed
		// unknown-level label.
		Assert.Equal("Pirate Cove - Standard", PaintTheTownRed.LevelNameForDisplay("PirateCove-Standard", true));
		Assert.Equal("Biker Bar", PaintTheTownRed.LevelNameForDisplay("BikerBar-Challenge", false));
		Assert.Equal("Arena Challenge 2", PaintTheTownRed.LevelNameForDisplay("Arena", false, 1));
		Assert.Equal("Unknown Player Created Level", PaintTheTownRed.LevelNameForDisplay(null, false, -1, 77ul));

		// The challenge time of a won level is stored under the index read back from the scene name.
		Assert.Equal(PaintTheTownRed.LevelIndex_Disco, PaintTheTownRed.LevelIndexFromSceneName("Disco-Challenge"));
		// A name with no mode suffix gives index -1. IsScenario holds only for the bare scenario
		// name, and the menu scene shows no loading screen while Sandbox does.
		Assert.Equal(-1, PaintTheTownRed.LevelIndexFromSceneName("Arena"));
		Assert.True(PaintTheTownRed.IsScenario("Prison"));
		Assert.False(PaintTheTownRed.IsScenario("Prison-Standard"));
		Assert.True(PaintTheTownRed.IsMenu("FinalMenu"));
		Assert.False(PaintTheTownRed.IsMenu("LevelEditor"));
		Assert.False(PaintTheTownRed.DisplayLoadingScreenForLevel("FinalMenu"));
		Assert.True(PaintTheTownRed.DisplayLoadingScreenForLevel("Sandbox"));
	}

	/// <summary>
	/// Only the name is set here; each test stage then gets the single trigger field it is meant to
	/// fire on.
	/// </summary>
	static LevelProgression.ProgressStage Stage(string name)
	{
		return new LevelProgression.ProgressStage { stageName = name };
	}

	[Fact]
	public void LevelStagesTriggerByCombatTimeKillsAndOtherStages()
	{
		LevelProgression.ProgressStage byTime = Stage("Doors");
		byTime.time = 2f;
		LevelProgression.ProgressStage byKills = Stage("Half");
		byKills.kills = 0.5f;
		LevelProgression.ProgressStage byNonWaveKills = Stage("Guards");
		byNonWaveKills.nonWaveKills = 1f;
		LevelProgression.ProgressStage afterStage = Stage("Backup");
		// Backup has no time or kill trigger of its own. It waits for Doors and then its own
		// further time of 1.
		afterStage.triggerAfterStage = "Doors";
		afterStage.timeAfterStage = 1f;
		GameScenes.LoadFromMenu("Prison-Standard");
		LevelProgression progression = GameScenes.CreateLevel(byTime, byKills, byNonWaveKills, afterStage);
		Host.Step();
		// The enemy counts 2 and 2 make four in all, as the remaining count of 2 after 2 kills
		// shows. Half of four is the two kills byKills needs.
		progression.SetNumEnemies(2, 2);

		// Nothing happens before the fight starts.
		Host.Run(180);
		Assert.False(byTime.hasTriggered);
		EntityManager.StartCombat();
		// Once combat has started, Doors is still waiting at 110 steps and has fired by 130, so
		// the two checks bracket its time of 2.
		Host.Run(110);
		Assert.False(byTime.hasTriggered);
		Host.Run(20);
		Assert.True(byTime.hasTriggered);
		Assert.False(afterStage.hasTriggered);
		// Backup fires only after Doors and its own extra time, which is reached within 65 more
		// steps.
		Host.Run(65);
		Assert.True(afterStage.hasTriggered);

		CharacterManager.EnemiesKilled = 1;
		Host.Step();
		// One kill is under half of the four enemies, so byKills waits. The second kill fires it
		// in the same step as the stage set at one non-wave kill.
		Assert.False(byKills.hasTriggered);
		CharacterManager.EnemiesKilled = 2;
		Host.Step();
		Assert.True(byKills.hasTriggered);
		Assert.True(byNonWaveKills.hasTriggered);
		Assert.False(progression.AreAllEnemiesDead());
		Assert.Equal(2, LevelProgression.EnemiesRemaining);
		// The level counts as cleared only when kills reach all four enemies.
		CharacterManager.EnemiesKilled = 4;
		Host.Step();
		Assert.True(progression.AreAllEnemiesDead());
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
