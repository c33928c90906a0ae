using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
	// Job 1: the first scene, built as the start builds it, fades the splash and reaches the main menu. Steam is not
	// running here, so SteamManager's own report of SteamAPI_Init failing is the one error the boot logs.
	[Fact]
	public void BootReachesTheMainMenu()
	{
		List<string> errors = new List<string>();
		Application.logMessageReceived += (condition, stackTrace, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
				errors.Add(type + ": " + condition);
		};

		Boot.CreateFirstScene();
		Assert.Equal("Splash", SceneManager.GetActiveScene().name);

		int frames = 0;
		while (SceneManager.GetActiveScene().name != Boot.MainMenuScene && frames < 60 * 60)
		{
			Host.Step();
			frames++;
		}

		Assert.Equal(Boot.MainMenuScene, SceneManager.GetActiveScene().name);
		Assert.NotNull(GameManager.Instance);
		Assert.True(GameManager.InMenu);
		errors.RemoveAll(e => e.StartsWith("Error: [Steamworks.NET] SteamAPI_Init() failed."));
		Assert.Empty(errors);
		Assert.False(SteamManager.Initialized);
	}
}
