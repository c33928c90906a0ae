/*
 * Keeps the game's graphics options, screen resolution and field of view in static state that
 * persists across scenes. Each option is a GraphicsOption in a dictionary keyed by a short ID.
 * Changing an option's quality runs its registered handlers and switches any attached Behaviours;
 * SetGraphicsOptionQuality and ToggleGraphicsOptionQuality also save the value through
 * SettingsManager under "GFX-" plus the ID. Awake loads the defaults before it wires up the
 * handlers, so it pushes the VSync, shadow and texture values to the engine itself once.
 * Resolution changes update the Current fields, which LateUpdate compares with the Previous ones
 * to fire the resolution callbacks a few frames later.
 */
using UnityEngine;
using System.Collections;
using System;
using Rewired;
using System.Collections.Generic;

public class GraphicsManager : MonoBehaviour
{
	/// <summary>
	/// Bounds for QualitySettings.vSyncCount in SetVSync: 0 turns vsync off, 1 syncs to every
	/// vertical blank and 2 to every second one.
	/// </summary>
	private const int MinVSyncCount = 0;
    private const int MaxVSyncCount = 2;
    /// <summary>
    /// Saved option keys are this prefix plus the numeric ID, so AntiAliasing (56) is stored as
    /// "GFX-56".
    /// </summary>
    private const string GraphicsSettingPrefix = "GFX-";

    private const string SettingDynamicOptimiser = "DynamicOptimiser";
    private const string SettingDynamicOptimiserFirstTime = "DynamicOptimiserFirstTime";
    public const string FOVSetting = "VerticalFOV";
    /// <summary>
    /// VerticalFOVChanged clamps to this range; the default of 65 set in Awake lies inside it.
    /// </summary>
    private const float MinVerticalFOV = 55f;
    private const float MaxVerticalFOV = 80f;
    /// <summary>
    /// LateUpdate decrements the countdown once per frame and fires the callback when it drops
    /// below zero. A value of 2 therefore fires on the third LateUpdate, counting the one that sets
    /// it.
    /// </summary>
    private const int FramesBeforeResolutionChangeNotification = 2;
    private const int FramesBeforeMakeFullscreen = 1;

    /// <summary>
    /// Keys for the GraphicsOptions dictionary, and the suffix of each option's saved setting key.
    /// </summary>
    public const short MotionBlur = 50;
	public const short DynamicReflections = 51;
	public const short Bloom = 52;
	public const short Noise = 53;
	public const short VSync = 54;
	public const short Shadows = 55;
	public const short AntiAliasing = 56;
	public const short Vignette = 57;
	public const short TextureResolution = 58;
	public const short SSAO = 59;
	public enum QualityLevels { Off }
	
	public static GraphicsManager Instance;

    /// <summary>
    /// Any lookup method below creates a missing option on first touch. A new option starts at
    /// quality -1 until a value is loaded or applied.
    /// </summary>
    public static System.Collections.Generic.Dictionary<short, GraphicsOption> GraphicsOptions = new System.Collections.Generic.Dictionary<short, GraphicsOption>(50);
    public static bool UseDynamicOptimiser = true;
    public static bool UseDynamicOptimiserFirstTime = true;
    public static float VerticalFOV = 65f;

    public delegate void ResolutionChanged(int width, int height);
    /// <summary>
    /// Holds the last resolution LateUpdate has acted on; a Current value that differs from it
    /// marks a change that has not been handled yet.
    /// </summary>
    private static int PreviousResolutionWidth = 0;
    private static int PreviousResolutionHeight = 0;
    public static int CurrentResolutionWidth = 0;
    public static int CurrentResolutionHeight = 0;
    public static bool CurrentFullscreen = false;
    /// <summary>
    /// -1 means no notification is pending.
    /// </summary>
    private static int framesUntilResolutionChangeNotification = -1;
    private static ResolutionChanged ResolutionChangedCallback = null;

    public static bool FoundForceDisplay = false;

