// The objects the level editor and user-level scenes would hold, built with the plainest values (scenes hold no content here).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// Tests of the level editor and of user levels: the editor's and the Workshop's static state starts empty, and the
// errors and exceptions the game logs are collected.
public abstract class UserLevelTest : GameTest
{
	/// <summary>
	/// The file the opener appends to; each test points it into its own data folder.
	/// </summary>
	readonly string openedUrls;

	// Without Steam, GameManager.OpenURL hands the address to the desktop's opener (xdg-open); a stand-in opener early on
	// the PATH writes the addresses to a file instead of starting a browser.
	static UserLevelTest()
	{
		// On Windows no opener is installed, so OpenedUrls finds no file and returns an empty list
		// after its full wait.
		if (OperatingSystem.IsWindows())
		{
			return;
		}
		string folder = Path.Combine(Path.GetTempPath(), "pttr-tests", "opener");
		Directory.CreateDirectory(folder);
		string opener = Path.Combine(folder, "xdg-open");
		// The script appends its first argument as one line to the file named by PTTR_OPENED_URLS.
		// It reads the variable each time it runs, so each test's constructor can redirect it.
		File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> \"$PTTR_OPENED_URLS\"\n");
		// A PATH lookup only runs files with the execute bit.
		File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		// Put first on the PATH so it is found before any system xdg-open. The static constructor
		// runs once per process, so the folder is prepended only once.
		Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
	}

	// The addresses opened so far (the opener runs on its own, so this waits a little for the expected count).
	protected string[] OpenedUrls(int expected)
	{
		// 100 tries of 20 ms wait up to about 2 s. After that it returns whatever is there,
		// possibly fewer than expected, so the caller's assert shows the shortfall.
		for (int tries = 0; tries < 100; ++tries)
		{
			// No file yet means nothing has been opened.
			string[] urls = File.Exists(openedUrls) ? File.ReadAllLines(openedUrls) : new string[0];
			if (urls.Length >= expected)
			{
				return urls;
			}
			System.Threading.Thread.Sleep(20);
		}
		return File.Exists(openedUrls) ? File.ReadAllLines(openedUrls) : new string[0];
	}

	// Boots to the main menu; Steam not running is the one error the boot logs.
	protected void StartGame()
	{
		GameScenes.StartGame();
		// Only this message is dropped; any other error from the boot stays and fails the test.
		errors.RemoveAll(e => e.StartsWith("[Steamworks.NET] SteamAPI_Init() failed."));
	}

	/// <summary>
	/// This static state outlives a test. Every field is reset so one test's editor, level lists or
	/// callback cannot reach the next.
	/// </summary>
	protected UserLevelTest()
	{
		LevelEditor.Instance = null;
		LevelEditorPlay.Instance = null;
		LevelEditor.AutoLoadFile = null;
		LevelEditor.AutoSetLevelSimpleName = null;
		LevelEditor.LevelFileToPlay = string.Empty;
		LevelEditor.CurrentLevelFile = string.Empty;
		LevelEditor.CurrentLevelSimpleName = "NewLevel";
		LevelEditor.TestingLevel = false;
		LevelEditor.TestingWithCheats = false;
		LevelEditor.CurrentMainMode = LevelEditor.EditMode.Rooms;
		LevelEditor.CurrentSubMode = LevelEditor.SubMode.EditRooms;
		LevelEditor.CurrentNameUniqueness = LevelEditor.NameCheckResult.Checking;
		LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.NotUploading;
		LevelEditor.SuccessfulLevelPlays.Clear();
		LevelEditor.UploadedLevels.Clear();
		JALVIRIOSteamUGC.InstalledLevels.Clear();
		JALVIRIOSteamUGC.FavouritedLevels.Clear();
		JALVIRIOSteamUGC.CreatedLevels.Clear();
		JALVIRIOSteamUGC.CreatedLevelNames.Clear();
		JALVIRIOSteamUGC.SubscribedLevelsChangedCallback = null;
		GameManager.PlayedUGCLevels.Clear();
		// Set per test, after the resets; the opener reads it when it runs, not when it was
		// written.
		openedUrls = Path.Combine(dataPath, "opened-urls.txt");
		Environment.SetEnvironmentVariable("PTTR_OPENED_URLS", openedUrls);
		CollectErrors();
	}
}

/// <summary>
/// Each object is built inactive and activated only after its fields are set, so its Awake and
/// OnEnable see the references.
/// </summary>
static class LevelScenes
{
	// A component on an inactive object of its own, its engine fields filled; the caller sets the rest and activates it.
	static T Add<T>(string name) where T : Component
	{
		GameObject holder = new GameObject(name);
		// Inactive so that T's Awake and OnEnable wait until the caller has filled it in.
		holder.SetActive(false);
		// UI components need a RectTransform, so it replaces the plain Transform before T is
		// added.
		holder.AddComponent<RectTransform>();
		// Buttons, toggles and other Selectables get an Image as their graphic.
		if (typeof(Selectable).IsAssignableFrom(typeof(T)))
		{
			holder.AddComponent<Image>();
		}
		T component = holder.AddComponent<T>();
		CoopScenes.Fill(component, false);
		return component;
	}

