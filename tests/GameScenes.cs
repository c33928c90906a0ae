// The objects the game's scenes would hold for the main menu, a played level and the arena, built in code with the
// plainest values (scenes hold no content here), and the game's static state a new run starts with.
using System;
using System.Collections.Generic;
using TNet;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class PlayTest : GameTest, IDisposable
{
	protected PlayTest()
	{
		// The state is reset before errors are collected, then reset again in Dispose.
		FreshRun();
		CollectErrors(true);
	}

	// The next test starts from a fresh run's state too.
	public new void Dispose()
	{
		base.Dispose();
		// Reset after the test as well, so the next test starts clean even if it is not a
		// PlayTest.
		FreshRun();
	}

	// The game's static state as a new run starts with it.
	static void FreshRun()
	{
		GameManager.InMenu = false;
		GameManager.Paused = false;
		GameManager.IsDead = false;
		GameManager.HasWon = false;
		GameManager.IsArena = false;
		GameManager.IsUGC = false;
		GameManager.ArenaEnd = false;
		GameManager.LastGameLevel = string.Empty;
		GameManager.LoadedNewLevel = false;
		EntityManager.EveryoneIsAngry = false;
		CharacterManager.EnemiesKilled = 0;
		DifficultyManager.SetMode(false);
		LevelModifiers.ActiveModifiers.Clear();
		// No modifier bits set.
		LevelModifiers.ModifiersBitmask = 0ul;
		CheatsManager.ResetToDefaults();
		TimeScaleManager.SetTimeScale(1f);
	}
}

static class GameScenes
{
	// Boots the game as the start does (its first scene, then frames) until the main menu scene is up.
	public static void StartGame()
	{
		Boot.CreateFirstScene();
		// At most 3600 frames. If the menu scene is never reached, it returns without failing.
		for (int frames = 0; SceneManager.GetActiveScene().name != Boot.MainMenuScene && frames < 3600; ++frames)
		{
			Host.Step();
		}
	}

	// From the main menu scene into a level, as the menu's play buttons do (the menu scene holds the managers object,
	// and the loading screen is shown while the level loads).
	public static void LoadFromMenu(string level)
	{
		StartGame();
		// The managers object and the loading screen must be in the menu scene before LoadLevel
		// leaves it.
		CreateEntityManager();
		CreateLoadingScreen();
		GameManager.LoadLevel(level);
		Host.Step();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	// A child with a RectTransform, as UI objects have.
	public static GameObject UIChild(GameObject parent, string name)
	{
		GameObject child = Child(parent, name);
		child.AddComponent<RectTransform>();
		return child;
	}

	// A menu button: the button and the element that labels it.
	public static FinalMenuStandardButton Button(GameObject parent, string name)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<RectTransform>();
		button.AddComponent<JALVIRIOButton>();
		return button.AddComponent<FinalMenuStandardButton>();
	}

	// A UI panel: a CanvasGroup with the FinalMenuTransition the menus fade it with.
	public static CanvasGroup Panel(string name)
	{
		GameObject panel = new GameObject(name);
		panel.AddComponent<RectTransform>();
		panel.AddComponent<FinalMenuTransition>();
		return panel.AddComponent<CanvasGroup>();
	}

	// The main menu scene: FinalMenu and the hub with its panels.
	public static FinalMenuMainMenu CreateMainMenu()
	{
		CreateEntityManager();
		new GameObject("FinalMenu").AddComponent<FinalMenu>();
		GameObject hub = new GameObject("MainMenu");
		// Kept inactive while its fields are set, so its components start with them filled.
		hub.SetActive(false);
		hub.AddComponent<FinalMenuTransition>();
		FinalMenuMainMenu menu = hub.AddComponent<FinalMenuMainMenu>();
		menu.childGroups = new[] { Panel("Buttons") };
		menu.scenariosSoloGroup = Panel("ScenariosSolo");
		menu.arenaSoloGroup = Panel("ArenaSolo");
		menu.coopGroup = Panel("Coop");
		menu.optionsGroup = Panel("Options");
		menu.userLevelsGroup = Panel("UserLevels");
		menu.creditsGroup = Panel("Credits");
		menu.beneathGroup = Panel("Beneath");
		// The same groups as the fields above, in one list.
		menu.sectionGroups = new[] { menu.scenariosSoloGroup, menu.arenaSoloGroup, menu.coopGroup, menu.optionsGroup, menu.userLevelsGroup, menu.creditsGroup, menu.beneathGroup };
		hub.SetActive(true);
		return menu;
	}

