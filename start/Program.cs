// The start: does the Unity player's part for the game and nothing more. It builds the first scene (Boot), then runs
// frames through the engine stand-in's frame driver until the main menu scene is active, the game quits, or the frame
// count given as the first argument has run. The game's log goes to the console. On the way out it quits as the player
// does (OnApplicationQuit, PlayerPrefs saved), so settings are kept for the next run.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		int maxFrames = -1;
		if (args.Length > 0 && (!int.TryParse(args[0], out maxFrames) || maxFrames < 0))
		{
			Console.Error.WriteLine("usage: Start [frames]   (runs until the main menu, or for that many frames)");
			return 2;
		}

		Boot.CreateFirstScene();
		int frames = 0;
		while (!Host.QuitRequested && SceneManager.GetActiveScene().name != Boot.MainMenuScene && (maxFrames < 0 || frames < maxFrames))
		{
			Host.Step();
			frames++;
		}

		Console.WriteLine("[start] stopped after " + frames + " frames (" + Time.realtimeSinceStartup.ToString("0.00") + " s) in scene \"" + SceneManager.GetActiveScene().name + "\"" + (Host.QuitRequested ? ", the game quit" : ""));
		Application.Quit();
		return 0;
	}
}
