/*
 * Keeps game-wide session state in statics (pause, death, win, arena and workshop-level flags,
 * level timers) and moves the game between levels, menus and pause. One instance survives scene
 * loads and publishes itself through Instance in OnEnable, and static helpers such as Pause and
 * GetChallenge reach its scene-bound fields through it. The level and menu loaders clear the state
 * flags before a scene change, and SceneLoaded then resets controls, fading and frame rate for the
 * new scene. Each frame Update switches between gameplay and menu input from those flags, advances
 * level timers and handles screenshot keys, while LateUpdate sets the cursor. The Start coroutine
 * waits for Steam, then fetches leaderboards and pumps stats and workshop updates while Steam
 * stays up.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine.Networking;
using UnityStandardAssets.ImageEffects;
using ScionEngine;

public class GameManager : MonoBehaviour
{
    private const string LevelMenu = "FinalMenu";
    private const string NonSteamName = "NonSteam";
    private const string NonSteamID = "NonSteamID";

    /// <summary>
    /// Static flags shared with the rest of the game; the level and menu loaders below reset them
    /// before a scene change.
    /// </summary>
    public static bool InMenu = false;
    public static bool UsingRadialMenu = false;
    public static bool Paused = false;
    /// <summary>
    /// Set only when the Steam overlay caused the pause, so closing the overlay can undo just that
    /// pause.
    /// </summary>
    public static bool PausedFromOverlay = false;
    public static bool IsDead = false;
    public static bool HasWon = false;
    public static bool IsArena = false;
    public static bool IsUGC = false;
    public static bool ArenaEnd = false;
    public static bool AllowCollisionSounds = false;
    public static bool LoadedCorrectly = false;
    /// <summary>
    /// Seconds since the level started, advanced in Update only outside menu scenes;
    /// LevelTimeInCombat grows only while EntityManager.EveryoneIsAngry is set.
    /// </summary>
    public static float LevelTime = 0;
    public static float LevelTimeInCombat = 0;

    /// <summary>
    /// Last non-menu level given to FullResetForNewLevel, which RestartLevel loads again.
    /// </summary>
    public static string LastGameLevel = string.Empty;
    public static JALVIRIOSteamUGC.UGCInstalled LastPlayedUGCLevel = null;
    public static bool LoadedNewLevel = false;

    private bool isPlaying;

    public Grayscale grayscale;
    public ScionPostProcess scionPostEffects;
    public GameObject chatPrefab;
    public ArenaChallenge[] arenaChallenges;
    public static GameManager Instance = null;

	/// <summary>
	/// In single player this is just IsDead. In multiplayer the local player must be dead and so
	/// must every other connected player; with three players, local dead and one remote alive, the
	/// loop returns false at that remote. Only the first numPlayers slots of connectedPlayers are
	/// checked.
	/// </summary>
	public static bool AllDead
	{
		get
		{
            if (NetworkManager.IsSinglePlayer)
            {
                return IsDead;
            }
            else
            {
                if(!IsDead)
                {
                    return false;
                }
                for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
				{
                    if(NetworkManager.Instance.connectedPlayers[i].self)
                    {
                        continue;
                    }
                    if(!NetworkManager.Instance.connectedPlayers[i].netPlayerModel.IsDead())
                    {
                        return false;
                    }
                }
            }
            return true;
		}
	}

	public static bool DeadOrWon
	{
		get
		{
            return AllDead || HasWon;
		}
	}

	public static string CurrentLevel
	{
		get
		{
            return SceneManager.GetActiveScene().name;
		}
	}

    public static bool UsingMenuControls = false;

    /// <summary>
    /// Workshop IDs of played levels, seeded from the stored list in Awake and appended when a
    /// level is played; Add does not check for duplicates, which HasPlayedUGCLevel tolerates
    /// because it looks for any match.
    /// </summary>
    public static List<ulong> PlayedUGCLevels = new List<ulong>();

    // Use this for initialization
    void Awake()
    {
        // Keeping this object across scene loads is what lets its scene handlers and fields
        // persist between levels. The random seed is the current tick count truncated to int, so
        // launches get different sequences. Launch arguments are joined with no separator before
        // logging.
        DontDestroyOnLoad(gameObject);

		PaintTheTownRed.ReadBuildInfo();
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

        string[] commandLineArgs = Environment.GetCommandLineArgs();
        string launchArgs = string.Empty;
        for (int i = 0, count = commandLineArgs.Length; i < count; ++i)
        {
            launchArgs += commandLineArgs[i];
        }
        Debug.Log("\n\nLaunch Arguments: " + launchArgs);

        string startString = "\n\nWelcome to the log for Paint the Town Red. Hopefully you're viewing this out of curiousity and not because something went wrong.\nIf something did go wrong then please send this log to support@studio.example along with a description of the problem.\nYou can also go to the Steam Community for the game and post about your bug there. http://steamcommunity.com//app/APP_ID/ \n\n";
        Debug.Log(startString);
        Debug.Log(string.Format("Version: {0}\nRevision: {1}\nRelease: {2}", PaintTheTownRed.RuntimeVersion, PaintTheTownRed.RuntimeBuildID, PaintTheTownRed.EarlyAccessVersionNumber));
        Debug.Log(string.Format("CPU: {0}\nCPU Count: {1}\nOS: {2}\nMTRendering: {3}\n", SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.operatingSystem, SystemInfo.graphicsMultiThreaded));

        PlayedUGCLevels.AddRange(JALVIRIOSteamUGC.GetPlayedLevelsArray());
    }

    private void OnEnable()
    {
        // Instance is how static helpers reach the scene-bound fields; OnDestroy clears it and
        // removes both scene handlers, so they do not outlive the object.
        Instance = this;
        LoadedCorrectly = true;
        SceneManager.sceneLoaded += SceneLoaded;
        SceneManager.sceneUnloaded += SceneUnloaded;
        // This value lasts only until the first scene load, where SceneLoaded picks 60 or -1 for
        // that scene.
        Application.targetFrameRate = 0;

        UAlyticsRec.Init();
        UAlyticsRec.Cheating(false);

        // Register to get control help changes
        SettingsManager.SetDefaultSetting("ControlsHelp", (int)ControlsHelp.ShowControlsHelpSetting.On);
        // The handler is registered and then called once by hand with the stored value, so
        // ControlsHelp.ShowControlsHelp is correct from the start instead of only after the first
        // change.
        SettingsManager.RegisterHandler("ControlsHelp", ControlsHelpSettingsChanged);
        ControlsHelpSettingsChanged("ControlsHelp", null, SettingsManager.GetInt("ControlsHelp"));

        // The guard keeps the voxel globals from being set up twice if this object is enabled
        // again.
        if (!VoxelObject.GlobalsInitialised)
        {
            VoxelObject.InitGlobals();
        }
    }

    private void OnDestroy()
    {
        Instance = null;
        SceneManager.sceneLoaded -= SceneLoaded;
        SceneManager.sceneUnloaded -= SceneUnloaded;
    }

    /// <summary>
    /// Clears per-level state and sets flags from the target scene name: "Arena" sets IsArena and
    /// "LevelEditorPlay" sets IsUGC. LastGameLevel is overwritten only for non-menu levels, so
    /// going to a menu keeps the level RestartLevel reloads. Each manager's NewLevel hook then runs
    /// and cheats go back to defaults.
    /// </summary>
    public static void FullResetForNewLevel(string levelToLoad)
    {
        Debug.Log(Time.frameCount + ": GameManager resetting for new level: " + levelToLoad);
        IsDead = false;
        HasWon = false;
        IsArena = levelToLoad == "Arena";
        IsUGC = levelToLoad == "LevelEditorPlay";
        InMenu = PaintTheTownRed.IsMenu(levelToLoad);
        if (!InMenu) LastGameLevel = levelToLoad;
        ArenaEnd = false;
        PausedFromOverlay = false;
        LevelTime = 0;
        LevelTimeInCombat = 0;
        VoxelObject.DontAddToNetObjectManager = false;

        EntityManager.NewLevel();
        CharacterManager.NewLevel();
        JALVIRIOSoundManager.NewLevel();
        StatsManager.NewLevel();
        CheatsManager.ResetToDefaults();

        ChatUI.WasTyping = false;
        SettingsUI.SettingsShowing = false;
    }

    /// <summary>
    /// Runs after each scene load and turns menu controls on; Update switches back to gameplay
    /// controls on a later frame if play is live and unpaused. The splash scene snaps the fade to
    /// 0, other scenes snap to 1 with a crossfade target of 0. Scenes the limiter lists are capped
    /// at 60 fps, others use -1, the platform default.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    void SceneLoaded(Scene scene, LoadSceneMode sceneMode)
    {
        if (NetworkManager.IsSinglePlayer)
        {
            PTTRPlayer.CanControl = true;
        }

        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        EnableGameMenu();

        // Fade the screen between scenes.
        if (scene.name == "Splash")
        {
            FadeScreen.SnapToValue(0);
        }
        else
        {
            FadeScreen.SnapToValue(1);
            FadeScreen.CrossFadeTarget = 0;
        }

        // Limit the framerate in menu scenes
        if (PaintTheTownRed.FramerateLimitedScene(scene.name))
        {
            Application.targetFrameRate = 60;
        }
        else
        {
            Application.targetFrameRate = -1;
        }

        // Display the loading screen if we're going to a gameplay scene during multiplayer.
        if (NetworkManager.IsMultiplayerAndNotHost && PaintTheTownRed.DisplayLoadingScreenForLevel(scene.name))
        {
            LoadingScreen.Show();
            LoadingScreen.NetWait(string.Empty);
        }

        // Grayscale is looked up only if the reference was lost, while the post effects are looked
        // up again in every scene.
        if(grayscale == null)
        {
            grayscale = FindObjectOfType<Grayscale>();
        }
        scionPostEffects = FindObjectOfType<ScionPostProcess>();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    void SceneUnloaded(Scene scene)
    {
    }

    /// <summary>
    /// Reports game start to analytics and sends the player name and version, URL-encoded, as query
    /// parameters to a web service.
    /// </summary>
    void InitialiseMiscellaneous()
    {
        JALVIRIOAnalytics.SetUserInformation();
        JALVIRIOAnalytics.LogGoogleEvent("GameStarted", Application.platform.ToString(), 0);
        JALVIRIOAnalytics.LogUnityEvent("GameStarted", new Dictionary<string, object>() { { "PlayerName", GetUsername() } });

        WWW request = new WWW(string.Format("http://webservices.example/paintthetownred/gifs/adduser.php?username={0}&version={1}", NetUtils.URLEncode(GameManager.GetUsername()), NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion)));
    }

	/// <summary>
	/// Waits one frame after the start-up reports, then, if the desktop resolution is tiny (width
	/// under 80 or height under 79), switches to the native one, with 1920x1080 as the starting
	/// value passed by ref. It then yields every frame until Steam is initialised, so nothing below
	/// runs before that.
	/// </summary>
	IEnumerator Start()
	{
        InitialiseMiscellaneous();
        yield return null;

        Resolution startResolution = Screen.currentResolution;
        if (startResolution.width < 80 || startResolution.height < 79)
        {
            Debug.LogWarning("Started with too low of a resolution. Setting to screen native resolution");
            int nativeWidth = 1920;
            int nativeHeight = 1080;
            GraphicsManager.GetNativeResolutionint(ref nativeWidth, ref nativeHeight);
            GraphicsManager.SetResolution(nativeWidth, nativeHeight, Screen.fullScreen, -1, false);
        }

		while(!SteamManager.Initialized)
		{
			yield return null;
		}

        if (SteamManager.Initialized)
		{
            // Holding the callback in a field keeps the overlay registration alive for
            // OnGameOverlayActivated.
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);

            // Global scores for level indices 0 to 3 and arena challenges 1 and 2; challenge
            // numbering starts at 1, as in GetPersonalBestTimeForChallenge.
            Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(0), Leaderboards.Type.Global);
            Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(1), Leaderboards.Type.Global);
            Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(2), Leaderboards.Type.Global);
            Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(3), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForArenaChallenge(1), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForArenaChallenge(2), Leaderboards.Type.Global);

            JALVIRIOSteamUGC.RegisterSubscribedLevelChange(SubscribedLevelsChanged);

            JALVIRIOSteamUGC ugc = JALVIRIOSteamUGC.Instance;
            ugc.ToString();
		}

        // Stats and workshop updates are pumped here every frame, only if a StatsManager exists
        // when this point is reached and only while Steam stays initialised; once Steam reports
        // otherwise the coroutine ends.
        if(StatsManager.Instance != null)
        {
            while(SteamManager.Initialized)
            {
                StatsManager.Update();
                JALVIRIOSteamUGC.Update();
                yield return null;               
            }
        }
	}

    /// <summary>
    /// On joining a lobby from gameplay or the level editor this returns to the menu, passing false
    /// so the new connection is kept.
    /// </summary>
    public static void EnteredLobby()
    {
        if(!InMenu || LevelEditor.Instance != null)
        {
            LoadMenu(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // TimeScaleManager ticks every frame, menus included. In multiplayer a dead local player
        // with living teammates is not DeadOrWon, so the inner else branch gives them menu
        // controls while they wait; unpaused live play restores gameplay controls.
        TimeScaleManager.Update();
        if (!InMenu)
        {
            if (!DeadOrWon && !ArenaEnd)
            {
                // Check if the game is paused
                if (!Paused && (NetworkManager.IsSinglePlayer || !IsDead))
                {
                    if (UsingMenuControls)
                    {
                        DisableGameMenu();
                    }
                }
                else
                {
                    if (!UsingMenuControls && NetworkManager.IsMultiplayer && IsDead)
                    {
                        EnableGameMenu();
                    }
                }

                // Pause opens only from live play, not while chat is being typed or when already
                // paused.
                if (!ChatUI.WasTyping && InputSystem.GetButtonDown(InputSystem.ActionPause) && !Paused)
                {
                    Pause();
                }
            }
            else if (!UsingMenuControls)
            {
                // Once everyone is dead, the level is won or the arena has ended, menu controls go
                // on and workshop playtime tracking stops; UsingMenuControls keeps this from
                // repeating every frame.
                EnableGameMenu();

                if (SteamManager.Initialized)
                {
                    JALVIRIOSteamUGC.StopAllPlaytimeTracking();
                }
            }

            // Only InMenu gates the timers here, not pause or death; collision sounds are allowed
            // once the level is past its first 2 seconds.
            LevelTime += Time.deltaTime;
            AllowCollisionSounds = GameManager.LevelTime > 2;
            if (EntityManager.EveryoneIsAngry)
            {
                LevelTimeInCombat += Time.deltaTime;
            }

            // Only the single-player game or the host runs CharacterManager.Update.
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                CharacterManager.Update();
            }
        }
        else
        {
            if (!UsingMenuControls)
            {
                EnableGameMenu();
            }
        }

        if
        (
            (Input.GetKeyDown(KeyCode.F8) || Input.GetKeyDown(KeyCode.P))
            && (IsUGC && LevelEditor.TestingLevel)  // Only Level Editor levels
        )
        {
            // While test-playing an editor level, F8 or P captures a preview with the UI hidden:
            // each enabled canvas is disabled and remembered, and canvases already off are stored
            // as null so ReenableCanvases leaves them off. The file is the level name plus
            // ".png.tmp" in the created-level previews folder.
            var tempImageFile = Path.Combine(SaveManager.LocalCreatedLevelPreviewsDirectory(), LevelEditor.CurrentLevelSimpleName + ".png.tmp");
            var activeCanvas = FindObjectsOfType<Canvas>();
            reenableCanvasesThisFrame = new Canvas[activeCanvas.Length];
            for (int i = 0; i < activeCanvas.Length; ++i)
            {
                reenableCanvasesThisFrame[i] = activeCanvas[i].enabled ? activeCanvas[i] : null;
                activeCanvas[i].enabled = false;
            }
            Application.CaptureScreenshot(tempImageFile);
            StartCoroutine(ReenableCanvases());
        }

        // GetKey is true on every frame the key is held, so holding F10 requests one capture per
        // frame; the 3 asks for three times the screen resolution.
        if (Input.GetKey(KeyCode.F10))
        {
            string path = Path.Combine(Application.persistentDataPath, "Screenshots");
            path = path.Replace("\\", "/");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Each date and time field is zero-padded to two digits, hour 7 giving "07", and
            // milliseconds to four, 45 giving "0045", so names with the year first sort by time.
            // Backslashes become forward slashes in both the folder and the full path.
            DateTime now = DateTime.Now;
            string monthStr = now.Month.ToString();
            if (monthStr.Length == 1)
            {
                monthStr = "0" + monthStr;
            }
            string dayStr = now.Day.ToString();
            if (dayStr.Length == 1)
            {
                dayStr = "0" + dayStr;
            }
            string hourStr = now.Hour.ToString();
            if (hourStr.Length == 1)
            {
                hourStr = "0" + hourStr;
            }
            string minuteStr = now.Minute.ToString();
            if (minuteStr.Length == 1)
            {
                minuteStr = "0" + minuteStr;
            }
            string secondStr = now.Second.ToString();
            if (secondStr.Length == 1)
            {
                secondStr = "0" + secondStr;
            }
            string millisecondStr = now.Millisecond.ToString();
            while (millisecondStr.Length < 4)
            {
                millisecondStr = "0" + millisecondStr;
            }
            string timeStr = string.Format("{0}-{1}-{2}_{3}-{4}-{5}_{6}", now.Year, monthStr, dayStr, hourStr, minuteStr, secondStr, millisecondStr);

            string fullName = path + string.Format("/PTTR_{0}.png", timeStr);
            fullName = fullName.Replace("\\", "/");
            Application.CaptureScreenshot(fullName, 3);
        }
    }

    IEnumerator ReenableCanvases()
    {
        // Waits for the end of the frame in which the capture was requested, then turns back on
        // only the canvases recorded as enabled.
        yield return new WaitForEndOfFrame();
        if (reenableCanvasesThisFrame != null)
        {
            for (int i = 0; i < reenableCanvasesThisFrame.Length; ++i)
            {
                if (reenableCanvasesThisFrame[i])
                {
                    reenableCanvasesThisFrame[i].enabled = true;
                }
            }
        }
    }

    Canvas[] reenableCanvasesThisFrame;

    private void LateUpdate()
    {
        // Cursor lock and visibility are set each frame after Update has changed pause and menu
        // state; voxel objects get their late update only outside menu scenes.
        SetCursorAppropriate();

        if (!InMenu)
        {
            VoxelObject.LateUpdateVoxelObjects();
        }
    }

    public static void AddChatUI()
    {
        // Needs Instance to be set, since the prefab comes from its field.
        Instantiate(Instance.chatPrefab);
    }

    /// <summary>
    /// Switches input to menu mode and lets the main canvas receive pointer clicks by enabling its
    /// GraphicRaycaster; DisableGameMenu does the reverse. Both skip the raycaster when no
    /// MainGameCanvas or raycaster is found, and UsingMenuControls records the mode for Update.
    /// </summary>
    static void EnableGameMenu()
    {
        UsingMenuControls = true;
        InputSystem.DisableGameplayControls();
        InputSystem.EnableMenuControls();
        MainGameCanvas canvas = FindObjectOfType<MainGameCanvas>();
        if(canvas)
        {
            GraphicRaycaster raycaster = (GraphicRaycaster)canvas.GetComponent(typeof(GraphicRaycaster));
            if(raycaster)
            {
                raycaster.enabled = true;
            }
        }
    }

    static void DisableGameMenu()
    {
        UsingMenuControls = false;
        InputSystem.EnableGameplayControls();
        InputSystem.DisableMenuControls();
        MainGameCanvas canvas = FindObjectOfType<MainGameCanvas>();
        if (canvas)
        {
            GraphicRaycaster raycaster = (GraphicRaycaster)canvas.GetComponent(typeof(GraphicRaycaster));
            if (raycaster)
            {
                raycaster.enabled = false;
            }
        }
    }

    /// <summary>
    /// Plays a subscribed workshop level locally. Only editor versions 1 to 3 load, so version 0 or
    /// 4 just logs an error. On success it marks the level played, starts playtime tracking,
    /// remembers it in LastPlayedUGCLevel and loads the play scene with the workshop ID as
    /// customID.
    /// </summary>
    public static void PlayUGCLevel(JALVIRIOSteamUGC.UGCInstalled level)
    {
        LevelEditor.TestingLevel = false;
        LevelEditor.LevelFileToPlay = level.levelFile;
        byte levelVersion;
        LevelEditor.LoadingLevelName = LevelEditor.GetLevelNameFromFile(LevelEditor.LevelFileToPlay, out levelVersion);
        LevelEditor.LoadingLevelName = level.title; // Workshop title takes priority
        if (levelVersion <= 0 || levelVersion > 3)
        {
            Debug.LogError("Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of "
                + "Paint the Town Red" + ".\nCurrent Editor Version: " + 3 + ", Level Editor Version: " + levelVersion);
        }
        else
        {
            if (LevelEditor.LevelFileToPlay != null)
            {
                Debug.Log("Setting level as played: " + level.title);
                JALVIRIOSteamUGC.SetLevelAsPlayed(level.publishedFileId.m_PublishedFileId);
                JALVIRIOSteamUGC.StartPlaytimeTracking(level.publishedFileId);
                PlayedUGCLevels.Add(level.publishedFileId.m_PublishedFileId);
                LastPlayedUGCLevel = level;

                LoadLevel("LevelEditorPlay", false, -1, level.publishedFileId.m_PublishedFileId);
            }
            else
            {
                Debug.LogError("Could not find subscribed level file");
            }
        }
    }

    /// <summary>
    /// Each load first clears death, win, arena and timer state, unpauses, resets time scale and
    /// the default surface type, then forces a collection and unused-asset unload. The loading
    /// screen shows the editor level name for workshop play, otherwise levelName.
    /// </summary>
    public static void LoadLevel(string levelName, bool force = false, int arenaID = -1, ulong customID = 0)
    {
        EntityManager.EveryoneIsAngry = false;
        LevelTime = 0;
        LevelTimeInCombat = 0;
        IsDead = false;
        HasWon = false;
        ArenaEnd = false;
        IsArena = false;
        IsUGC = false;
        UnPause();

        LevelSetup.DefaultSurfaceType = SoundSurface.SurfaceType.Default;

        TimeScaleManager.DesiredTimeScale = 1;

        if (PaintTheTownRed.DisplayLoadingScreenForLevel(levelName))
        {
            LoadingScreen.Show();
            if (levelName == "LevelEditorPlay")
            {
                LoadingScreen.PreLoad(PaintTheTownRed.LevelNameForDisplay(LevelEditor.LoadingLevelName, false, arenaID, 0));
            }
            else
            {
                LoadingScreen.PreLoad(PaintTheTownRed.LevelNameForDisplay(levelName, false, arenaID, 0));
            }
        }

        GC.Collect();
        Resources.UnloadUnusedAssets();
        Canvas.ForceUpdateCanvases();
        Debug.Log("Attempt to load level " + levelName);
        CheatsManager.ResetToDefaults();

        if (NetworkManager.IsSinglePlayer)
        {
            // Single player loads directly, starting at position 0.
            PlayerStartPositions.StartPositionIndex = 0;
            LoadedNewLevel = true;
            SceneManager.LoadScene(levelName);
        }
        else if (NetworkManager.IsMultiplayerAndHost)
        {
            // The host closes the session to joiners, shares session info and readies net objects
            // before the load. With force it loads locally at once; otherwise NetSceneManager
            // drives the load, and an arena level with no arenaID gets the index of
            // Arena.CurrentChallenge.
            NetworkManager.Instance.SetGameToBeUnjoinable();
            NetworkManager.SendSessionInfo();
            NetObjectManager.PrepareForNewLevelLoad();

            // Set up connectedPlayers array so that playerID matches array index.
            // Due to disconnects and re-joins, this is not necessarily already the case.
            NetworkManager.SetupConstantPlayerIDArray();

            if (force)
            {
                LoadedNewLevel = true;
                SceneManager.LoadScene(levelName);
            }
            else
            {
                if (PaintTheTownRed.IsArena(levelName) && arenaID < 0)
                {
                    arenaID = GetChallengeIndex(Arena.CurrentChallenge);
                }
                NetSceneManager.Instance.LoadLevel(levelName, arenaID, customID);
            }
        }
        else
        {

            // A client readies net objects and aligns player IDs too, then resolves any custom
            // level: customID equal to NetSceneManager.WaitingForLevelDownload picks the
            // just-downloaded level, any other nonzero ID looks up an installed one. A missing
            // level, missing file or version outside 1 to 3 disconnects, yet the LoadScene call
            // below still runs with levelName.
            NetObjectManager.PrepareForNewLevelLoad();

            // Set up connectedPlayers array so that playerID matches array index.
            // Due to disconnects and re-joins, this is not necessarily already the case.
            NetworkManager.SetupConstantPlayerIDArray();
            LoadedNewLevel = true;
            if (customID > 0)
            {
                levelName = "LevelEditorPlay";
                JALVIRIOSteamUGC.UGCInstalled level = null;
                if(customID == NetSceneManager.WaitingForLevelDownload)
                {
                    level = JALVIRIOSteamUGC.DownloadedLevel;
                }
                else
                {
                    level = JALVIRIOSteamUGC.GetUGCInstalled(new PublishedFileId_t(customID));
                }
                if (level != null)
                {
                    LevelEditor.TestingLevel = false;
                    LevelEditor.LevelFileToPlay = level.levelFile;
                    byte levelVersion;
                    LevelEditor.LoadingLevelName = LevelEditor.GetLevelNameFromFile(LevelEditor.LevelFileToPlay, out levelVersion);
                    LevelEditor.LoadingLevelName = level.title; // Workshop title takes priority
                    if (levelVersion <= 0 || levelVersion > 3)
                    {
                        Debug.LogError("Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of "
                            + "Paint the Town Red" + ".\nCurrent Editor Version: " + 3 + ", Level Editor Version: " + levelVersion);
                        NetworkManager.Instance.Disconnect();
                    }
                    else
                    {
                        if (LevelEditor.LevelFileToPlay != null)
                        {
                            Debug.Log("Setting level as played: " + level.title);

                            JALVIRIOSteamUGC.SetLevelAsPlayed(level.publishedFileId.m_PublishedFileId);
                            PlayedUGCLevels.Add(level.publishedFileId.m_PublishedFileId);
                        }
                        else
                        {
                            Debug.LogError("Could not find subscribed level file");
                            NetworkManager.Instance.Disconnect();
                        }
                    }
                }
                else
                {
                    Debug.LogError("Could not find level file");
                    NetworkManager.Instance.Disconnect();
                }
            }
            SceneManager.LoadScene(levelName);
        }
    }

    public static void RestartLevel()
    {
        // Reloads LastGameLevel, which holds the last non-menu level; LoadLevel then repeats this
        // state clearing.
        Debug.Log("Attempt to restart level " + LastGameLevel);
        EntityManager.EveryoneIsAngry = false;
        LevelTime = 0;
        LevelTimeInCombat = 0;
        IsDead = false;
        HasWon = false;
        ArenaEnd = false;
        IsArena = false;
        IsUGC = false;
        UnPause();

        TimeScaleManager.DesiredTimeScale = 1;

        LoadLevel(LastGameLevel);
    }

    public static void LoadMenu(bool disconnect = true)
    {
        // Does nothing while UnPause refuses, when a GIF is being created, or when the menu scene
        // is already active. Otherwise it disconnects only if asked, stops playtime tracking,
        // loads the menu and cancels any pending network load or download wait. Setting the flags
        // after LoadScene still works because Unity finishes that load on the next frame.
        if (UnPause())
        {
            if (SceneManager.GetActiveScene().name != LevelMenu)
            {
                Debug.Log("LoadMenu");
                if (disconnect && NetworkManager.IsMultiplayer)
                {
                    NetworkManager.Instance.Disconnect();
                }
                if (SteamManager.Initialized)
                {
                    JALVIRIOSteamUGC.StopAllPlaytimeTracking();
                }
                SceneManager.LoadScene(LevelMenu);
                IsDead = false;
                InMenu = true;
                HasWon = false;
                ArenaEnd = false;
                IsArena = false;
                IsUGC = false;
                NetSceneManager.WaitingForLevelDownload = 0;
                NetSceneManager.Instance.CancelLoadLevel();
                TimeScaleManager.DesiredTimeScale = 1;
            }
        }
    }

    public static void LoadLevelEditor()
    {
        // Same guards as LoadMenu but for the editor scene, and it disconnects from multiplayer
        // unconditionally; InMenu keeps gameplay timers and controls off in the editor.
        if (UnPause())
        {
            if (SceneManager.GetActiveScene().name != "LevelEditor")
            {
                Debug.Log("Load Level Editor");
                if (NetworkManager.IsMultiplayer)
                {
                    NetworkManager.Instance.Disconnect();
                }
                SceneManager.LoadScene("LevelEditor");
                IsDead = false;
                InMenu = true;
                HasWon = false;
                ArenaEnd = false;
                IsArena = false;
                IsUGC = false;
                TimeScaleManager.DesiredTimeScale = 1;
            }
        }
    }

    public static void Pause()
    {
        // Greys the screen, turns off grain and shows the dead text; time is frozen only outside
        // multiplayer, where other players keep playing.
        Paused = true;
        if (Instance && Instance.grayscale)
        {
            Instance.grayscale.enabled = true;
        }
        if(Instance && Instance.scionPostEffects)
        {
            Instance.scionPostEffects.grain = false;
        }

        EntityManager.ShowDeadText();

        if (!NetworkManager.IsMultiplayer)
        {
            TimeScaleManager.SetTimeScale(0);
        }

        EnableGameMenu();
    }

    public static bool UnPause()
    {
        // Returns false and changes nothing while a GIF is being created, which callers use as a
        // veto. Otherwise grain follows the noise quality option, and a living raging player
        // resumes at 0.2 time scale, a sniping one at 0.1 (1 in multiplayer; NoSlowMo falls
        // through to normal). Only the normal branch hands control back to gameplay; with no main
        // player or a dead one menu controls stay on.
        if(GifEncode.CreatingGif)
        {
            return false;
        }
        Paused = false;
        PausedFromOverlay = false;
        if (Instance && Instance.grayscale)
        {
            Instance.grayscale.enabled = false;
        }
        if (Instance && Instance.scionPostEffects)
        {
            Instance.scionPostEffects.grain = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Noise) != (int)GraphicsManager.QualityLevels.Off;
        }
        EntityManager.HideDeadText();

        if (EntityManager.MainPlayer && !EntityManager.MainPlayer.IsDead())
        {
            if (EntityManager.MainPlayer.raging && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
            {
                TimeScaleManager.SetTimeScale(NetworkManager.IsMultiplayer ? 1 : .2f);
            }
            else if (EntityManager.MainPlayer.sniping && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
            {
                TimeScaleManager.SetTimeScale(NetworkManager.IsMultiplayer ? 1 : .1f);
            }
            else
            {
                TimeScaleManager.SetTimeScale(1);
                DisableGameMenu();
            }
        }
        else
        {
            TimeScaleManager.SetTimeScale(1);
            EnableGameMenu();
        }

        return true;
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus forces the cursor visible; regaining it returns visibility to the usual
        // rules.
        SetCursorAppropriate(!focusStatus);
    }

    void SetCursorAppropriate(bool overrideShowCursor = false)
    {
        // The cursor is freed and shown only when no controller is in use and play is halted by
        // pause, a menu, local death, a win or the arena end, with ConfineCursor keeping it in the
        // window. During play it is locked and hidden, or confined for the radial menu.
        bool lockCursor = !InputSystem.ControllerFocused && (Paused || InMenu || IsDead || HasWon || ArenaEnd);
        if (lockCursor)
        {
            Cursor.lockState = InputSystem.ConfineCursor ? CursorLockMode.Confined : CursorLockMode.None;
        }
        else if (!lockCursor)
        {
            if (UsingRadialMenu)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }

        if (overrideShowCursor)
        {
            Cursor.visible = true;
        }
        else
        {
            Cursor.visible = lockCursor;
        }
    }

    public static void Quit()
    {
        // Stats are stored first; the helper thread kills the process if it is still running 1.5
        // seconds after quitting was requested.
        StatsManager.StoreStats(true); // Ensure all key progress is stored

        Thread forceQuitThread = new Thread(ForceQuitThread);
        forceQuitThread.Start();

        Application.Quit();
    }

    static void ForceQuitThread()
    {
        System.Threading.Thread.Sleep(1500);
        Process.GetCurrentProcess().Kill();
    }

    public static string GetUsername()
    {
        // Without Steam the fixed placeholder constants are returned instead of the persona name
        // or Steam ID.
        string username = NonSteamName;
        if (SteamManager.Initialized)
        {
            username = Steamworks.SteamFriends.GetPersonaName();
        }
        return username;
    }

    public static string GetUserID()
    {
        string id = NonSteamID;
        if (SteamManager.Initialized)
        {
            id = Steamworks.SteamUser.GetSteamID().ToString();
        }
        return id;
    }

    public static bool IsUserAuthorized()
    {
        return SteamManager.Initialized;
    }

    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ControlsHelpSettingsChanged(string settingName, object oldValue, object newValue)
    {
        ControlsHelp.ShowControlsHelp = ((int)newValue == (int)ControlsHelp.ShowControlsHelpSetting.On);
    }

    public static void OpenURL(string url)
    {
        // Null or empty URLs are ignored. With Steam running outside the editor the page opens in
        // the Steam overlay; otherwise the operating system shell opens it.
        if (!string.IsNullOrEmpty(url))
        {
            UnityEngine.Debug.Log("Open URL: " + url);
            if (SteamManager.Initialized && !Application.isEditor)
            {
                Steamworks.SteamFriends.ActivateGameOverlayToWebPage(url);
            }
            else
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(url);
                startInfo.UseShellExecute = true;
                process.StartInfo = startInfo;
                process.Start();
            }
        }
    }

    public static bool HasPlayedUGCLevel(ulong levelId)
    {
        return PlayedUGCLevels.IndexOf(levelId) >= 0;
    }

    public static float GetPersonalBestTimeForChallenge(Arena.Challenge challenge)
    {
        float time = -1;
        // An unknown challenge also maps to index 0 through GetChallengeIndex, so it reads the
        // first challenge's stat.
        int arrayIndex = GetChallengeIndex(challenge);
        // Challenge stats must start at 1
        int challengeStatNumber = arrayIndex + 1;

        time = Stats.GetTimeStatForChallenge(challengeStatNumber);

        return time;
    }

    public static Arena.Challenge GetChallenge(int challengeIndex)
    {
        // Returns null for a negative or too-large index or when no instance exists.
        if (Instance && challengeIndex >= 0 && challengeIndex < Instance.arenaChallenges.Length)
        {
            return Instance.arenaChallenges[challengeIndex].challenge;
        }
        else
        {
            return null;
        }
    }

    public static int GetChallengeIndex(Arena.Challenge challenge)
    {
        int index = 0;
        if (Instance != null)
        {
            for (int i = 0, count = Instance.arenaChallenges.Length; i < count; ++i)
            {
                // The object casts make this a plain reference match, bypassing any overloaded
                // equality. The result stays 0 when nothing matches or Instance is null, the same
                // as a match on the first entry.
                if ((object)Instance.arenaChallenges[i].challenge == (object)challenge)
                {
                    index = i;
                    break;
                }
            }
        }
        else
        {
            UnityEngine.Debug.LogError("Null GameManager instance in GetChallengeIndex");
        }
        return index;
    }

    public static int NumChallenges()
    {
        int count = 0;
        if (Instance != null)
        {
            count = Instance.arenaChallenges.Length;
        }
        return count;
    }


    void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // m_bActive nonzero means the overlay opened. It pauses only during live play and sets
        // PausedFromOverlay, so closing the overlay unpauses only a pause it caused, not one the
        // player opened.
        if (pCallback.m_bActive != 0)
        {
            if (!Paused && !InMenu && !IsDead && !HasWon && !ArenaEnd)
            {
                PausedFromOverlay = true;
                Pause();
            }
        }
        else
        {
            if (PausedFromOverlay && !InMenu && !IsDead && !HasWon && !ArenaEnd && Paused)
            {
                UnPause();
            }
        }
    }

    void SubscribedLevelsChanged()
    {
        // Builds the subscribed level list with " | " after each entry and logs it, then
        // deregisters, so later changes are not logged.
        string levelListChanged = "Subscribed to levels: ";
        for (int i = 0; i < JALVIRIOSteamUGC.SubscribedLevels.Length; ++i)
        {
            levelListChanged += JALVIRIOSteamUGC.SubscribedLevels[i] + " | ";
        }
        UnityEngine.Debug.Log(levelListChanged);

        // It only needs to send one of these warnings
        JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(SubscribedLevelsChanged);
    }
}
