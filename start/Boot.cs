// The first scene ("Splash") as Unity's player would load it: the objects the game's code uses from the first frame,
// with the plain values their inspector fields would hold. Scenes are not written here, so this builds them in code;
// it holds no game logic (the game's own Awake/OnEnable/Start do the rest once the objects are active).
using System.Collections.Generic;
using TNet;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class Boot
{
	public const string MainMenuScene = "FinalMenu";

	// The sound library's entries that the game's code plays by name, each with one blank clip (the art is not here).
	static readonly string[] SoundNames =
	{
		"ArenaWaveCleared", "BloodSpurt", "CrowdBigReaction", "CrowdGlobalBigReaction", "CrowdSmallReaction", "EnemySplash",
		"FinalMenu_Back", "FinalMenu_Rollover", "FinalMenu_Select", "FootstepCarpet", "FootstepCarpetBlood",
		"FootstepDefault", "FootstepDefaultBlood", "FootstepGrate", "FootstepGrateBlood", "FootstepMetal",
		"FootstepMetalBlood", "FootstepSand", "FootstepSandBlood", "FootstepWood", "FootstepWoodBlood", "HighlightPower",
		"JumpCarpet", "JumpCarpetBlood", "JumpDefault", "JumpDefaultBlood", "JumpGrate", "JumpGrateBlood", "JumpMetal",
		"JumpMetalBlood", "JumpSand", "JumpSandBlood", "JumpWood", "JumpWoodBlood", "LandCarpet", "LandCarpetBlood",
		"LandDefault", "LandDefaultBlood", "LandGrate", "LandGrateBlood", "LandMetal", "LandMetalBlood", "LandSand",
		"LandSandBlood", "LandWood", "LandWoodBlood", "MenuBigButton", "MenuError", "MenuSmallButton", "Power1Ready",
		"Power1Used", "Power2Ready", "Power2Used", "Power3Ready", "Power3Used", "RemoveKnife", "RopeJump", "SharkBite",
		"SmiteBeam"
	};

	// Builds the Splash scene's objects and activates them (Awake and OnEnable run now, Start on the first frame).
	// Returns the root kept across loads.
	public static GameObject CreateFirstScene()
	{
		// One root kept across loads with the managers (GameManager, InputSystem, GraphicsManager and SteamManager
		// mark it DontDestroyOnLoad themselves). Built inactive so every field is set before Awake, as in a scene.
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);

		managers.AddComponent<SteamManager>();

		managers.AddComponent<GameManager>();

		managers.AddComponent<InputSystem>();
		managers.AddComponent<GraphicsManager>();
		managers.AddComponent<LocalisationManager>();

		AddSoundManager(managers);
		managers.AddComponent<ControlMapperHelper>();

		// The network managers share the root's network object; the player manager has its own.
		TNObject networkObject = managers.AddComponent<TNObject>();
		networkObject.uid = 1;
		managers.AddComponent<SteamNetworkManager>();
		managers.AddComponent<NetSceneManager>();
		managers.AddComponent<NetObjectManager>();

		GameObject netPlayers = new GameObject("NetPlayerManager");
		netPlayers.transform.SetParent(managers.transform, false);
		TNObject netPlayersObject = netPlayers.AddComponent<TNObject>();
		netPlayersObject.uid = 2;
		netPlayers.AddComponent<NetPlayerManager>();

		// The splash screen: a canvas with the fade image and the two texts SplashLoad fills.
		GameObject splash = new GameObject("Splash");
		splash.SetActive(false);
		splash.AddComponent<Canvas>();
		SplashLoad splashLoad = splash.AddComponent<SplashLoad>();
		splashLoad.fadeImage = AddChild(splash, "Fade").AddComponent<Image>();
		splashLoad.fadeImage.color = Color.black;
		splashLoad.earlyAccessVersionText = AddChild(splash, "EarlyAccessVersion").AddComponent<Text>();
		splashLoad.buildInfoText = AddChild(splash, "BuildInfo").AddComponent<Text>();

		managers.SetActive(true);
		splash.SetActive(true);
		return managers;
	}

	// The sound manager with its mixer groups, its impact sounds and the sound library beside it.
	public static JALVIRIOSoundManager AddSoundManager(GameObject managers)
	{
		JALVIRIOSoundManager soundManager = managers.AddComponent<JALVIRIOSoundManager>();
		AudioMixer mixer = new AudioMixer();
		soundManager.defaultAudioMixerGroup = new AudioMixerGroup(mixer);
		soundManager.soundTypeMixers = new AudioMixerGroup[3];
		for (int i = 0; i < soundManager.soundTypeMixers.Length; i++)
			soundManager.soundTypeMixers[i] = new AudioMixerGroup(mixer);

		soundManager.soundLibrary = managers.AddComponent<SoundLibrary>();
		soundManager.soundLibrary.sounds = new SoundLibrary.Sound[SoundNames.Length];
		for (int i = 0; i < SoundNames.Length; i++)
			soundManager.soundLibrary.sounds[i] = new SoundLibrary.Sound { soundName = SoundNames[i], clips = new[] { new AudioClip() } };

		// An impact sound for every pair of surfaces, with one blank clip each.
		int surfaces = System.Enum.GetValues(typeof(JALVIRIOSoundManager.SurfaceType)).Length;
		List<JALVIRIOSoundManager.ImpactSoundArray> impacts = new List<JALVIRIOSoundManager.ImpactSoundArray>();
		for (int a = 0; a < surfaces; a++)
		{
			for (int b = a; b < surfaces; b++)
			{
				impacts.Add(new JALVIRIOSoundManager.ImpactSoundArray((JALVIRIOSoundManager.SurfaceType)a,
					(JALVIRIOSoundManager.SurfaceType)b, new[] { new AudioClip() }, 1f));
			}
		}
		soundManager.impactSounds = impacts.ToArray();
		return soundManager;
	}

	static GameObject AddChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