	// The managers object of the menu and of every level.
	public static EntityManager CreateEntityManager()
	{
		GameObject holder = new GameObject("EntityManager");
		// Inactive until every field below is set.
		holder.SetActive(false);
		EntityManager entityManager = holder.AddComponent<EntityManager>();
		holder.AddComponent<EnemyManager>();
		entityManager.skeletonFlashMat = new Material(Shader.Find("Standard"));
		// The effects it spawns: prefabs with nothing of their own to run here.
		entityManager.bluntHitParticles = new GameObject("BluntHit");
		entityManager.bluntHitMinorParticles = new GameObject("BluntHitMinor");
		entityManager.mouthBloodParticles = new GameObject("MouthBlood");
		entityManager.bloodExplosion = new GameObject("BloodExplosion");
		entityManager.bloodExplosionHead = new GameObject("BloodExplosionHead");
		entityManager.bloodExplosionDirectional = new GameObject("BloodExplosionDirectional");
		entityManager.bloodExplosionHeadDirectional = new GameObject("BloodExplosionHeadDirectional");
		entityManager.pushEffect = new GameObject("PushEffect");
		holder.SetActive(true);
		return entityManager;
	}

	// GameManager.LoadLevel shows a loading screen, a prefab loaded from Resources; there are no prefabs here, so the
	// test puts the instance the prefab would give in the scene being left (the load replaces it).
	public static LoadingScreen CreateLoadingScreen()
	{
		LoadingScreen screen = CoopScenes.Build<LoadingScreen>("LoadingScreen");
		screen.gameObject.SetActive(true);
		return screen;
	}

	// The scenario panel of the main menu with its level and mode scrollers at the given entries (only Play is used).
	public static FinalMenuScenarios CreateScenarioMenu(int levelIndex, int modeIndex)
	{
		GameObject panel = new GameObject("ScenariosSolo");
		panel.SetActive(false);
		// The panel is returned inactive, so its components' start-up methods do not run.
		FinalMenuScenarios scenarios = panel.AddComponent<FinalMenuScenarios>();
		scenarios.levelScroller = Child(panel, "Level").AddComponent<FinalMenuScrollerButton>();
		scenarios.levelScroller.index = levelIndex;
		scenarios.modeScroller = Child(panel, "Mode").AddComponent<FinalMenuScrollerButton>();
		scenarios.modeScroller.index = modeIndex;
		return scenarios;
	}

	// What every played level holds: the managers reset, the managers object, the level's settings and progression.
	public static LevelProgression CreateLevel(params LevelProgression.ProgressStage[] stages)
	{
		new GameObject("AddMissingManagers").AddComponent<AddMissingManagers>();
		CreateEntityManager();
		new GameObject("Level").AddComponent<Level>();
		GameObject musicObject = new GameObject("LevelMusic");
		musicObject.SetActive(false);
		LevelMusic music = musicObject.AddComponent<LevelMusic>();
		GameObject musicSource = Child(musicObject, "MusicSource");
		musicSource.AddComponent<AudioSource>();
		// One music source, with one blank clip in each music list.
		music.musicSources = new[] { musicSource.AddComponent<JALVIRIOSoundSource>() };
		music.preCombatMusic = new[] { new LevelMusic.Music { clip = new AudioClip() } };
		music.combatMusic = new[] { new LevelMusic.Music { clip = new AudioClip() } };
		music.ambientMusic = new[] { new LevelMusic.Music { clip = new AudioClip() } };
		musicObject.SetActive(true);
		GameObject progressionObject = new GameObject("LevelProgression");
		progressionObject.SetActive(false);
		LevelProgression progression = progressionObject.AddComponent<LevelProgression>();
		// With no stages passed, params gives an empty array, not null.
		progression.stages = stages;
		progression.levelCompleteCameraPositions = new[] { Child(progressionObject, "EndCamera").transform };
		progressionObject.SetActive(true);
		return progression;
	}

