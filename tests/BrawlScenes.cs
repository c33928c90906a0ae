// A played level as the brawl needs it, built in code with the plainest values (scenes hold no content here): the
// managers root, the level's EntityManager, the player as its prefab would be, weapons lying about and enemies with a
// body part to hit. Also the game's static state a level starts with, and the brawl's input through Rewired.
using System.Collections.Generic;
using Rewired;
using TNet;
using UnityEngine;
using UnityEngine.Audio;

public abstract class BrawlTest : GameTest
{
	static readonly int[] BrawlActions =
	{
		InputSystem.ActionMoveForward, InputSystem.ActionStrafe, InputSystem.ActionAttack, InputSystem.ActionPickUp,
		InputSystem.ActionDrop, InputSystem.ActionThrow, InputSystem.ActionKick, InputSystem.ActionBlock,
		InputSystem.ActionPower1, InputSystem.ActionPower2, InputSystem.ActionPower3, InputSystem.ActionPause,
	};

	protected readonly List<string> errors = new List<string>();

	protected BrawlTest()
	{
		GameManager.InMenu = false;
		GameManager.Paused = false;
		GameManager.IsDead = false;
		GameManager.HasWon = false;
		GameManager.ArenaEnd = false;
		GameManager.IsArena = false;
		GameManager.IsUGC = false;
		PTTRPlayer.CanControl = true;
		CharacterManager.player = null;
		CharacterManager.enemies.Clear();
		CharacterManager.EnemiesKilled = 0;
		TimeScaleManager.SetTimeScale(1f);
		foreach (int action in BrawlActions)
			Press(action, false);
		Application.logMessageReceived += (message, stack, type) =>
		{
			// Steam is not running here: its refusal is the one error every run logs.
			if ((type == LogType.Error || type == LogType.Exception) && !message.StartsWith("[Steamworks.NET] SteamAPI_Init() failed"))
				errors.Add(message + "\n" + stack);
		};
	}

	protected static void Press(int action, bool pressed)
	{
		ReInput.players.GetPlayer(0).SetButton(action, pressed);
	}

	// Presses a button for one frame, then lets it go.
	protected static void Tap(int action)
	{
		Press(action, true);
		Host.Step();
		Press(action, false);
		Host.Step();
	}
}

static class BrawlScenes
{
	// The first scene's root kept across loads, with the managers the game uses from its first frame.
	public static GameObject CreateManagers()
	{
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<SteamManager>();
		managers.AddComponent<GameManager>();
		managers.AddComponent<InputSystem>();
		JALVIRIOSoundManager soundManager = managers.AddComponent<JALVIRIOSoundManager>();
		AudioMixer mixer = new AudioMixer();
		soundManager.defaultAudioMixerGroup = new AudioMixerGroup(mixer);
		soundManager.soundTypeMixers = new AudioMixerGroup[3];
		for (int i = 0; i < soundManager.soundTypeMixers.Length; i++)
			soundManager.soundTypeMixers[i] = new AudioMixerGroup(mixer);
		// An impact sound for every pair of surfaces.
		List<JALVIRIOSoundManager.ImpactSoundArray> impacts = new List<JALVIRIOSoundManager.ImpactSoundArray>();
		int surfaces = System.Enum.GetValues(typeof(JALVIRIOSoundManager.SurfaceType)).Length;
		for (int a = 0; a < surfaces; a++)
		{
			for (int b = a; b < surfaces; b++)
			{
				impacts.Add(new JALVIRIOSoundManager.ImpactSoundArray((JALVIRIOSoundManager.SurfaceType)a,
					(JALVIRIOSoundManager.SurfaceType)b, new[] { new AudioClip() }, 1f));
			}
		}
		soundManager.impactSounds = impacts.ToArray();
		managers.AddComponent<TNObject>().uid = 1;
		managers.AddComponent<SteamNetworkManager>();
		managers.AddComponent<NetSceneManager>();
		managers.AddComponent<NetObjectManager>();
		GameObject netPlayers = Child(managers, "NetPlayerManager");
		netPlayers.AddComponent<TNObject>().uid = 2;
		netPlayers.AddComponent<NetPlayerManager>();
		managers.SetActive(true);
		return managers;
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	public static EntityManager CreateEntityManager()
	{
		GameObject holder = new GameObject("EntityManager");
		holder.SetActive(false);
		EntityManager entityManager = holder.AddComponent<EntityManager>();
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

	// The managers, the level's EntityManager and the player standing at the origin looking along +z.
	public static PTTRPlayer CreateLevelWithPlayer()
	{
		CreateManagers();
		CreateEntityManager();
		return CreatePlayer();
	}

	// The player prefab: controller, arms (WeaponAttack) and the camera rig with its effects.
	public static PTTRPlayer CreatePlayer()
	{
		GameObject body = new GameObject("Player");
		body.SetActive(false);
		body.AddComponent<AudioSource>();
		CharacterController controller = body.AddComponent<CharacterController>();
		controller.height = 1.7f;
		PTTRFirstPersonController mover = body.AddComponent<PTTRFirstPersonController>();
		mover.headJoint = Child(body, "HeadJoint").transform;
		mover.headJoint.localPosition = new Vector3(0f, 0.6f, 0f);
		WeaponAttack arms = body.AddComponent<WeaponAttack>();
		PTTRPlayer player = body.AddComponent<PTTRPlayer>();

		GameObject cameraObject = Child(mover.headJoint.gameObject, "Main Camera");
		cameraObject.tag = "MainCamera";
		Camera camera = cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<MeshCollider>().enabled = false;
		player.mainCamera = camera;
		player.cameraEffects = cameraObject.AddComponent<CameraEffects>();
		player.bloodOverlay = cameraObject.AddComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>();
		player.bloodOverlay.intensity = 0f;
		player.lookAtTransform = cameraObject.transform;
		player.bodyMaterials = new[] { new Material(Shader.Find("Standard")) };
		player.bodyRenderers = new Renderer[0];
		player.disableWhenDead = new Behaviour[] { mover };
		arms.weaponHand = Child(cameraObject, "WeaponHand").transform;
		arms.weaponHand.localPosition = new Vector3(0.3f, -0.3f, 0.5f);

		body.SetActive(true);
		return player;
	}

	// A one-handed weapon lying at the position.
	public static Weapon CreateWeapon(Vector3 position)
	{
		GameObject item = new GameObject("Bottle");
		item.SetActive(false);
		item.transform.position = position;
		item.AddComponent<Rigidbody>();
		item.AddComponent<BoxCollider>();
		Weapon weapon = item.AddComponent<Weapon>();
		weapon.weaponHoldType = Weapon.WeaponHoldType.OneHanded;
		item.SetActive(true);
		return weapon;
	}

	// An enemy standing at the position, with a head to hit.
	public static Enemy CreateEnemy(Vector3 position)
	{
		GameObject body = new GameObject("Enemy");
		body.SetActive(false);
		body.transform.position = position;
		Enemy enemy = body.AddComponent<Enemy>();
		GameObject head = Child(body, "Head");
		head.transform.localPosition = new Vector3(0f, 1.6f, 0f);
		Bodypart part = head.AddComponent<Bodypart>();
		part.enemy = enemy;
		body.SetActive(true);
		return enemy;
	}
}
