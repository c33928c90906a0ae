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

		// Opening arena solo fades that section in and makes it interactive while the first child
		// group fades out. Show reverses both.
		menu.ArenaSolo();
		Host.Step();
		Assert.Equal(1f, menu.arenaSoloGroup.alpha);
		Assert.True(menu.arenaSoloGroup.interactable);
		Assert.Equal(0f, menu.childGroups[0].alpha);

		menu.Show();
		Assert.False(menu.arenaSoloGroup.interactable);
		Assert.Equal(1f, menu.childGroups[0].alpha);

		// A button clicks once after its panel was hidden and shown again.
		FinalMenuStandardButton button = GameScenes.Button(menu.childGroups[0].gameObject, "Arena");
		int clicks = 0;
		button.clickCallback = () => ++clicks;
		menu.childGroups[0].gameObject.SetActive(false);
		menu.childGroups[0].gameObject.SetActive(true);
		// Submitting with null event data must reach the click callback exactly once after the
		// panel was turned off and on.
		button.GetComponent<JALVIRIOButton>().OnSubmit(null);
		Assert.Equal(1, clicks);

		GameScenes.CreateLoadingScreen();
		// The level editor loads its own scene through the loading screen made just before.
		menu.LevelEditor();
		Host.Step();
		Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
