// Shared set-up of the tests: one engine per process, so tests run one at a time, each on a fresh scene and a fresh
// persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	// The errors and exceptions the game logs, once the test has called CollectErrors.
	protected readonly List<string> errors = new List<string>();

	protected GameTest()
	{
		// A new GUID ("N" format: 32 hex digits) gives each test its own data folder.
		dataPath = Path.Combine(Path.GetTempPath(), "pttr-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		Host.Reset();
		ForgetSoundLibrary();
	}

	// The game loads its sound library once per run; each test's sound manager brings its own, as a new run would.
	static void ForgetSoundLibrary()
	{
		// The flag is private, so it is cleared by reflection.
		typeof(SoundLibrary).GetField("Initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		SoundLibrary.Sounds = null;
		SoundLibrary.SoundsMap.Clear();
	}

	// Collects every error and exception logged from now on. With details, each carries its stack, and Steam's refusal
	// to start (it is not running here, and every boot logs it) is left out.
	protected void CollectErrors(bool details = false)
	{
		Application.logMessageReceived += (message, stack, type) =>
		{
			// Without details the Steam message is kept; CoopTest removes it in
			// AssertOnlySteamAbsenceLogged.
			if ((type == LogType.Error || type == LogType.Exception)
				&& !(details && message.StartsWith("[Steamworks.NET] SteamAPI_Init() failed")))
			{
				errors.Add(details ? message + "\n" + stack : message);
			}
		};
	}

	// Runs frames until done (a web request runs in the background, in real time), for ten seconds at most.
	protected static void RunUntil(Func<bool> done)
	{
		// 1000 frames with a 10 ms sleep each is about ten seconds. On timeout it returns quietly,
		// and the caller's assertions catch it.
		for (int i = 0; !done() && i < 1000; i++)
		{
			Host.Step();
			System.Threading.Thread.Sleep(10);
		}
	}

	public void Dispose()
	{
		Host.Reset();
		// A file still open leaves the folder behind rather than failing the test.
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
