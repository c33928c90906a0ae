using UnityEngine;
using Xunit;

public class PauseTests : PlayTest
{
	[Fact]
	public void PauseKeyStopsTimeAndOpensThePauseMenuUntilPressedAgain()
	{
		GameScenes.LoadFromMenu("BikerBar-Standard");
		GameScenes.CreateLevel();
		GameScenes.CreatePlayer();
		PauseMenu pauseMenu = GameScenes.CreatePauseMenu();
		Host.Run(3);
		Assert.Equal(1f, Time.timeScale);

		GameScenes.Press(InputSystem.ActionPause);
		Assert.True(GameManager.Paused);
		Assert.Equal(0f, Time.timeScale);
		CanvasGroup group = pauseMenu.GetComponent<CanvasGroup>();
		Assert.Equal(1f, group.alpha);
		Assert.True(group.interactable);
		Assert.Equal(1f, pauseMenu.gifMakerGroup.alpha);
		float levelTime = GameManager.LevelTime;
		Host.Run(10);
		Assert.Equal(levelTime, GameManager.LevelTime);

		GameScenes.Press(InputSystem.ActionPause);
		Assert.False(GameManager.Paused);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(group.interactable);
		Assert.Equal(0f, pauseMenu.gifMakerGroup.alpha);
		Host.Step();
		Assert.True(GameManager.LevelTime > levelTime);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