	/// <summary>
	/// For parts that need nothing set beyond what Add fills.
	/// </summary>
	static T Active<T>(string name) where T : Component
	{
		T component = Add<T>(name);
		component.gameObject.SetActive(true);
		return component;
	}

	// An object standing for a prefab: instantiated by the game, never used itself.
	static GameObject Prefab<T>(string name) where T : Component
	{
		// Active so that instances made from it start active.
		T component = Add<T>(name);
		component.gameObject.SetActive(true);
		return component.gameObject;
	}

	// The level editor: LevelEditor and LevelEditorUI on one object, with the catalogues, cameras and gizmos it uses.
	public static LevelEditor CreateLevelEditor()
	{
		RTEditor.EditorObjectSelection selection = new GameObject("EditorObjectSelection").AddComponent<RTEditor.EditorObjectSelection>();
		new GameObject("EditorGizmoSystem").AddComponent<RTEditor.EditorGizmoSystem>();

		// The camera rig looks straight down on the floor plan from above.
		IsoCamera iso = Add<IsoCamera>("IsoCamera");
		// 30 units above the origin, pitched 90°, so the view axis is straight down (-y).
		iso.transform.position = new Vector3(0f, 30f, 0f);
		iso.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		GameObject camera = new GameObject("Camera");
		camera.transform.SetParent(iso.transform, false);
		iso.isoCamera = camera.AddComponent<Camera>();
		camera.AddComponent<DrawLines>();
		// The plane at floor height (y = 0) the camera finds floor points on; world rays skip it.
		GameObject zeroPlane = new GameObject("ZeroPlane");
		zeroPlane.layer = LayerMask.NameToLayer("Ignore Raycast");
		BoxCollider plane = zeroPlane.AddComponent<BoxCollider>();
		// Flat box centred on the origin; floor points with x and z between -500 and 500 land on
		// it.
		plane.size = new Vector3(1000f, 0f, 1000f);
		iso.zeroPlane = plane;
		// Activated only once isoCamera and zeroPlane are set.
		iso.gameObject.SetActive(true);

		LevelEditorMusic music = Add<LevelEditorMusic>("Music");
		// names and clips run in parallel, two entries each, and the clips stay null.
		music.names = new[] { "None", "Track" };
		music.clips = new AudioClip[2];
		LevelEditorProps props = Add<LevelEditorProps>("Props");
		LevelEditorWeapons weapons = Add<LevelEditorWeapons>("Weapons");
		weapons.proxies = new[] { Prefab<LevelEditorProxy>("WeaponProxy") };
		LevelEditorCharacters characters = Add<LevelEditorCharacters>("Characters");
		LevelEditorDoors doors = Add<LevelEditorDoors>("Doors");
		// all, proxies and icons are parallel: slot 0 is the single door, slot 1 the double,
		// matching the two index lists.
		doors.all = new[] { new GameObject("SingleDoor"), new GameObject("DoubleDoor") };
		doors.proxies = new[] { new GameObject("SingleDoorProxy"), new GameObject("DoubleDoorProxy") };
		doors.icons = new[] { new Texture2D(2, 2), new Texture2D(2, 2) };
		doors.indicesSingleDoors = new[] { 0 };
		doors.indicesDoubleDoors = new[] { 1 };
		EntityManager entityManager = GameScenes.CreateEntityManager();
		LevelEditorPaintMaterials paint = Add<LevelEditorPaintMaterials>("PaintMaterials");
		paint.all = new[] { new Material(Shader.Find("Standard")) };

		GameObject editorObject = new GameObject("LevelEditor");
		// LevelEditor and LevelEditorUI share this object, so both wake together once everything
		// below is set.
		editorObject.SetActive(false);
		LevelEditor editor = editorObject.AddComponent<LevelEditor>();
		LevelEditorUI ui = editorObject.AddComponent<LevelEditorUI>();
		CoopScenes.Fill(editor, false);
		CoopScenes.Fill(ui, false);
		editor.isoCamera = iso;
		editor.editorObjectSelection = selection;
		editor.gizmosEditorCamera = new GameObject("GizmosCamera").AddComponent<RTEditor.EditorCamera>();
		editor.rotationGizmo = new GameObject("RotationGizmo").AddComponent<RTEditor.RotationGizmo>();
		editor.translationGizmo = new GameObject("TranslationGizmo").AddComponent<RTEditor.TranslationGizmo>();
		editor.music = music;
		editor.props = props;
		editor.weapons = weapons;
		editor.characters = characters;
		editor.paintMaterials = paint;
		editor.doors = doors;
		// Six slots named Faction1 to Faction6, so names are one above the index.
		editor.factionObjects = new GameObject[6];
		for (int i = 0; i < editor.factionObjects.Length; ++i)
		{
			editor.factionObjects[i] = new GameObject("Faction" + (i + 1));
		}
		editor.entityManager = entityManager;
		characters.enemyTypes = new[] { new LevelEditorCharacters.EnemyType { name = "Thug" } };
		characters.humanProxy = Prefab<LevelEditorCharacter>("HumanProxy");
		// The human proxy carries both a LevelEditorCharacter and a LevelEditorProxy.
		characters.humanProxy.AddComponent<LevelEditorProxy>();
		LevelEditorCharacter proxyCharacter = characters.humanProxy.GetComponent<LevelEditorCharacter>();
		proxyCharacter.scaleTransform = proxyCharacter.transform;
		proxyCharacter.spineMeshFilter = proxyCharacter.gameObject.AddComponent<MeshFilter>();
		editor.roomPlacer = Add<LevelEditorRoomPlacer>("RoomPlacer");
		// The room placer is awake before the editor is.
		editor.roomPlacer.gameObject.SetActive(true);
		editor.wallCornerSelectorPrefab = Prefab<WallCornerSelector>("WallCornerSelector");
		editor.wallCenterSelectorPrefab = Prefab<WallCenterSelector>("WallCenterSelector");
		// Four door types, in this order.
		ui.roomProperties.doorTypes.AddOptions(new List<string> { "Open", "Single Door", "Double Door", "Wall" });
		ui.uploadingOverlayPanel = Add<LevelEditorUploadingUI>("UploadingPanel").gameObject;
		ui.selectorWindow = Add<LevelEditorSelector>("Selector");
		GameObject item = new GameObject("PanelItem");
		item.AddComponent<RectTransform>();
		item.transform.SetParent(ui.selectorWindow.scrollContent);
		// The template's object is the item made above, under the selector's scroll content.
		ui.selectorWindow.panelItemTemplate.gameObject = item;
		ui.selectorWindow.panelItemTemplate.image = item.AddComponent<RawImage>();
		ui.selectorWindow.panelItemTemplate.toggle = item.AddComponent<Toggle>();
		ui.selectorWindow.panelItemTemplate.toggle.targetGraphic = ui.selectorWindow.panelItemTemplate.image;
		// Activated only after its item template is complete.
		ui.selectorWindow.gameObject.SetActive(true);
		ui.loadUI = Add<LevelEditorLoadUI>("LoadUI");
		// Last, so the editor and its UI wake with every reference in place.
		editorObject.SetActive(true);
		return editor;
	}

