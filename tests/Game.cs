// Shared set-up of the tests: one engine per process, so tests run one at a time, each on a fresh scene and a fresh
// persistent data folder.
using System;
using System.IO;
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
	}

	public void Dispose()
	{
		Host.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