	// The level's exit: shown once every enemy is down, a trigger the player walks into.
	public static LevelExitZone CreateExitZone()
	{
		GameObject zone = new GameObject("LevelExitZone");
		zone.SetActive(false);
		zone.AddComponent<TNObject>().uid = 10;
		zone.AddComponent<MeshRenderer>();
		// A trigger, so the player walks through it and sets it off.
		zone.AddComponent<BoxCollider>().isTrigger = true;
		LevelExitZone exit = zone.AddComponent<LevelExitZone>();
		zone.SetActive(true);
		return exit;
	}

	// The win/lose panel with its stats and buttons.
	public static WinLoseUI CreateWinLoseUI()
	{
		GameObject panel = new GameObject("WinLoseUI");
		panel.SetActive(false);
		panel.AddComponent<RectTransform>();
		// Hidden until shown.
		panel.AddComponent<CanvasGroup>().alpha = 0f;
		WinLoseUI ui = panel.AddComponent<WinLoseUI>();
		ui.winText = Child(panel, "Win").AddComponent<Text>();
		ui.loseText = Child(panel, "Lose").AddComponent<Text>();
		ui.restartButton = Child(panel, "Restart");
		ui.nextLevelButton = Child(panel, "Next");
		// The restart button is the first option selected.
		ui.firstOption = ui.restartButton;
		ui.returnToMenuText = Button(panel, "ReturnToMenu");
		EndOfLevelStats stats = panel.AddComponent<EndOfLevelStats>();
		stats.leftSideText = Child(panel, "LeftLabels").AddComponent<Text>();
		stats.leftSideValuesText = Child(panel, "LeftValues").AddComponent<Text>();
		stats.rightSideText = Child(panel, "RightLabels").AddComponent<Text>();
		stats.rightSideValuesText = Child(panel, "RightValues").AddComponent<Text>();
		panel.SetActive(true);
		return ui;
	}

	// The pause menu every played level holds, with the GIF maker panel it shows beside it.
	public static PauseMenu CreatePauseMenu()
	{
		GameObject panel = new GameObject("PauseMenu");
		panel.SetActive(false);
		panel.AddComponent<RectTransform>();
		panel.AddComponent<CanvasGroup>().alpha = 0f;
		PauseMenu pauseMenu = panel.AddComponent<PauseMenu>();
		pauseMenu.resumeButtonText = new[] { Button(panel, "Resume") };
		pauseMenu.restartLevelButtonText = new[] { Button(panel, "Restart") };
		pauseMenu.returnToMenuText = new[] { Button(panel, "ReturnToMenu") };
		pauseMenu.restartButton = pauseMenu.restartLevelButtonText[0].gameObject;
		pauseMenu.gifMakerGroup = Panel("GifMaker");
		// The GIF maker starts hidden beside the pause menu.
		pauseMenu.gifMakerGroup.alpha = 0f;
		panel.SetActive(true);
		return pauseMenu;
	}

	// Presses a Rewired action for one frame and lets it go.
	public static void Press(int action)
	{
		Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
		// Held for one frame and released for the next: two frames per press.
		player.SetButton(action, true);
		Host.Step();
		player.SetButton(action, false);
		Host.Step();
	}

