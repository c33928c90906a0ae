/*
 * Tests of capture and image files: downloaded and cached community atlases, the F10 screenshot
 * and the pause screen's GIF maker built on the replay ring. Every Unity log message is gathered
 * in log. This lets a test check for a message logged without an error. Files are checked on disk,
 * and the screenshot and GIF are opened with ImageSharp to read their size and frame count. Pause
 * is always undone in a finally, because GameManager's pause is static.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CaptureTests : BrawlTest
{
	/// <summary>
	/// Collects every message logged, of any type, from the test's constructor onward.
	/// </summary>
	readonly List<string> log = new List<string>();

	public CaptureTests()
	{
		Application.logMessageReceived += (message, stack, type) => log.Add(message);
	}

	static void WriteJpg(string path)
	{
		// A blank 4×4 JPG. Only its file name matters to the atlas code.
		File.WriteAllBytes(path, new Texture2D(4, 4).EncodeToJPG());
	}

	// The atlas list's host (under .example, a name kept out of use) cannot be reached.
	[Fact]
	public void CommunityAtlasesListHostUnreachableTheDownloadFailsAndIsHandled()
	{
		GameObject holder = new GameObject("Atlases");
		AnimatedGIFAtlases atlases = holder.AddComponent<AnimatedGIFAtlases>();
		RunUntil(() => atlases.HasDownloaded);

		Assert.Empty(errors);
		// The failure is logged as a plain message, not an error.
		Assert.Contains("Failed getting atlas list", log);
		Assert.True(atlases.HasDownloaded);
		Assert.Same(atlases, AnimatedGIFAtlases.Instance);
	}

	[Fact]
	public void AtlasFolderKeepsTheTenNewestOfEachLevelLoadsThemAndUnloadsOutsideBeneath()
	{
		string folder = SaveManager.LocalAtlasGifDirectory();
		// Writes twelve BikerBar atlases with times 1 to 12. Only the ten newest (3 to 12)
		// survive. Disco-5 is kept, while Moon-5 and short-name.jpg are removed.
		for (int time = 1; time <= 12; time++)
			WriteJpg(Path.Combine(folder, "atlas-gif-BikerBar-" + time + "-a.jpg"));
		WriteJpg(Path.Combine(folder, "atlas-gif-Disco-5-a.jpg"));
		WriteJpg(Path.Combine(folder, "atlas-gif-Moon-5-a.jpg"));
		WriteJpg(Path.Combine(folder, "short-name.jpg"));

		GameObject holder = new GameObject("Atlases");
		// The holder must survive the scene loads further down, where unloading is checked.
		Object.DontDestroyOnLoad(holder);
		AnimatedGIFAtlases atlases = holder.AddComponent<AnimatedGIFAtlases>();
		RunUntil(() => atlases.HasDownloaded);

		Assert.Empty(errors);
		Assert.False(File.Exists(Path.Combine(folder, "atlas-gif-BikerBar-1-a.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "atlas-gif-BikerBar-2-a.jpg")));
		Assert.True(File.Exists(Path.Combine(folder, "atlas-gif-BikerBar-3-a.jpg")));
		Assert.True(File.Exists(Path.Combine(folder, "atlas-gif-Disco-5-a.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "atlas-gif-Moon-5-a.jpg")));
		Assert.False(File.Exists(Path.Combine(folder, "short-name.jpg")));

		// Four BikerBar atlases are asked for and given, but Disco, with one file, gives one. A
		// second request returns the same cached array.
		Texture2D[] biker = atlases.GetAtlasesForLevel(4, "BikerBar");
		Assert.Equal(4, biker.Length);
		Assert.StartsWith("atlas-gif-BikerBar-", biker[0].name);
		Assert.Single(atlases.GetAtlasesForLevel(4, "Disco"));
		Assert.Same(biker, atlases.GetAtlasesForLevel(4, "BikerBar"));

		// The textures stay loaded in BeneathHub. Once FinalMenu loads they are destroyed, and the
		// next request builds a new array.
		SceneManager.LoadScene("BeneathHub");
		Host.Step();
		Assert.True(biker[0] != null);
		SceneManager.LoadScene("FinalMenu");
		Host.Step();
		Assert.True(biker[0] == null);
		Assert.NotSame(biker, atlases.GetAtlasesForLevel(4, "BikerBar"));
	}

	[Fact]
	public void F10InALevelWritesAScreenSizedPngIntoTheScreenshotsFolder()
	{
		BrawlScenes.CreateLevelWithPlayer();
		Host.Step();
		GameScenes.Press(KeyCode.F10);

		Assert.Empty(errors);
		string shot = Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "Screenshots")));
		// Names carry a timestamp and a four-digit suffix. The image matches the screen's size.
		Assert.Matches(@"PTTR_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}_\d{4}\.png$", shot);
		using (SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(shot))
		{
			Assert.Equal(Screen.width, image.Width);
			Assert.Equal(Screen.height, image.Height);
		}
	}

	static T AddUI<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent.transform, false);
		return child.AddComponent<T>();
	}

	// The GIF maker of the pause screen, with the controls its inspector fields point at.
	static DisplayReplayTextures CreateGifMaker()
	{
		GameObject panel = new GameObject("GifMaker", typeof(RectTransform));
		DisplayReplayTextures maker = panel.AddComponent<DisplayReplayTextures>();
		maker.gifFrameImage = AddUI<RawImage>(panel, "Frame");
		maker.startSlider = AddUI<Slider>(panel, "Start");
		maker.endSlider = AddUI<Slider>(panel, "End");
		maker.endSlider.value = 1f;
		maker.gifFrameTransform = AddUI<RectTransform>(panel, "FrameArea");
		maker.gifImageTransform = maker.gifFrameImage.rectTransform;
		maker.playbackPoint = AddUI<RectTransform>(panel, "Playback");
		maker.gifMakerPanel = (RectTransform)panel.transform;
		maker.gifProgressText = AddUI<Text>(panel, "Progress");
		maker.buttonUploadGif = AddUI<RectTransform>(panel, "Upload").gameObject;
		maker.buttonOpenURL = AddUI<RectTransform>(panel, "OpenURL").gameObject;
		maker.gifCaptureButtonGroup = panel.AddComponent<CanvasGroup>();
		AddUI<JALVIRIOButton>(panel, "CaptureToggle");
		// The capture toggle object carries both a JALVIRIOButton and the FinalMenuStandardButton
		// the maker points at.
		maker.gifCaptureEnabledText = panel.transform.Find("CaptureToggle").gameObject.AddComponent<FinalMenuStandardButton>();
		return maker;
	}

	// A level with the capturing camera and the GIF maker; the screen is the texture the frames are captured from.
	static DisplayReplayTextures CreateCaptureScene(out RenderTexture screen)
	{
		BrawlScenes.CreateManagers();
		GameScenes.CreateEntityManager();
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<GifCapture>();
		DisplayReplayTextures maker = CreateGifMaker();
		// This is the source texture: screen-sized, with a 24-bit depth buffer and ARGB32 colour.
		screen = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
		return maker;
	}

	[Fact]
	public void PausedGameTurnsTheCapturedFramesIntoAGifFile()
	{
		RenderTexture screen;
		DisplayReplayTextures maker = CreateCaptureScene(out screen);
		GifCapture capture = GifCapture.Instance;
		// Turning the component off and on runs its OnDisable and OnEnable.
		capture.enabled = false;
		capture.enabled = true;
		Assert.Empty(errors);
		// Six frames are captured, with a step between each.
		for (int i = 0; i < 6; i++)
		{
			GifCapture.CaptureFrame(screen);
			Host.Step();
		}

		GameManager.Pause();
		try
		{
			// Pauses first because the maker works on the paused game. The finally unpauses even
			// if an assertion fails, so later tests do not start paused.
			Host.Step();
			maker.CreateGif();
			Assert.True(GifEncode.CreatingGif);
			// Allows up to 20 steps for encoding. One more step lets the maker show "GIF Created"
			// and the upload button.
			for (int i = 0; i < 20 && GifEncode.CreatingGif; i++)
				Host.Step();
			Host.Step();
		}
		finally
		{
			GameManager.UnPause();
		}

		Assert.Empty(errors);
		Assert.Equal("GIF Created", maker.gifProgressText.text);
		Assert.True(maker.buttonUploadGif.activeSelf);
		string gif = Assert.Single(Directory.GetFiles(SaveManager.LocalGifDirectory()));
		Assert.Matches(@"PTTRGif_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}_\d{3}\.gif$", gif);
		using (SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(gif))
		{
			// The GIF is made at the capture size, with one frame for each of the six captured.
			Assert.Equal(GifCapture.CaptureWidth, image.Width);
			Assert.Equal(GifCapture.CaptureHeight, image.Height);
			Assert.Equal(6, image.Frames.Count);
		}
	}

	[Fact]
	public void AFullReplayRingRunsFromTheOldestFrameAndAGifCanSpanItsWrap()
	{
		RenderTexture screen;
		DisplayReplayTextures maker = CreateCaptureScene(out screen);
		// Five frames past TotalCaptureFrames wrap the ring. Time 0 maps to slot 5, the oldest,
		// and time 1 maps to slot 4, the newest.
		for (int i = 0; i < GifCapture.TotalCaptureFrames + 5; i++)
			GifCapture.CaptureFrame(screen);

		Assert.Equal(5, GifCapture.GetFrameAtTime(0f));
		Assert.Equal(4, GifCapture.GetFrameAtTime(1f));
		Assert.Equal(0, GifCapture.GetFrameAtTime(0.975f));

		GameManager.Pause();
		try
		{
			// Per the asserts, time 0.975 falls on slot 0. Starting at 0.9725 the range crosses
			// the wrap and ends at slot 4, which makes six frames.
			maker.startSlider.value = 0.9725f;
			Host.Step();
			maker.CreateGif();
			for (int i = 0; i < 20 && GifEncode.CreatingGif; i++)
				Host.Step();
		}
		finally
		{
			GameManager.UnPause();
		}

		Assert.Empty(errors);
		string gif = Assert.Single(Directory.GetFiles(SaveManager.LocalGifDirectory()));
		using (SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(gif))
			Assert.Equal(6, image.Frames.Count);
	}
}