    void Awake ()
    {
		Instance = this;
		DontDestroyOnLoad (gameObject);

        CurrentResolutionWidth = Screen.width;
        CurrentResolutionHeight = Screen.height;
        framesUntilResolutionChangeNotification = -1;

        // graphicsMemorySize is in megabytes. Under 700, the defaults use quality 2 for shadows,
        // which turns them off, and quality 2 for texture resolution, which sets
        // masterTextureLimit to 2 (quarter-size textures).
        bool lowMemory = (SystemInfo.graphicsMemorySize < 700);


        // Each default takes effect only for an option that is new or still at -1, and the stored
        // value read back replaces it. No handlers are registered yet, so these calls only record
        // quality and switch attached Behaviours.
        SetDefaultGraphicsOptionQuality(MotionBlur, 2);
        SetDefaultGraphicsOptionQuality(DynamicReflections, 1);
        SetDefaultGraphicsOptionQuality(Bloom, 1);
        SetDefaultGraphicsOptionQuality(Noise, 1);
        SetDefaultGraphicsOptionQuality(VSync, 0);
        SetDefaultGraphicsOptionQuality(Shadows, lowMemory ? 2 : 0);
        SetDefaultGraphicsOptionQuality(AntiAliasing, 2);
        SetDefaultGraphicsOptionQuality(Vignette, 1);
        SetDefaultGraphicsOptionQuality(TextureResolution, lowMemory ? 2 : 0);
        SetDefaultGraphicsOptionQuality(SSAO, 0);

        // Special case for FXAA to not start as HBAO, so clamp it to FXAA max
        int aastart = GetGraphicsOptionQuality(AntiAliasing);
        if (aastart == 3)
        {
            // SetGraphicsOptionQuality also saves the clamped 2, so the 3 is not read back on the
            // next launch.
            SetGraphicsOptionQuality(AntiAliasing, 2);
        }

        // VSync
        AddQualityChangeHandler(VSync, new GraphicsOption.QualityHandler(HandleVSyncChange));
        // AddQualityChangeHandler does not invoke the handler, so the loaded value is pushed to
        // the engine here by hand; shadows and textures below work the same way.
        SetVSync(GetGraphicsOptionQuality(VSync));

        // Shadows
        AddQualityChangeHandler(Shadows, new GraphicsOption.QualityHandler(HandleShadowsChange));
        SetShadowsQuality(GetGraphicsOptionQuality(Shadows));

        // Texture Resolution
        AddQualityChangeHandler(TextureResolution, new GraphicsOption.QualityHandler(HandleTextureResolutionChange));
        SetTextureResolutionQuality(GetGraphicsOptionQuality(TextureResolution));

        // Dynamic optimiser
        SettingsManager.SetDefaultSetting(SettingDynamicOptimiser, true);
        UseDynamicOptimiser = SettingsManager.GetBool(SettingDynamicOptimiser);

        SettingsManager.SetDefaultSetting(SettingDynamicOptimiserFirstTime, true);
        UseDynamicOptimiserFirstTime = SettingsManager.GetBool(SettingDynamicOptimiserFirstTime);

        // Vertical FOV
        SettingsManager.SetDefaultSetting(FOVSetting, 65f);

        VerticalFOV = SettingsManager.GetFloat(FOVSetting);
        // Later changes to this setting go through VerticalFOVChanged, which clamps them to 55–80.
        SettingsManager.RegisterHandler(FOVSetting, VerticalFOVChanged);
    }

    void OnEnable()
	{
        // Paired with the removal in OnDestroy, so the scene-loaded handler leaves with this
        // instance.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += this.SceneLoaded;
	}

	void OnDestroy()
	{
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= this.SceneLoaded;

    }

