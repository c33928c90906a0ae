using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SandboxTests : PlayTest
{
	[Fact]
	public void SandboxButtonsToggleCheatsAndSpawnUntilRestart()
	{
		GameScenes.StartGame();
		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		// The mode scroller is hidden for the Sandbox but keeps the mode last chosen for a scenario.
		GameScenes.CreateScenarioMenu(PaintTheTownRed.LevelIndex_Sandbox, PaintTheTownRed.PlayMode_Challenge).Play();
		Host.Step();
		Assert.Equal("Sandbox", SceneManager.GetActiveScene().name);
		GameScenes.CreateLevel();
		BrawlScenes.CreatePlayer();
		SandboxLevel sandbox = GameScenes.CreateSandbox(3);
		WorldButton invincibility = GameScenes.CreateWorldButton<WorldButtonInvincibility>("Invincibility", true);
		Host.Step();

		invincibility.PressButton();
		Host.Run(40);
		Assert.True(CheatsManager.Invincibility);
		invincibility.PressButton();
		Host.Run(40);
		Assert.False(CheatsManager.Invincibility);

		Object.FindObjectOfType<WorldButtonSpawner>().GetComponent<WorldButton>().PressButton();
		Host.Run(40);
		Assert.Equal(3, WorldButtonSpawner.SpawnedWeaponCount);
		Assert.Equal(1 + 3, Object.FindObjectsOfType<Weapon>().Length); // the weapon it copies and three copies
		Assert.Equal("3/100 WEAPONS SPAWNED\nRESTART LEVEL TO RESET ", sandbox.weaponsSpawnedText.text);

		GameScenes.CreateLoadingScreen();
		GameManager.RestartLevel();
		Host.Step();
		Assert.Equal("Sandbox", SceneManager.GetActiveScene().name);
		GameScenes.CreateLevel();
		Host.Step();
		Assert.Equal(0, WorldButtonSpawner.SpawnedWeaponCount);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
