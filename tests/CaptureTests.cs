using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CaptureTests : GameTest
{
	readonly List<string> log = new List<string>();
	readonly List<string> errors = new List<string>();

	public CaptureTests()
	{
		Application.logMessageReceived += (message, stack, type) =>
		{
			log.Add(message);
			if (type == LogType.Error || type == LogType.Exception)
				errors.Add(message);
		};
	}

	static void WriteJpg(string path)
	{
		File.WriteAllBytes(path, new Texture2D(4, 4).EncodeToJPG());
	}

	[Fact]
	public void CommunityAtlasesOfflineTheListDownloadFailsAndIsHandled()
	{
		GameObject holder = new GameObject("Atlases");
		AnimatedGIFAtlases atlases = holder.AddComponent<AnimatedGIFAtlases>();
		Host.Run(3);

		Assert.Empty(errors);
		Assert.Contains("Failed getting atlas list", log);
		Assert.True(atlases.HasDownloaded);
		Assert.Same(atlases, AnimatedGIFAtlases.Instance);
	}

	[Fact]
	public void AtlasFolderKeepsTheTenNewestOfEachLevelLoadsThemAndUnloadsOutsideBeneath()
	{
		string folder = SaveManager.LocalAtlasGifDirectory();
		for (int time = 1; time <= 12; time++)
			WriteJpg(Path.Combine(folder, "atlas-gif-BikerBar-" + time + "-a.jpg"));
		WriteJpg(Path.Combine(folder, "atlas-gif-Disco-5-a.jpg"));
		WriteJpg(Path.Combine(folder, "atlas-gif-Moon-5-a.jpg"));
		WriteJpg(Path.Combine(folder, "short-name.jpg"));

		GameObject holder = new GameObject("Atlases");
		Object.DontDestroyOnLoad(holder);
		AnimatedGIFAtlases atlases = holder.AddComponent<AnimatedGIFAtlases>();
		Host.Run(3);

		Assert.Empty(errors);
		Assert.False(File.Exists(Path.Combine(folder, "atlas-gif-BikerBar-1-a.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "atlas-gif-BikerBar-2-a.jpg")));
		Assert.True(File.Exists(Path.Combine(folder, "atlas-gif-BikerBar-3-a.jpg")));
		Assert.True(File.Exists(Path.Combine(folder, "atlas-gif-Disco-5-a.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "atlas-gif-Moon-5-a.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "short-name.jpg")));

		Texture2D[] biker = atlases.GetAtlasesForLevel(4, "BikerBar");
		Assert.Equal(4, biker.Length);
		Assert.StartsWith("atlas-gif-BikerBar-", biker[0].name);
		Assert.Single(atlases.GetAtlasesForLevel(4, "Disco"));
		Assert.Same(biker, atlases.GetAtlasesForLevel(4, "BikerBar"));

		SceneManager.LoadScene("BeneathHub");
		Host.Step();
		Assert.True(biker[0] != null);
		SceneManager.LoadScene("FinalMenu");
		Host.Step();
		Assert.True(biker[0] == null);
		Assert.NotSame(biker, atlases.GetAtlasesForLevel(4, "BikerBar"));
	}
}
