// A played level as the brawl needs it, built in code with the plainest values (scenes hold no content here): the
// managers root, the level's EntityManager, the player as its prefab would be, weapons lying about and enemies with a
// body part to hit. Also the game's static state a level starts with, and the brawl's input through Rewired.
using Rewired;
using TNet;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public abstract class BrawlTest : GameTest
{
	/// <summary>
	/// Each of these is released before every test, so a button held by an earlier test does not
	/// carry over.
	/// </summary>
	static readonly int[] BrawlActions =
	{
		InputSystem.ActionMoveForward, InputSystem.ActionStrafe, InputSystem.ActionAttack, InputSystem.ActionPickUp,
		InputSystem.ActionDrop, InputSystem.ActionThrow, InputSystem.ActionRun, InputSystem.ActionKick, InputSystem.ActionBlock,
		InputSystem.ActionPower1, InputSystem.ActionPower2, InputSystem.ActionPower3, InputSystem.ActionPause,
		InputSystem.ActionLookLeftRight, InputSystem.ActionLookUpDown,
	};

	protected BrawlTest()
	{
		// As a level the player walks into resets the game (AddMissingManagers).
		GameManager.FullResetForNewLevel("BikerBar-Standard");
		// Static state an earlier test may have left: pause, control, the player, the enemy list
		// and the time scale.
		GameManager.Paused = false;
		PTTRPlayer.CanControl = true;
		CharacterManager.player = null;
		CharacterManager.enemies.Clear();
		TimeScaleManager.SetTimeScale(1f);
		foreach (int action in BrawlActions)
			Press(action, false);
		CollectErrors(true);
	}

	protected static void Press(int action, bool pressed)
	{
		// The button stays held until it is set again with false.
		ReInput.players.GetPlayer(0).SetButton(action, pressed);
	}

	// A blow of the weapon, pressed with the action, that reaches the enemy: once the weapon strikes, its voxel blades
	// touch the enemy's head as the physics would (their trigger message); then the attack runs out.
	protected static void Land(int action, WeaponBase weapon, Enemy enemy)
	{
		GameScenes.Press(action);
		// Waits at most 60 frames, one second, for the attack to start; the assert fails if it
		// never does.
		for (int frame = 0; frame < 60 && !weapon.isAttacking; frame++)
			Host.Step();
		Assert.True(weapon.isAttacking);
		foreach (VoxelWeapon blade in weapon.voxelWeapons)
			blade.SendMessage("OnTriggerEnter", enemy.GetComponentInChildren<Bodypart>().GetComponent<Collider>());
		Host.Run(60);
	}
}

static class BrawlScenes
{
	// The player prefab's walking and running speeds.
	public const float WalkSpeed = 4f;
	public const float RunSpeed = 8f;

	// The first scene's root kept across loads, with the managers the game uses from its first frame.
	public static GameObject CreateManagers()
	{
		GameObject managers = new GameObject("Managers");
		// Kept inactive while its components are added, so none runs Awake before the others
		// exist; Unity wakes them when it is set active.
		managers.SetActive(false);
		managers.AddComponent<SteamManager>();
		managers.AddComponent<GameManager>();
		managers.AddComponent<InputSystem>();
		// The sound manager, its impact sounds and library as the start builds them.
		Boot.AddSoundManager(managers);
		managers.AddComponent<TNObject>().uid = 1;
		managers.AddComponent<SteamNetworkManager>();
		managers.AddComponent<NetSceneManager>();
		managers.AddComponent<NetObjectManager>();
		GameObject netPlayers = GameScenes.Child(managers, "NetPlayerManager");
		netPlayers.AddComponent<TNObject>().uid = 2;
		netPlayers.AddComponent<NetPlayerManager>();
		managers.SetActive(true);
		return managers;
	}

	// A private [SerializeField] as the prefab sets it in the inspector.
	static void SetSerialized(object component, string field, object value)
	{
		// A renamed or missing field makes GetField give null, and SetValue then throws
		// NullReferenceException.
		component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
	}

	// The managers, the level's EntityManager and the player standing at the origin looking along +z.
	public static PTTRPlayer CreateLevelWithPlayer()
	{
		CreateManagers();
		GameScenes.CreateEntityManager();
		return CreatePlayer();
	}