    IEnumerator Start()
    {
        // Handle the -forcedisplay argument
        yield return null;
        FoundForceDisplay = false;
        string[] args = System.Environment.GetCommandLineArgs();
        if (args != null)
        {
            int numArgs = args.Length;
            for (int i = 0; i < numArgs; i++)
            {
                // The flag is matched case-insensitively and needs a following argument. If the
                // flag is the last argument, or the next value is not an integer, it is ignored.
                if (args[i].ToLower() == "-forcedisplay" && i + 1 < numArgs)
                {
                    string disNumStr = args[i + 1];
                    int disNum = 0;
                    if (Int32.TryParse(disNumStr, out disNum))
                    {
                        FoundForceDisplay = true;
                        // Stored under the PlayerPrefs key Unity's player uses to pick the
                        // display. Without the flag, the key is deleted below so an earlier choice
                        // does not carry over.
                        PlayerPrefs.SetInt("UnitySelectMonitor", disNum);
                        PlayerPrefs.Save();
                        yield return null;
                        yield return null;
                        int screenHeight = Screen.height;
                        // Resizes one pixel shorter and then back, two frames apart. force stops
                        // SetResolution from skipping either call. screenHeight is captured first
                        // so the second call restores the original height.
                        SetResolution(Screen.width, screenHeight - 1, Screen.fullScreen, -1, true);
                        yield return null;
                        yield return null;
                        SetResolution(Screen.width, screenHeight, Screen.fullScreen, -1, true);
                    }
                }
            }
        }
        if (!FoundForceDisplay)
        {
            PlayerPrefs.DeleteKey("UnitySelectMonitor");
        }
    }

