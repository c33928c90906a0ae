// Level end: the exit once every enemy is down, the win/lose panel with its stats, restart and return to the menu.
using UnityEngine;
using UnityEngine.SceneManagement;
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
		// The exit shows once every enemy is down (their deaths are counted by CharacterManager).
		Host.Run(60);
		Assert.False(exit.GetComponent<Collider>().enabled);

		// The exit opens when this count reaches the three enemies set above.
		CharacterManager.EnemiesKilled = 3;
		Host.Run(40);
		Assert.True(exit.GetComponent<Collider>().enabled);
		// The trigger message is sent directly, with the player's collider, as a physics contact
		// would send it.
		exit.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Host.Step();

		Assert.True(GameManager.HasWon);
		Assert.Equal(1f, winLose.GetComponent<CanvasGroup>().alpha);
		Assert.True(winLose.winText.enabled);
		Assert.False(winLose.loseText.enabled);
		Assert.True(winLose.restartButton.activeSelf);
		EndOfLevelStats stats = winLose.GetComponent<EndOfLevelStats>();
		Assert.Equal("TIME:\nKILLS:", stats.leftSideText.text);
		// Kills are shown as killed / total.
		Assert.Matches(@"^00:01\.\d\d\n3 / 3$", stats.leftSideValuesText.text);

		GameScenes.CreateLoadingScreen();
		winLose.RestartLevel();
		Host.Step();
		Assert.Equal("Disco-Challenge", SceneManager.GetActiveScene().name);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void EndPanelShowsALossAndItsButtonsWaitForIt()
	{
		GameScenes.LoadFromMenu("Prison-Standard");
		GameScenes.CreateLevel();
		PTTRPlayer player = BrawlScenes.CreatePlayer();
		WinLoseUI winLose = GameScenes.CreateWinLoseUI();
		CanvasGroup panel = winLose.GetComponent<CanvasGroup>();
		Host.Step();

		// Hidden, its buttons do nothing.
		winLose.RestartLevel();
		winLose.ResturnToMenu();
		Host.Step();
		Assert.Equal("Prison-Standard", SceneManager.GetActiveScene().name);

		// One point of damage is enough to kill this player.
		player.SubtractHealth(1f);
		Host.Step();
		Assert.True(GameManager.IsDead);
		Assert.Equal(1f, panel.alpha);
		Assert.True(winLose.loseText.enabled);
		Assert.False(winLose.winText.enabled);

		// Back to the menu only once the panel has been up half a second.
		winLose.ResturnToMenu();
		Host.Step();
		Assert.Equal("Prison-Standard", SceneManager.GetActiveScene().name);
		Host.Run(30);
		winLose.ResturnToMenu();
		Host.Step();
		Assert.Equal("FinalMenu", SceneManager.GetActiveScene().name);
		Assert.True(GameManager.InMenu);
		// Going back to the menu clears the dead state.
		Assert.False(GameManager.IsDead);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