	// The player prefab: controller, arms (WeaponAttack) and the camera rig with its effects.
	public static PTTRPlayer CreatePlayer()
	{
		GameObject body = new GameObject("Player");
		// Inactive until every reference is set, so the player's components wake with them in
		// place.
		body.SetActive(false);
		body.AddComponent<AudioSource>();
		CharacterController controller = body.AddComponent<CharacterController>();
		controller.height = 1.7f;
		PTTRFirstPersonController mover = body.AddComponent<PTTRFirstPersonController>();
		mover.headJoint = GameScenes.Child(body, "HeadJoint").transform;
		// The camera sits at the head joint, 0.6 above the body's origin; the enemies' heads are
		// placed level with it.
		mover.headJoint.localPosition = new Vector3(0f, 0.6f, 0f);
		mover.leftFoot = GameScenes.Child(body, "LeftFoot").transform;
		mover.rightFoot = GameScenes.Child(body, "RightFoot").transform;
		SetSerialized(mover, "m_WalkSpeed", WalkSpeed);
		SetSerialized(mover, "m_RunSpeed", RunSpeed);
		SetSerialized(mover, "m_StepInterval", 5f);
		WeaponAttack arms = body.AddComponent<WeaponAttack>();
		PTTRPlayer player = body.AddComponent<PTTRPlayer>();

		GameObject cameraObject = GameScenes.Child(mover.headJoint.gameObject, "Main Camera");
		cameraObject.tag = "MainCamera";
		Camera camera = cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<MeshCollider>().enabled = false;
		player.mainCamera = camera;
		player.cameraEffects = cameraObject.AddComponent<CameraEffects>();
		player.bloodOverlay = cameraObject.AddComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>();
		player.bloodOverlay.intensity = 0f;
		player.lookAtTransform = cameraObject.transform;
		// The mouse look: the body turns left and right, the camera up and down.
		body.AddComponent<SimpleMouseRotator>().rotationRange = new Vector2(0f, 360f);
		// A pitch range of 140° allows 70° either way, the limit the look test reaches.
		cameraObject.AddComponent<SimpleMouseRotator>().rotationRange = new Vector2(140f, 0f);
		player.bodyMaterials = new[] { new Material(Shader.Find("Standard")) };
		player.bodyRenderers = new Renderer[0];
		player.hitSound = new AudioClip();
		player.blockSound = new AudioClip();
		// Death disables the mover, so a dead player no longer walks.
		player.disableWhenDead = new Behaviour[] { mover };
		GameScenes.Child(body, "NearbyEnemies").AddComponent<NearbyEnemyTrigger>().player = player;
		arms.weaponHand = GameScenes.Child(cameraObject, "WeaponHand").transform;
		arms.weaponHand.localPosition = new Vector3(0.3f, -0.3f, 0.5f);
		// The fist's blade reaches 1 m ahead of the camera, the foot's 1 m ahead and 0.4 lower.
		arms.punchWeapon = BodyWeapon(cameraObject, "Fist", new Vector3(0f, 0f, 1f));
		arms.footWeapon = BodyWeapon(cameraObject, "Foot", new Vector3(0f, -0.4f, 1f));

		body.SetActive(true);
		return player;
	}

	// A part of the body that fights, with its voxel blade where its blow reaches.
	static ArmsWeapon BodyWeapon(GameObject parent, string name, Vector3 reach)
	{
		ArmsWeapon weapon = GameScenes.Child(parent, name).AddComponent<ArmsWeapon>();
		weapon.voxelWeapons = new[] { VoxelBlade(weapon.gameObject, reach) };
		return weapon;
	}

	static VoxelWeapon VoxelBlade(GameObject weapon, Vector3 position)
	{
		GameObject blade = GameScenes.Child(weapon, "VoxelWeapon");
		blade.transform.localPosition = position;
		return blade.AddComponent<VoxelWeapon>();
	}