    [Beebyte.Obfuscator.SkipRename]
    void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode sceneMode)
    {
        // Loading a scene cancels any pending resolution notification.
        framesUntilResolutionChangeNotification = -1;
    }

	void LateUpdate()
	{
        // Check for resolution changes
        if (PreviousResolutionWidth != CurrentResolutionWidth ||
            PreviousResolutionHeight != CurrentResolutionHeight ||
            CurrentFullscreen != Screen.fullScreen)
        {
            // Reached after SetResolution updates the Current values, or when fullscreen flips.
            // Copying them into Previous makes this branch run once per change.
            framesUntilResolutionChangeNotification = FramesBeforeResolutionChangeNotification;
            PreviousResolutionWidth = CurrentResolutionWidth;
            PreviousResolutionHeight = CurrentResolutionHeight;
            CurrentFullscreen = Screen.fullScreen;
        }
        else if (Screen.width != CurrentResolutionWidth || Screen.height != CurrentResolutionHeight)
        {
            // Not a lost resolution from FS/Undo, manual resize in borderless windowed mode
            CurrentResolutionWidth = Screen.width;
            // Updating the Current values makes the first branch fire on the next frame, so a
            // manual resize also ends in a notification.
            CurrentResolutionHeight = Screen.height;
        }

        // Example: the countdown is set to 2 and drops to 1 in the same call, to 0 on the next
        // frame and to -1 on the frame after, when the callback runs with the Current size.
        if (framesUntilResolutionChangeNotification >= 0)
        {
            framesUntilResolutionChangeNotification--;
            if (framesUntilResolutionChangeNotification < 0 && ResolutionChangedCallback != null)
            {
                ResolutionChangedCallback(CurrentResolutionWidth, CurrentResolutionHeight);
            }
        }
    }

    public static void RegisterResolutionChangedCallback(ResolutionChanged callback)
    {
        // Delegates are multicast; registering the same callback twice makes it run twice per
        // notification.
        if (ResolutionChangedCallback == null)
            ResolutionChangedCallback = callback;
        else
            ResolutionChangedCallback += callback;
    }

    public static void UnregisterResolutionChangedCallback(ResolutionChanged callback)
    {
        if (ResolutionChangedCallback != null)
            ResolutionChangedCallback -= callback;
    }

    /// <summary>
    /// Keeps the current fullscreen state and passes the Resolution's refresh rate. Returns false
    /// when width, height and fullscreen already match.
    /// </summary>
    public static bool SetResolution(Resolution resolution)
    {
        bool successful = false;
        successful = SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate, false);
        return successful;
    }

    /// <summary>
    /// Returns true only when it calls Screen.SetResolution; with force false and nothing
    /// different, it does nothing. A negative refreshRate selects the overload without a refresh
    /// rate.
    /// </summary>
    public static bool SetResolution(int width, int height, bool fullscreen, int refreshRate = -1, bool force = false)
    {
        bool successful = false;
        Debug.Log(string.Format("SetResolution({0}, {1}, {2}, {3})", width, height, fullscreen, refreshRate));
        if (force || Screen.width != width ||
            Screen.height != height ||
            Screen.fullScreen != fullscreen)
        {
            if (refreshRate < 0)
            {
                Screen.SetResolution(width, height, fullscreen);
            }
            else
            {
                Screen.SetResolution(width, height, fullscreen, refreshRate);
            }
            // LateUpdate compares these with the Previous values, so setting them schedules the
            // resolution callback.
            CurrentResolutionWidth = width;
            CurrentResolutionHeight = height;
            CurrentFullscreen = fullscreen;
            
			ControlMapperHelper.HideControlMapper();

			successful = true;
        }
        return successful;
    }

    /// <summary>
    /// Returns true whether or not SetResolution changed anything, and restarts the notification
    /// countdown either way.
    /// </summary>
    public static bool SetFullScreen(bool doFullscreen)
    {
        bool successful = true;
        SetResolution(Screen.width, Screen.height, doFullscreen, -1, false);
        framesUntilResolutionChangeNotification = FramesBeforeResolutionChangeNotification;
        return successful;
    }

	/// <summary>
	/// Waits four frames, then activates every canvas in the array.
	/// </summary>
	IEnumerator ReenableCanvas(Canvas[] canvas)
	{
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		for (int i = 0; i < canvas.Length; i++)
		{
			canvas[i].gameObject.SetActive(true);
		}
	}

    
    /// <summary>
    /// Clamps to 0–2, so 5 becomes 2 and -1 becomes 0. It then restarts the countdown, so the
    /// resolution callback fires about three frames later.
    /// </summary>
    public static void SetVSync(int vSyncCount)
    {
        if (vSyncCount < MinVSyncCount)
            vSyncCount = MinVSyncCount;
        else if (vSyncCount > MaxVSyncCount)
            vSyncCount = MaxVSyncCount;

        QualitySettings.vSyncCount = vSyncCount;


        framesUntilResolutionChangeNotification = FramesBeforeResolutionChangeNotification;
    }

    /// <summary>
    /// Registered in Awake as the VSync option's QualityHandler; only the quality is passed on.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    private static void HandleVSyncChange(GraphicsOption graphicsOption, int quality)
    {
        SetVSync(quality);
    }

    /// <summary>
    /// QualityHandler for Shadows; passes the new quality to SetShadowsQuality.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    private static void HandleShadowsChange(GraphicsOption graphicsOption, int quality)
    {
        SetShadowsQuality(quality);
    }

    /// <summary>
    /// QualityHandler for TextureResolution; passes the new quality to SetTextureResolutionQuality.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    private static void HandleTextureResolutionChange(GraphicsOption graphicsOption, int quality)
    {
        SetTextureResolutionQuality(quality);
    }

    /// <summary>
    /// Quality maps straight to masterTextureLimit, with no range check: 0 gives full-size
    /// textures, 1 half size and 2 quarter size.
    /// </summary>
    private static void SetTextureResolutionQuality(int quality)
    {
        QualitySettings.masterTextureLimit = quality;
    }

    /// <summary>
    /// Quality 0 or below gives soft shadows at full resolution, and 1 gives soft shadows
    /// downscaled by 2. Quality 2 and above turns shadows off and deletes them. The off case leaves
    /// the shader keywords unchanged. The renderer instance is only called when it exists.
    /// </summary>
    private static void SetShadowsQuality(int quality)
    {
        Debug.Log("SetShadowsQuality " + quality);
        if (quality <= 0)
        {
            Shader.EnableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_ON");
            Shader.DisableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_OFF");
            AdvancedLightRenderer.NoShadows = false;
            AdvancedLightRenderer.DownscaleShadows = 1;
            if (AdvancedLightRenderer.Instance)
            {
                AdvancedLightRenderer.Instance.ReInitialiseShadows();
            }
        }
        else if (quality == 1)
        {
            Shader.EnableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_ON");
            Shader.DisableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_OFF");
            AdvancedLightRenderer.NoShadows = false;
            AdvancedLightRenderer.DownscaleShadows = 2;
            if (AdvancedLightRenderer.Instance)
            {
                AdvancedLightRenderer.Instance.ReInitialiseShadows();
            }
        }
        else
        {
            AdvancedLightRenderer.NoShadows = true;
            AdvancedLightRenderer.DownscaleShadows = 2;
            if (AdvancedLightRenderer.Instance)
            {
                AdvancedLightRenderer.Instance.DeleteShadows();
            }
        }
    }

    // SETTINGS
    [Beebyte.Obfuscator.SkipRename]
    public static void VerticalFOVChanged(string settingName, object oldValue, object newValue)
    {
        // newValue must be a boxed float; the unboxing cast throws for a boxed int or double.
        // Example: 90 becomes 80 and 40 becomes 55.
        VerticalFOV = (float) newValue;
        if (VerticalFOV < MinVerticalFOV)
        {
            VerticalFOV = MinVerticalFOV;
        }
        else if (VerticalFOV > MaxVerticalFOV)
        {
            VerticalFOV = MaxVerticalFOV;
        }
    }
	
	// STATIC
	public static void FindAllTransients()
	{
		ClearAllTransients();
    }

    /// <summary>
    /// Drops the attached Behaviours from every option but keeps each option's quality and
    /// handlers, so a later ApplyQuality only runs the handlers.
    /// </summary>
    public static void ClearAllTransients()
    {
        Dictionary<short, GraphicsOption>.Enumerator enumerator = GraphicsOptions.GetEnumerator();
        while (enumerator.MoveNext())
		{
			GraphicsOption graphicsOption = enumerator.Current.Value;
			graphicsOption.optionComponents.Clear();
		}
	}

	/// <summary>
	/// Null or empty arrays are ignored, and null entries are skipped. enableOnQuality -1 enables a
	/// component at any quality above 0; any other value enables it only at exactly that quality.
	/// Afterwards the option's current quality is applied, which also reruns its handlers. An
	/// option created here is still at -1, so its new components end up disabled.
	/// </summary>
	public static void AddTransientComponents (short graphicsOptionID, Behaviour[] components, int enableOnQuality = -1)
	{
		if (components != null && components.Length > 0)
		{
            GraphicsOption graphicsOption = null;
            if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
			{
                graphicsOption = new GraphicsOption();
                GraphicsOptions[graphicsOptionID] = graphicsOption;
			}

			int numComponents = components.Length;
			for (int i = 0 ; i < numComponents ; i++)
			{
				Behaviour component = components[i];

                GraphicsOption.GraphicsOptionComponent goc = new GraphicsOption.GraphicsOptionComponent(component, enableOnQuality);
                if (component != null)
                    graphicsOption.optionComponents.Add(goc);
			}
            graphicsOption.ApplyQuality();
        }
    }

    /// <summary>
    /// Logs an error and returns if the option is missing. Each component removes only the first
    /// matching entry, and the array must not be null.
    /// </summary>
    public static void RemoveTransientComponents(short graphicsOptionID, Behaviour[] components)
    {
        GraphicsOption graphicsOption = null;
        if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
        {
            Debug.LogError("Couldnt find graphics option " + graphicsOptionID);
            return;
        }

        int numComponents = components.Length;
        for (int i = 0; i < numComponents; i++)
        {
            Behaviour component = components[i];
            int numPartOfGraphicsOption = graphicsOption.optionComponents.Count;
            for (int j = 0; j < numPartOfGraphicsOption; j++)
            {
                if (graphicsOption.optionComponents[j].behaviour == component)
                {
                    graphicsOption.optionComponents.RemoveAt(j);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Creates the option at quality -1 if needed, and never calls the handler at registration.
    /// </summary>
    public static void AddQualityChangeHandler (short graphicsOptionID, GraphicsOption.QualityHandler callback)
    {
        GraphicsOption graphicsOption = null;
        if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
        {
            graphicsOption = new GraphicsOption();
            GraphicsOptions[graphicsOptionID] = graphicsOption;
        }
        graphicsOption.AddQualityCallback(callback);
    }

    public static void RemoveQualityChangeHandler (short graphicsOptionID, GraphicsOption.QualityHandler callback)
    {
        GraphicsOption graphicsOption = null;
        if (GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption.RemoveQualityCallback(callback);
		}
    }

    /// <summary>
    /// An unknown ID is created as a side effect and reports -1.
    /// </summary>
    public static int GetGraphicsOptionQuality(short graphicsOptionID)
    {
        GraphicsOption graphicsOption = null;
        if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
        {
            graphicsOption = new GraphicsOption();
            GraphicsOptions[graphicsOptionID] = graphicsOption;
        }
        return graphicsOption.quality;
    }

    /// <summary>
    /// No range check: the value goes to the handlers and Behaviours as given, then is saved and
    /// flushed through SettingsManager.
    /// </summary>
    public static void SetGraphicsOptionQuality(short graphicsOptionID, int quality)
    {
        GraphicsOption graphicsOption = null;
        if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
        {
            graphicsOption = new GraphicsOption();
            GraphicsOptions[graphicsOptionID] = graphicsOption;
        }
        graphicsOption.ApplyQuality(quality);

        // Save
        SettingsManager.SaveSetting(GraphicsSettingPrefix + graphicsOptionID, quality);
        SettingsManager.WriteChanges();
    }

    /// <summary>
    /// Does nothing for an option whose quality is already 0 or more, so it cannot override a value
    /// that has been applied. Otherwise it registers the default under the key, reads the stored
    /// value back into quality and applies it. An option made earlier by AddQualityChangeHandler or
    /// GetGraphicsOptionQuality sits at -1 and takes the second branch, so its handlers run here.
    /// </summary>
    public static void SetDefaultGraphicsOptionQuality(short graphicsOptionID, int quality)
    {
        GraphicsOption graphicsOption = null;
        if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
        {
            graphicsOption = new GraphicsOption();
            GraphicsOptions[graphicsOptionID] = graphicsOption;

            // Load and Set
            SettingsManager.SetDefaultSetting(GraphicsSettingPrefix + graphicsOptionID, quality);
            SettingsManager.WriteChanges();
            graphicsOption.quality = SettingsManager.GetInt(GraphicsSettingPrefix + graphicsOptionID);
            graphicsOption.ApplyQuality();
        }
        else if (graphicsOption.quality < 0)
        {
            // Load and Set
            SettingsManager.SetDefaultSetting(GraphicsSettingPrefix + graphicsOptionID, quality);
            SettingsManager.WriteChanges();
            graphicsOption.quality = SettingsManager.GetInt(GraphicsSettingPrefix + graphicsOptionID);
            graphicsOption.ApplyQuality();
        }
    }

    /// <summary>
    /// Quality 0 switches to qualityIfActivating; any other value, including -1, switches to 0.
    /// Example: AntiAliasing at 2 becomes 0, and at 0 with qualityIfActivating 2 it becomes 2.
    /// Returns the saved quality, or -1 for an unknown ID.
    /// </summary>
    public static int ToggleGraphicsOptionQuality(short graphicsOptionID, int qualityIfActivating)
    {
        GraphicsOption graphicsOption = null;
        if (!GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
        {
            Debug.LogError("Couldnt find graphics option " + graphicsOptionID);
            return -1;
        }
        if (graphicsOption.quality == 0)
        {
            graphicsOption.ApplyQuality(qualityIfActivating);
        }
        else
        {
            graphicsOption.ApplyQuality(0);
        }

        // Save
        SettingsManager.SaveSetting(GraphicsSettingPrefix + graphicsOptionID, graphicsOption.quality);
        SettingsManager.WriteChanges();
        return graphicsOption.quality;
    }

    /// <summary>
    /// Updates the static flag and stores it under its setting key.
    /// </summary>
    public static void SetDynamicOptimisation(bool dynamicOptimisation)
    {
        UseDynamicOptimiser = dynamicOptimisation;
        // Save
        SettingsManager.SaveSetting(SettingDynamicOptimiser, dynamicOptimisation);
    }

    public static void SetDynamicOptimisationFirstTime(bool firstTime)
    {
        UseDynamicOptimiserFirstTime = firstTime;
        // Save
        SettingsManager.SaveSetting(SettingDynamicOptimiserFirstTime, firstTime);
    }
	
	/// <summary>
	/// Takes the largest width and the largest height separately, so they can come from different
	/// entries: 1920x1080 and 1600x1200 give 1920x1200. An empty list leaves 0 by 0.
	/// </summary>
	public static void GetNativeResolutionint (ref int width, ref int height)
	{
		Resolution[] res = Screen.resolutions;
		int len = res.Length;
		width = 0;
		height = 0;
		for (int i = 0; i < len; i++)
		{
			if (res[i].width > width)
				width = res[i].width;
			if (res[i].height > height)
				height = res[i].height;
		}
	}

	/// <summary>
	/// Keeps resolutions whose width/height lies within 0.03 of ratio. With 16/9 (about 1.778),
	/// 1366x768 (1.779) is kept and 1280x800 (1.6) is not. Entries that differ only in refresh rate
	/// are each kept.
	/// </summary>
	public static Resolution[] GetResolutionsWithRatio (float ratio)
	{
		List<Resolution> resList = new List<Resolution>(10);

		Resolution[] res = Screen.resolutions;
		for (int i = 0, l = res.Length; i < l; i++)
		{
			float r = (res[i].width * 1f)/(res[i].height * 1f);
			if (Mathf.Abs(r - ratio) < 0.03f)
			{
				resList.Add(res[i]);
			}
		}

		return resList.ToArray();
	}

    /// <summary>
    /// Holds one option's quality, handlers and the Behaviours it switches; quality -1 means
    /// nothing has been loaded or applied yet.
    /// </summary>
    public class GraphicsOption
    {
        public delegate void QualityHandler(GraphicsOption graphicsOption, int newQuality);
        public QualityHandler qualityHandlerCallback;
        public int quality = -1;
        public List<GraphicsOptionComponent> optionComponents = new List<GraphicsOptionComponent>(2);
        public class GraphicsOptionComponent
        {
            public Behaviour behaviour;
            public bool enableIfNotZero = true;
            public int enableWhenQualityIs = 1;
            /// <summary>
            /// The constructor overrides the field defaults, and a negative enableWhenQualityIs
            /// sets enableIfNotZero. So -1 means on at any quality above 0, while 2 means on only
            /// at quality 2.
            /// </summary>
            public GraphicsOptionComponent(Behaviour behaviour, int enableWhenQualityIs = -1)
            {
                this.enableIfNotZero = (enableWhenQualityIs < 0);
                this.enableWhenQualityIs = enableWhenQualityIs;
                this.behaviour = behaviour;
            }
        }

        public void AddQualityCallback(QualityHandler qualityHandler)
        {
            if (qualityHandlerCallback == null)
                qualityHandlerCallback = qualityHandler;
            else
                qualityHandlerCallback += qualityHandler;
        }

        public void RemoveQualityCallback(QualityHandler qualityHandler)
        {
            if (qualityHandlerCallback != null)
                qualityHandlerCallback -= qualityHandler;
        }

        public void ApplyQuality()
        {
            ApplyQuality(quality);
        }

        /// <summary>
        /// Handlers run before quality is updated, so inside them graphicsOption.quality still
        /// holds the old value and newQuality holds the new one. The Behaviours are switched
        /// afterwards.
        /// </summary>
        public void ApplyQuality(int newQuality)
        {
            if (qualityHandlerCallback != null)
                qualityHandlerCallback(this, newQuality);
            quality = newQuality;
            ApplyQualityDefault();
        }

        /// <summary>
        /// Null entries are skipped. Example at quality 1: a component added with -1 is enabled,
        /// and one added with 2 is disabled.
        /// </summary>
        private void ApplyQualityDefault()
        {
            int numComponents = optionComponents.Count;
            for (int i = 0; i < numComponents; i++)
            {
                if (optionComponents[i] != null)
                {
                    if (optionComponents[i].enableIfNotZero)
                    {
                        optionComponents[i].behaviour.enabled = quality > 0;
                    }
                    else
                    {
                        optionComponents[i].behaviour.enabled = (quality == optionComponents[i].enableWhenQualityIs);
                    }
                }
            }
        }
    }
}
