// Shared set-up of the tests: one engine per process, so tests run one at a time, each on a fresh scene and a fresh
// persistent data folder.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "pttr-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		Host.Reset();
		ForgetSoundLibrary();
	}

	// The game loads its sound library once per run; each test's sound manager brings its own, as a new run would.
	static void ForgetSoundLibrary()
	{
		typeof(SoundLibrary).GetField("Initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		SoundLibrary.Sounds = null;
		SoundLibrary.SoundsMap.Clear();
	}

	public void Dispose()
	{
		Host.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