	// The power bar of the level's HUD: three levels of 20 bits.
	public static PowerHUD CreatePowerHUD()
	{
		GameObject hud = new GameObject("PowerHUD", typeof(RectTransform));
		hud.SetActive(false);
		PowerHUD bar = hud.AddComponent<PowerHUD>();
		bar.highlightBitLevel1 = UI<Image>(hud, "HighlightBit1").gameObject;
		bar.highlightBitLevel2 = UI<Image>(hud, "HighlightBit2").gameObject;
		bar.highlightBitLevel3 = UI<Image>(hud, "HighlightBit3").gameObject;
		bar.whiteBitLevel1 = UI<Image>(hud, "WhiteBit1").gameObject;
		bar.whiteBitLevel2 = UI<Image>(hud, "WhiteBit2").gameObject;
		bar.whiteBitLevel3 = UI<Image>(hud, "WhiteBit3").gameObject;
		bar.level1Background = UI<Image>(hud, "Background1");
		bar.level2Background = UI<Image>(hud, "Background2");
		bar.level3Background = UI<Image>(hud, "Background3");
		bar.level1Bits = UI<Image>(hud, "Bits1");
		bar.level2Bits = UI<Image>(hud, "Bits2");
		bar.level3Bits = UI<Image>(hud, "Bits3");
		bar.level1BackgroundHighlight = UI<Image>(hud, "BackgroundHighlight1");
		bar.level2BackgroundHighlight = UI<Image>(hud, "BackgroundHighlight2");
		bar.level3BackgroundHighlight = UI<Image>(hud, "BackgroundHighlight3");
		bar.level1Mask = UI<RectTransform>(hud, "Mask1");
		bar.level2Mask = UI<RectTransform>(hud, "Mask2");
		bar.level3Mask = UI<RectTransform>(hud, "Mask3");
		bar.notificationPower1 = UI<Text>(hud, "Power1Ready");
		bar.notificationPower2 = UI<Text>(hud, "Power2Ready");
		bar.notificationPower3 = UI<Text>(hud, "Power3Ready");
		hud.SetActive(true);
		return bar;
	}

	static T UI<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent.transform, false);
		// Each child already has a RectTransform, so asking for one returns it instead of adding a
		// second.
		return child.GetComponent<T>() ?? child.AddComponent<T>();
	}

	// A one-handed weapon lying at the position.
	public static Weapon CreateWeapon(Vector3 position)
	{
		GameObject item = new GameObject("Bottle");
		item.SetActive(false);
		item.transform.position = position;
		// The Rigidbody is what a throw sets moving.
		item.AddComponent<Rigidbody>();
		item.AddComponent<BoxCollider>();
		Weapon weapon = item.AddComponent<Weapon>();
		weapon.weaponHoldType = Weapon.WeaponHoldType.OneHanded;
		weapon.voxelWeapons = new[] { VoxelBlade(item, new Vector3(0f, 0f, 0.5f)) };
		item.SetActive(true);
		return weapon;
	}

	// An enemy standing at the position, with a head to hit: a metre's cube of voxels around its centre, of a kind that
	// blows do not cut away, so each blow lands on it.
	public static Enemy CreateEnemy(Vector3 position)
	{
		GameObject body = new GameObject("Enemy");
		body.SetActive(false);
		body.transform.position = position;
		body.AddComponent<BoxCollider>();
		Enemy enemy = body.AddComponent<Enemy>();
		GameObject head = GameScenes.Child(body, "Head");
		// With the body at y −1 this puts the head at 0.6, the camera's height.
		head.transform.localPosition = new Vector3(0f, 1.6f, 0f);
		Bodypart part = head.AddComponent<Bodypart>();
		part.enemy = enemy;
		head.AddComponent<BoxCollider>();
		head.AddComponent<MeshFilter>();
		head.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		VoxelObject voxels = head.AddComponent<VoxelObject>();
		// 10 blocks of 0.1 m make 1 m a side; the −0.5 offsets centre the cube on the head.
		voxels.width = voxels.height = voxels.depth = 10;
		voxels.blockSize = 0.1f;
		voxels.xOffset = voxels.yOffset = voxels.zOffset = -0.5f;
		voxels.useParentsMesh = false;
		voxels.internalStructure = VoxelObject.InternalStructure.NonHuman;
		voxels.nonHumanVoxelType = VoxelObject.VoxelType_BlackTest;
		voxels.bodyPart = part;
		body.SetActive(true);
		return enemy;
	}
}