	// Presses a key for one frame and lets it go.
	public static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Step();
		Input.SetKey(key, false);
		Host.Step();
	}

	// A button in the world with the action it does when pressed; toggles stay down until pressed again.
	public static WorldButton CreateWorldButton<T>(string name, bool toggle, Action<T> setUp = null) where T : WorldButtonAction
	{
		GameObject buttonObject = new GameObject(name);
		buttonObject.SetActive(false);
		buttonObject.AddComponent<BoxCollider>();
		T action = buttonObject.AddComponent<T>();
		if (setUp != null)
		{
			// The action is set up while the object is inactive, before the WorldButton is added.
			setUp(action);
		}
		WorldButton button = buttonObject.AddComponent<WorldButton>();
		button.stayPressed = toggle;
		buttonObject.SetActive(true);
		return button;
	}

	// The Sandbox's own objects: the counters board and a button that drops weapons over a spawn area.
	public static SandboxLevel CreateSandbox(int weaponsPerPress)
	{
		GameObject boardObject = new GameObject("SandboxLevel");
		boardObject.SetActive(false);
		SandboxLevel sandbox = boardObject.AddComponent<SandboxLevel>();
		sandbox.enemiesSpawnedText = Child(boardObject, "Enemies").AddComponent<SimpleTextMesh>();
		sandbox.weaponsSpawnedText = Child(boardObject, "Weapons").AddComponent<SimpleTextMesh>();
		boardObject.SetActive(true);

		GameObject area = new GameObject("SpawnArea");
		area.AddComponent<MeshRenderer>();
		// The weapon prefab the button drops copies of.
		GameObject weapon = new GameObject("Bat");
		weapon.AddComponent<Rigidbody>();
		weapon.AddComponent<BoxCollider>();
		WorldButton spawner = CreateWorldButton<WorldButtonSpawner>("SpawnWeapons", false);
		WorldButtonSpawner action = spawner.GetComponent<WorldButtonSpawner>();
		// The spawn area is on the object with the MeshRenderer.
		action.spawnArea = area.AddComponent<SpawnArea>();
		action.weapons = new[] { weapon.AddComponent<Weapon>() };
		action.numWeaponsToSpawn = weaponsPerPress;
		return sandbox;
	}

	// An arena challenge asset: its fights have no enemies or traps, whose prefabs are Resources prefabs (none here), and
	// are so unpopular that each crowd stand seats one person.
	public static ArenaChallenge CreateChallenge(int fights)
	{
		ArenaChallenge asset = new ArenaChallenge();
		asset.challenge = new Arena.Challenge();
		for (int i = 0; i < fights; i++)
		{
			// Each fight is added empty, with popularity 0.
			asset.challenge.fights.Add(new Arena.Challenge.Fight { popularity = 0f });
		}
		return asset;
	}

	// The arena panel of the main menu with its challenge scroller at the given entry (only Play is used).
	public static FinalMenuArena CreateArenaMenu(int challengeIndex)
	{
		GameObject panel = new GameObject("ArenaSolo");
		panel.SetActive(false);
		// Returned inactive, like the scenario panel.
		FinalMenuArena arena = panel.AddComponent<FinalMenuArena>();
		arena.challengeScroller = Child(panel, "Challenge").AddComponent<FinalMenuScrollerButton>();
		arena.challengeScroller.index = challengeIndex;
		return arena;
	}

	// The arena scene: what every level holds, the arena with its senators and a crowd stand, the floor grid, the wave
	// icons and the stats panel shown between waves.
	public static Arena CreateArena()
	{
		CreateLevel();
		// The appearances the crowd is dressed in.
		EnemyAppearance appearance = new EnemyAppearance();
		Material material = new Material(Shader.Find("Standard"));
		appearance.overrideHeadMaterial = new[] { new Enemy.HeadMaterialGroup { face = material } };
		appearance.overrideBodyMaterial = material;
		// Every EnemyAppearance field of the EntityManager gets the same appearance.
		foreach (System.Reflection.FieldInfo field in typeof(EntityManager).GetFields())
		{
			if (field.FieldType == typeof(EnemyAppearance))
			{
				field.SetValue(EntityManager.Instance, appearance);
			}
		}
		BrawlScenes.CreatePlayer();

		GameObject floor = new GameObject("Floor");
		floor.SetActive(false);
		floor.AddComponent<FloorGrid>();
		floor.AddComponent<MeshFilter>();
		// The placeholder floor is the renderer on the floor object itself.
		floor.AddComponent<ArenaFloorMesh>().placeholderFloor = floor.AddComponent<MeshRenderer>();
		floor.SetActive(true);
		new GameObject("CrowdSection").AddComponent<CrowdSection>();

		GameObject canvas = new GameObject("MainGameCanvas");
		canvas.AddComponent<RectTransform>();
		canvas.AddComponent<Canvas>();
		GameObject iconsObject = UIChild(canvas, "ArenaChallengeIcons");
		iconsObject.SetActive(false);
		ArenaChallengeIcons icons = iconsObject.AddComponent<ArenaChallengeIcons>();
		icons.waveImage = UIChild(iconsObject, "WaveImage");
		icons.waveImage.AddComponent<Image>();
		icons.waveImage.AddComponent<Outline>();
		Child(icons.waveImage, "Link");
		// Three sprites for each icon state.
		icons.blankSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
		icons.filledSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
		icons.bigWaveSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
		icons.bigWaveImage = UIChild(iconsObject, "BigWave");
		icons.bigWaveImage.AddComponent<Image>();
		icons.waveCompleteTextObject = Child(iconsObject, "WaveComplete");
		icons.waveCompleteTextObject.AddComponent<Text>();
		icons.challengeCompleteTextObject = Child(iconsObject, "ChallengeComplete");
		icons.challengeCompleteTextObject.AddComponent<Text>();
		icons.challengeFailedTextObject = Child(iconsObject, "ChallengeFailed");
		icons.challengeFailedTextObject.AddComponent<Text>();
		icons.blackBarTop = UIChild(iconsObject, "BlackBarTop").AddComponent<Image>();
		icons.blackBarBottom = UIChild(iconsObject, "BlackBarBottom").AddComponent<Image>();
		iconsObject.SetActive(true);

		ArenaStatsUI stats = CoopScenes.Build<ArenaStatsUI>("ArenaStats", canvas.transform);
		stats.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
		stats.gameObject.AddComponent<EndOfArenaWaveStats>().leftSideText = Child(stats.gameObject, "Times").AddComponent<Text>();
		stats.gameObject.SetActive(true);

		GameObject arenaObject = new GameObject("Arena");
		arenaObject.SetActive(false);
		Arena arena = arenaObject.AddComponent<Arena>();
		arena.crowdPrefab = new GameObject("CrowdMember");
		// The template is inactive, so its own CrowdMember never runs in the scene.
		arena.crowdPrefab.SetActive(false);
		arena.crowdPrefab.AddComponent<Animator>();
		arena.crowdPrefab.AddComponent<CrowdMember>();
		// Three senators, each on a child of the arena.
		arena.senators = new Animator[3];
		for (int i = 0; i < arena.senators.Length; i++)
		{
			arena.senators[i] = Child(arenaObject, "Senator" + i).AddComponent<Animator>();
		}
		arena.statsObject = stats.gameObject;
		arenaObject.SetActive(true);
		return arena;
	}

	// A modifier toggle of the scenario menu; its modifier is read from its name ("Toggle-<Modifier>").
	public static ModifierToggle CreateModifierToggle(string modifier, params ModifierToggle[] disableWhenEnabled)
	{
		// The name must be "Toggle-" plus the modifier, since the modifier is read from it.
		GameObject toggleObject = new GameObject("Toggle-" + modifier);
		toggleObject.SetActive(false);
		toggleObject.AddComponent<RectTransform>();
		toggleObject.AddComponent<Toggle>();
		ModifierToggle toggle = toggleObject.AddComponent<ModifierToggle>();
		toggle.disableWhenEnabled = disableWhenEnabled;
		toggleObject.SetActive(true);
		return toggle;
	}

	// The list of the modifiers chosen, shown beside the scenario menu.
	public static FinalMenuModifiersList CreateModifiersList()
	{
		GameObject listObject = new GameObject("ModifiersList");
		listObject.SetActive(false);
		listObject.AddComponent<RectTransform>();
		FinalMenuModifiersList list = listObject.AddComponent<FinalMenuModifiersList>();
		// The container is the list's own RectTransform.
		list.containerTransform = listObject.GetComponent<RectTransform>();
		list.listText = UIChild(listObject, "List").AddComponent<Text>();
		listObject.SetActive(true);
		return list;
	}
}