	// The editor's save menu.
	public static LevelEditorSaveUI CreateSaveMenu()
	{
		LevelEditorSaveUI save = Add<LevelEditorSaveUI>("SaveMenu");
		save.overwriteButton = Active<JALVIRIOButton>("Overwrite");
		save.saveButton = Active<JALVIRIOButton>("Save");
		// The save button's FinalMenuStandardButton sits on the same object as its JALVIRIOButton.
		save.saveButtonFM = save.saveButton.gameObject.AddComponent<FinalMenuStandardButton>();
		save.gameObject.SetActive(true);
		return save;
	}

	// From the main menu into the level editor, as its LevelEditor button does; builds the editor scene.
	public static LevelEditor OpenLevelEditorFromMenu()
	{
		// The load needs an entity manager and a loading screen to exist.
		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		GameManager.LoadLevel("LevelEditor", false, -1, 0ul);
		// Lets the load take effect before the editor is built, so its objects belong to the
		// LevelEditor scene. The second step runs the editor's first frame.
		Host.Step();
		LevelEditor editor = CreateLevelEditor();
		Host.Step();
		return editor;
	}

	// The scene a user level is played in: LevelEditorPlay with the catalogues it rebuilds from, and what every played
	// level holds (managers reset, level progression, music, pathfinding, the player).
	public static LevelEditorPlay CreateLevelEditorPlay()
	{
		new GameObject("AddMissingManagers").AddComponent<AddMissingManagers>();
		GameScenes.CreateEntityManager();
		Active<LevelProgression>("LevelProgression");
		LevelMusic levelMusic = Add<LevelMusic>("LevelMusic");
		GameObject musicSource = new GameObject("MusicSource");
		musicSource.AddComponent<AudioSource>();
		levelMusic.musicSources = new[] { musicSource.AddComponent<JALVIRIOSoundSource>() };
		levelMusic.gameObject.SetActive(true);
		Active<Level>("Level");
		Active<ScenePathfindingSettings>("PathfindingSettings");
		AstarPath astar = Add<AstarPath>("AstarPath");
		astar.graphs = new Pathfinding.NavGraph[] { new Pathfinding.RecastGraph() };
		Pathfinding.TileHandlerHelper tiles = astar.gameObject.AddComponent<Pathfinding.TileHandlerHelper>();
		// Turned off before the object is activated, so it never runs.
		tiles.enabled = false;
		astar.gameObject.SetActive(true);
		BrawlScenes.CreatePlayer();

		LevelEditorPlay play = Add<LevelEditorPlay>("LevelEditorPlay");
		// Four start positions, PlayerPosition0 to PlayerPosition3.
		play.playerPositions = new Transform[4];
		for (int i = 0; i < play.playerPositions.Length; ++i)
		{
			play.playerPositions[i] = new GameObject("PlayerPosition" + i).transform;
		}
		play.paintMaterials = Add<LevelEditorPaintMaterials>("PaintMaterials");
		play.paintMaterials.all = new[] { new Material(Shader.Find("Standard")) };
		play.weapons = Add<LevelEditorWeapons>("Weapons");
		play.props = Add<LevelEditorProps>("Props");
		play.characters = Add<LevelEditorCharacters>("Characters");
		play.characters.enemyTypes = new[] { new LevelEditorCharacters.EnemyType { name = "Thug" } };
		play.doors = Add<LevelEditorDoors>("Doors");
		play.music = Add<LevelEditorMusic>("Music");
		play.music.names = new[] { "None", "Track" };
		// Unlike the editor's music, both clips exist here, parallel to the two names.
		play.music.clips = new[] { new AudioClip(), new AudioClip() };
		play.endZoneMaterial = new Material(Shader.Find("Standard"));
		// Activated last, after every catalogue it reads is set.
		play.gameObject.SetActive(true);
		return play;
	}

