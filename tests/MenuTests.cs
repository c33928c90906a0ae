// The main menu hub: its sections and the level editor.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : PlayTest
{
	[Fact]
	public void MainMenuOpensItsSectionsAndTheLevelEditor()
	{
		GameScenes.StartGame();
		FinalMenuMainMenu menu = GameScenes.CreateMainMenu();
		Host.Step();

		menu.ArenaSolo();
		Host.Step();
		Assert.Equal(1f, menu.arenaSoloGroup.alpha);
		Assert.True(menu.arenaSoloGroup.interactable);
		Assert.Equal(0f, menu.childGroups[0].alpha);

		menu.Show();
		Assert.False(menu.arenaSoloGroup.interactable);
		Assert.Equal(1f, menu.childGroups[0].alpha);

		GameScenes.CreateLoadingScreen();
		menu.LevelEditor();
		Host.Step();
		Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
