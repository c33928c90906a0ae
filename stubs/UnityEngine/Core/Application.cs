// Stand-in for UnityEngine's Application, Screen, Resolution, Cursor and SystemInfo (Unity is not here).
// Application answers as a Linux standalone player would; persistentDataPath honours UNITY_PERSISTENT_DATA_PATH.
// Quit runs OnApplicationQuit, saves PlayerPrefs and sets Host.QuitRequested; URLs are only logged. Nothing is drawn,
// so a screenshot is a PNG of the screen's size in blank (black) pixels, written through ImageSharp.
// Screen and Cursor keep the values they are given; SystemInfo answers fixed plain values.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static class Application
	{
		const string companyName = "Doublefinger";
		const string productName = "PaintTheTownRed";
		public static int targetFrameRate = -1;

		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					path = Path.Combine(home, ".config", "unity3d", companyName, productName);
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static event Action<string, string, LogType> logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			Action<string, string, LogType> handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}

		internal static void ClearLogHandlers() { logMessageReceived = null; }

		public static void Quit()
		{
			if (Host.QuitRequested)
				return;
			Host.QuitRequested = true;
			Host.BroadcastToAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }

		/// <summary>
		/// superSize is ignored and the PNG is written at once; Unity multiplies the image's size
		/// by superSize and writes the file at the end of the frame.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
			using (Image<Rgb24> screen = new Image<Rgb24>(Screen.width, Screen.height))
				screen.SaveAsPng(filename);
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		static int w = 1920, h = 1080, rate = 60;
		public static bool fullScreen = true;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static Resolution currentResolution { get { return new Resolution { width = w, height = h, refreshRate = rate }; } }

		static readonly Resolution[] displayModes =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 }
		};

		// The display's modes, smallest first; a test may report another display's.
		public static Resolution[] resolutions { get; set; } = displayModes;

		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

		/// <summary>
		/// Width, height and fullScreen change at once in this stub, whereas Unity applies a new
		/// resolution only after the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			w = width;
			h = height;
			fullScreen = fullscreen;
			if (preferredRefreshRate > 0)
				rate = preferredRefreshRate;
		}

		internal static void Reset() { w = 1920; h = 1080; rate = 60; fullScreen = true; resolutions = displayModes; }
	}

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState = CursorLockMode.None;
		/// <summary>
		/// Empty in this stub, so the texture, hotspot and mode are dropped; Unity replaces the
		/// cursor's image with the texture.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public static class SystemInfo
	{
		public static string processorType { get { return "Generic CPU"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string operatingSystem { get { return "Linux"; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsMemorySize { get { return 1024; } }
	}
}