	// A level's thumbnail in the user levels menu (the prefab FinalMenuUGCLevels lists levels with).
	public static MenuElementUGCLevel CreateLevelThumbnail()
	{
		MenuElementUGCLevel thumbnail = Add<MenuElementUGCLevel>("LevelThumbnail");
		thumbnail.gameObject.AddComponent<CanvasGroup>();
		thumbnail.playButton = Active<JALVIRIOButton>("Play");
		// Each of the three gets an Image and a SetColourIfHovered that tints that same Image.
		foreach (GameObject button in new[] { thumbnail.favourite, thumbnail.thumbsUp, thumbnail.thumbsDown })
		{
			button.AddComponent<Image>();
			button.AddComponent<SetColourIfHovered>().graphic = button.GetComponent<Image>();
		}
		// worldPositionStays false keeps the button's local layout under the thumbnail.
		thumbnail.playButton.transform.SetParent(thumbnail.transform, false);
		thumbnail.gameObject.SetActive(true);
		return thumbnail;
	}

	// A menu scroller (a button with a list of labels and arrows).
	public static FinalMenuScrollerButton CreateScroller(string name, params string[] labels)
	{
		FinalMenuScrollerButton scroller = Add<FinalMenuScrollerButton>(name);
		scroller.gameObject.AddComponent<JALVIRIOButton>();
		scroller.labels = labels;
		scroller.gameObject.SetActive(true);
		return scroller;
	}

	// The editor's upload panel.
	public static LevelEditorUploadUI CreateUploadMenu()
	{
		LevelEditorUploadUI upload = Add<LevelEditorUploadUI>("UploadMenu");
		upload.uploadButton = Active<JALVIRIOButton>("Upload");
		upload.updateButton = Active<JALVIRIOButton>("Update");
		// A level scroller with the single label "-".
		upload.scrollerLevel = CreateScroller("Levels", "-");
		upload.scrollerPreview = CreateScroller("Preview", "New preview", "Keep preview");
		upload.noScreenshotTexture = new Texture2D(2, 2);
		upload.gameObject.SetActive(true);
		return upload;
	}

	// The user levels menu: the subscribed and favourite panels and the sort scroller.
	public static FinalMenuUGCLevels CreateUserLevelsMenu()
	{
		FinalMenuUGCLevels menu = Add<FinalMenuUGCLevels>("UserLevels");
		menu.panelSubscribed = new GameObject("Subscribed").AddComponent<RectTransform>();
		menu.panelFavourites = new GameObject("Favourites").AddComponent<RectTransform>();
		menu.panelFavourites.gameObject.AddComponent<FinalMenuSelectElement>();
		// Label order is index order: 0 is Newest, 3 is Created.
		menu.scrollerSort = CreateScroller("Sort", "Newest", "Rating", "Unplayed", "Created");
		// The thumbnail made here serves as the prefab and lives in the scene itself.
		menu.levelThumbPrefab = CreateLevelThumbnail().gameObject;
		menu.gameObject.SetActive(true);
		return menu;
	}
}
