// The Sandbox: its world buttons toggle cheats and spawn weapons up to a limit until the level is restarted.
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
		// The argument is how many weapons one spawner press drops: one press here gives 3, and
		// the 60 in the other test gives 60 a press.
		SandboxLevel sandbox = GameScenes.CreateSandbox(3);
		WorldButton invincibility = GameScenes.CreateWorldButton<WorldButtonInvincibility>("Invincibility", true);
		Host.Step();

		// Each press toggles the cheat, and 40 frames let the press take effect.
		invincibility.PressButton();
		Host.Run(40);
		Assert.True(CheatsManager.Invincibility);
		invincibility.PressButton();
		Host.Run(40);
		Assert.False(CheatsManager.Invincibility);

		Object.FindObjectOfType<WorldButtonSpawner>().GetComponent<WorldButton>().PressButton();
		Host.Run(40);
		// Only the spawned copies count, and the text shows them against the 100 limit.
		Assert.Equal(3, WorldButtonSpawner.SpawnedWeaponCount);
		Assert.Equal(1 + 3, Object.FindObjectsOfType<Weapon>().Length); // the weapon it copies and three copies
		Assert.Equal("3/100 WEAPONS SPAWNED\nRESTART LEVEL TO RESET ", sandbox.weaponsSpawnedText.text);

		GameScenes.CreateLoadingScreen();
		// Restarting the level sets the spawned count back to 0.
		GameManager.RestartLevel();
		Host.Step();
		Assert.Equal("Sandbox", SceneManager.GetActiveScene().name);
		GameScenes.CreateLevel();
		Host.Step();
		Assert.Equal(0, WorldButtonSpawner.SpawnedWeaponCount);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void SpawnsStopAtTheirLimitAndOneWayButtonsStayDown()
	{
		GameScenes.LoadFromMenu("Sandbox");
		GameScenes.CreateLevel();
		SandboxLevel sandbox = GameScenes.CreateSandbox(60);
		WorldButton spawner = Object.FindObjectOfType<WorldButtonSpawner>().GetComponent<WorldButton>();
		GameObject cellDoor = new GameObject("CellDoor");
		WorldButton oneWay = GameScenes.CreateWorldButton<WorldButtonObjectActiveToggle>("OpenCell", true, a => a.objectToToggle = cellDoor);
		// With canUnpress off, the button stays down once pressed.
		oneWay.canUnpress = false;
		Host.Step();
		Assert.False(cellDoor.activeSelf);

		// Each press drops 60 weapons, but never more than 100 in all.
		spawner.PressButton();
		// The first press drops 60; the second would bring the total to 120, so it adds only 40
		// and stops at 100.
		Host.Run(70);
		spawner.PressButton();
		Host.Run(70);
		Assert.Equal(100, WorldButtonSpawner.SpawnedWeaponCount);
		Assert.Equal("100/100 WEAPONS SPAWNED\nRESTART LEVEL TO RESET ", sandbox.weaponsSpawnedText.text);

		oneWay.PressButton();
		Host.Run(40);
		Assert.True(cellDoor.activeSelf);
		// After the one-way press its collider is gone, and a second PressButton leaves it pressed
		// and the door still active.
		Assert.Null(oneWay.GetComponent<Collider>());
		oneWay.PressButton();
		Host.Run(40);
		Assert.True(oneWay.pressed);
		Assert.True(cellDoor.activeSelf);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
