using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelEndTests : PlayTest
{
	[Fact]
	public void ClearedLevelIsWonThroughItsExitAndShowsItsStats()
	{
		DifficultyManager.SetMode(true);
		GameScenes.LoadFromMenu("Disco-Challenge");
		LevelProgression progression = GameScenes.CreateLevel();
		PTTRPlayer player = BrawlScenes.CreatePlayer();
		LevelExitZone exit = GameScenes.CreateExitZone();
		WinLoseUI winLose = GameScenes.CreateWinLoseUI();
		Host.Step();
		progression.SetNumEnemies(3);
		EntityManager.StartCombat();
		Host.Run(60);
		Assert.False(exit.GetComponent<Collider>().enabled);

		CharacterManager.EnemiesKilled = 3;
		Host.Run(40);
		Assert.True(exit.GetComponent<Collider>().enabled);
		exit.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Host.Step();

		Assert.True(GameManager.HasWon);
		Assert.Equal(1f, winLose.GetComponent<CanvasGroup>().alpha);
		Assert.True(winLose.winText.enabled);
		Assert.False(winLose.loseText.enabled);
		Assert.True(winLose.restartButton.activeSelf);
		EndOfLevelStats stats = winLose.GetComponent<EndOfLevelStats>();
		Assert.Equal("TIME:\nKILLS:", stats.leftSideText.text);
		Assert.Matches(@"^00:01\.\d\d\n3 / 3$", stats.leftSideValuesText.text);

		GameScenes.CreateLoadingScreen();
		winLose.RestartLevel();
		Host.Step();
		Assert.Equal("Disco-Challenge", SceneManager.GetActiveScene().name);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
