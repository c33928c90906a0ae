/*
 * Runs an arena challenge as a series of fights (waves) on the host or in single player, and
 * mirrors it on multiplayer clients. StartChallenge and BeginNextWave both go through
 * BeginNextFight, which advances CurrentFightIndex and builds the fight with SetupFight (floor
 * traps, enemies, weapons, crowd). StartWave then runs the Entrances coroutine, which fades in,
 * closes the gates and hands control to the player. On the host, Update ends the wave through
 * EndWave once every enemy or every player is dead; EndWave's routine records stats, fades out and
 * clears the arena. The host sends challenge index, fight index, timers and wave flags to clients,
 * and SyncArenaChallengeInfo uses them to start, skip to or end waves. Static fields such as
 * CurrentChallenge, CurrentFightIndex, WaveTime, TotalTime, CombatStarted and Instance hold state
 * that other scripts share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TNet;

public class Arena : MonoBehaviour
{
	/// <summary>
	/// Describes one trap placed on a floor tile. positionX and positionZ are tile coordinates, the
	/// same ones Fight.GetTrap decodes from a tile index. SetupFight copies the timing and
	/// activation fields onto the spawned Trap component, on the host only.
	/// </summary>
	[System.Serializable]
	public class ChallengeTrap
	{
		public enum Type
		{
			GroundSpikes,
			SpikePillar,
			Blades,
			FirePit,
			DirectionFlameThrower,
		}

		public Type type = Type.GroundSpikes;

		public int positionX = 0;
		public int positionZ = 0;
		public float rotation = 0;

		public bool pressurePlate = false;
		public bool navmeshCut = false;
		public float startTimeOffset = 0f;
		public bool timer = true;
		public bool playSounds = true;

		/// <summary>
		/// Seconds the trap stays idle and stays active; AddTrap replaces these defaults per trap
		/// type. spinSpeed multiplies the Trap component's own spinSpeed rather than replacing it.
		/// </summary>
		public float inactiveTime = 10f;
		public float activeTime = 10f;
		public float spinSpeed = 1f;
	}

	[System.Serializable]
	public class ChallengeEnemy
	{
		/// <summary>
		/// An enemy's type picks its default appearance in SetupSettingsForEnemy and its crowd
		/// group through GetFactionOfType. NUMTYPES is a count marker, and SetupSettingsForEnemy
		/// skips the appearance lookup for it.
		/// </summary>
		public enum Type
		{
			Random,
			Biker,
			BikerBoss,
			Boxer,
			Disco,
			DiscoBouncer,
			DiscoBoss,
			Prisoner,
			PrisonGuard,
			PrisonRiotGuard,
			MusclePrisoner,
			BigPrisoner,
			Pirate,
			PirateCaptain,
			DarkPirate,
			Blackbeard,
			Chef,
			Pimp,
			Cook,
		
			NUMTYPES
		}

		public Type type = Type.Random;
		public Enemy.BodyType bodyType = Enemy.BodyType.Any;
		public EnemyAppearance appearance = null;

		/// <summary>
		/// The place the enemy heads for after spawning: SetupEnemy turns it into a start target,
		/// while the spawn point itself comes from ArenaSetup.FindStartPositionsForEnemies.
		/// </summary>
		public Vector3 position;
		public Quaternion rotation;

		/// <summary>
		/// When enemySettings is set, its enemyInstanceSettings take precedence over the inline
		/// enemyInstanceSettings in SetupSettingsForEnemy.
		/// </summary>
		public EnemySettings enemySettings = null;
		public Enemy.EnemyInstanceSettings enemyInstanceSettings = null;

		public Weapon weapon = null;
		public int faction = -1;

		/// <summary>
		/// Inverted into attackPlayerFirst by SetupSettingsForEnemy.
		/// </summary>
		public bool dontAttackPlayerFirst = true;
	}

	[System.Serializable]
	public class ChallengeWeapon
	{
		public GameObject weapon;
		public Vector3 position;
		public Quaternion rotation;
	}

	[System.Serializable]
	public class Challenge
	{
		[System.Serializable]
		public class Fight
		{
			/// <summary>
			/// popularity in the 0 to 1 range sets crowd size per section between unpopularCrowd
			/// and popularCrowd. pickRandomPersonFirstChance is handed to Level.Instance in
			/// SetupFight.
			/// </summary>
			public float popularity = 1f;
			public float pickRandomPersonFirstChance = 0.1f;

			public Vector3 playerStartPosition = new Vector3();
			public Quaternion playerStartRotation = Quaternion.identity;

			public List<ChallengeTrap> traps = new List<ChallengeTrap>();
			public List<ChallengeEnemy> enemies = new List<ChallengeEnemy>();
			public List<ChallengeWeapon> weapons = new List<ChallengeWeapon>();

			/// <summary>
			/// Finds the trap at a flattened tile index on a grid 30 tiles wide: X is index / 30
			/// and Z is the remainder, so index 95 gives X 3 and Z 5. Returns the first matching
			/// trap, or null when no trap sits on that tile.
			/// </summary>
			public ChallengeTrap GetTrap(int tileIndex)
			{
				int tileIndexX = tileIndex / 30;
				int tileIndexZ = tileIndex - tileIndexX * 30;
				
				int numTraps = traps.Count;
				for (int tI = 0; tI < numTraps; tI++) {
					if (traps[tI].positionX == tileIndexX && traps[tI].positionZ == tileIndexZ) {
						return traps[tI];
					}
				}

				return null;
			}
			
			/// <summary>
			/// Decodes the tile index the same way as GetTrap and removes only the first trap found
			/// on that tile; an empty tile leaves the list unchanged. The break also stops the loop
			/// before it indexes past the shortened list.
			/// </summary>
			public void RemoveTrap(int tileIndex)
			{
				int tileIndexX = tileIndex / 30;
				int tileIndexZ = tileIndex - tileIndexX * 30;
				
				int numTraps = traps.Count;
				for (int tI = 0; tI < numTraps; tI++) {
					if (traps[tI].positionX == tileIndexX && traps[tI].positionZ == tileIndexZ) {
						traps.RemoveAt(tI);
						break;
					}
				}
			}
			
			/// <summary>
			/// Appends a trap without looking for one already on the tile, so two calls for the
			/// same tile store two entries and GetTrap returns the earlier one. Every listed type
			/// starts with 5 idle seconds and its own active time.
			/// </summary>
			public void AddTrap(int tileIndex, ChallengeTrap.Type type)
			{
				int tileIndexX = tileIndex / 30;
				int tileIndexZ = tileIndex - tileIndexX * 30;

				ChallengeTrap newTrap = new ChallengeTrap();

				newTrap.positionX = tileIndexX;
				newTrap.positionZ = tileIndexZ;
				newTrap.type = type;

				if (type == ChallengeTrap.Type.Blades) {
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 11.5f;
				} else if (type == ChallengeTrap.Type.DirectionFlameThrower) {
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 12f;
				} else if (type == ChallengeTrap.Type.FirePit) {
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 5f;
				} else if (type == ChallengeTrap.Type.GroundSpikes) {
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 2f;
				} else if (type == ChallengeTrap.Type.SpikePillar) {
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 10f;
				}

				traps.Add(newTrap);
			}
		}
		
		public List<Fight> fights = new List<Fight>();
	}
	
	/// <summary>
	/// Crowd groups. crowdMembers holds one animator list per value, and NUMTYPES sizes that array.
	/// </summary>
	public enum CharacterFaction
	{
		Biker,
		Disco,
		Prisoner,
		PrisonGuard,
		Pirate,

		NUMTYPES
	}

	/// <summary>
	/// Message id shared by SendArenaInfo and the SyncArenaChallengeInfo handler; the two must use
	/// the same value.
	/// </summary>
	private const byte RFC_SyncArenaChallengeInfo = 234;

	public GameObject crowdPrefab;

	/// <summary>
	/// Crowd members per section at popularity 0 and at popularity 1.
	/// </summary>
	public int unpopularCrowd = 1;
	public int popularCrowd = 12;

	/// <summary>
	/// SetupFight puts an empty list in each slot before crowd sections call AddCrowdMember.
	/// DeleteCrowd replaces the array, which leaves every slot null until the next SetupFight.
	/// </summary>
	List<Animator>[] crowdMembers = new List<Animator>[(int)CharacterFaction.NUMTYPES];
	
	public static Challenge CurrentChallenge;
	private static SecureInt SCurrentFightIndex;
	private static bool SCurrentFightIndexInit = false;
	/// <summary>
	/// Index into CurrentChallenge.fights, held in a SecureInt that is created on the first get or
	/// set, so the property works even before Awake. -1 means no fight has begun yet, and
	/// BeginNextFight raises it to 0.
	/// </summary>
	public static int CurrentFightIndex
	{
		get
		{
			if (!SCurrentFightIndexInit)
			{
				SCurrentFightIndexInit = true;
				SCurrentFightIndex = new SecureInt(0);
			}

			return SCurrentFightIndex.GetValue();
		}
		set
		{
			if (!SCurrentFightIndexInit)
			{
				SCurrentFightIndexInit = true;
				SCurrentFightIndex = new SecureInt(0);
			}

			SCurrentFightIndex.SetValue(value);
		}
	}

	/// <summary>
	/// Seconds of combat in the current wave and over the whole challenge. On the host, Update
	/// advances both only while CombatStarted is set and the wave is unfinished; clients take the
	/// host's values from the sync message.
	/// </summary>
	public static float WaveTime = 0f;
	public static float TotalTime = 0f;

	public ArenaChallenge testArenaChallenge;
	
	public ArenaGate[] arenaGates;

	public JALVIRIOSoundSource[] bigCrowdSounds;
	public JALVIRIOSoundSource[] smallCrowdSounds;
	public JALVIRIOSoundSource[] bigCrowdGlobalSounds;
	/// <summary>
	/// Time.realtimeSinceStartup of the last small and the last big cheer, used to space reactions
	/// apart.
	/// </summary>
	private float smallCheerTime = 0f;
	private float bigCheerTime = 0f;
	private const string SoundNameCrowdBigReaction = "CrowdBigReaction";
	private const string SoundNameCrowdSmallReaction = "CrowdSmallReaction";
	private const string SoundNameCrowdGlobalBigReaction = "CrowdGlobalBigReaction";

	private const int NumCrowdSitAnimations = 4;
	private const int NumCrowdClapAnimations = 1;
	private const int NumCrowdCheerAnimations = 2;

	/// <summary>
	/// Minimum seconds between two small cheers and between two big cheers.
	/// </summary>
	private const float MinSmallCheerTime = 5f;
	private const float MinBigCheerTime = 7f;

	
	/// <summary>
	/// Animator state hashes computed once. The Num... constants must match these array lengths,
	/// because they bound the Random.Range picks.
	/// </summary>
	private static int[] CrowdSitAnimations = { Animator.StringToHash("SitA"), 
													Animator.StringToHash("SitB"), 
													Animator.StringToHash("SitC"), 
													Animator.StringToHash("SitD") };
	private static int[] CrowdClapAnimations = { Animator.StringToHash("ClapA") };
	private static int[] CrowdCheerAnimations = { Animator.StringToHash("CheerA"), Animator.StringToHash("CheerB") };
	
	private const int NumSenators = 3;
	public Animator[] senators;

	/// <summary>
	/// True from EndWave until the next BeginNextFight. It stops Update from ending the same wave
	/// twice and freezes the timers.
	/// </summary>
	private bool waveComplete;
	/// <summary>
	/// enemies holds this fight's spawned enemies by enemy index and is filled by SetupEnemy on the
	/// host. traps holds the host's trap objects so EndWaveRoutine can destroy them.
	/// </summary>
	private Enemy[] enemies;
	private GameObject[] traps;
	public GameObject statsObject;
	/// <summary>
	/// clientEndingWave stays true while the end-of-wave routine runs; clients wait on it before
	/// starting the next wave. clientSkipEndWave makes that routine's waits exit early.
	/// </summary>
	private bool clientEndingWave;
	private bool clientSkipEndWave;
	/// <summary>
	/// Captured in Awake, so an Arena that began as a client never runs the host branch of Update,
	/// even if its network role changes later.
	/// </summary>
	private bool wasMultiplayerAndNotHost;
	private TNObject tnObject;
	/// <summary>
	/// Kept so ForceStartWave can stop the entrance sequence.
	/// </summary>
	private Coroutine entrancesRoutine;
	/// <summary>
	/// The Arena that last ran Awake. The static cheer helpers do nothing when it is missing or
	/// destroyed.
	/// </summary>
	private static Arena Instance;
	
	/// <summary>
	/// True from the end of Entrances (or ForceStartWave) until EndWave. Wave timing counts only
	/// while it is set.
	/// </summary>
	public static bool CombatStarted = false;

	[ContextMenu("Start Test Challenge")]
	void StartTestChallenge()
	{
		StartChallenge(testArenaChallenge.challenge);
	}

	/// <summary>
	/// Static entry points for other scripts. They call the instance's throttled reactions, so a
	/// call made during the cooldown does nothing.
	/// </summary>
	public static void SmallCheer()
	{
		if (Instance)
			Instance.SmallCrowdReaction();
	}

	public static void BigCheer()
	{
		if (Instance)
			Instance.FullBigCrowdReacton();
	}
	
	/// <summary>
	/// Creates the fight index if nothing has touched it yet, registers this Arena as the instance,
	/// and records whether this machine started as a multiplayer client.
	/// </summary>
	void Awake()
	{
		if (!SCurrentFightIndexInit)
		{
			SCurrentFightIndexInit = true;
			SCurrentFightIndex = new SecureInt(0);
		}

		tnObject = GetComponent<TNObject>();

		Instance = this;

		wasMultiplayerAndNotHost = NetworkManager.IsMultiplayerAndNotHost;
	}
	
	/// <summary>
	/// Opens the gates and resets the timers, then waits a frame. On the host or in single player
	/// it starts CurrentChallenge, or the test challenge when none was chosen, and sends the state
	/// to clients. A multiplayer host waits 1.5 seconds first. Clients stop here and wait for the
	/// host's message.
	/// </summary>
	IEnumerator Start()
	{
		WaveTime = 0f;
		TotalTime = 0f;

		FadeScreen.CrossFadeTarget = 1f;

		for (int aI = 0; aI < arenaGates.Length; aI++) {
			arenaGates[aI].SnapOpen();
		}

		CombatStarted = false;

		yield return null;

		FadeScreen.CrossFadeTarget = 1f;

		if (NetworkManager.IsSinglePlayerOrHost) {
			if (NetworkManager.IsMultiplayer) {
				yield return new WaitForSeconds(1.5f);
			}
			
			if (CurrentChallenge != null) {
				StartChallenge(CurrentChallenge);
			}
			else {
				StartChallenge(testArenaChallenge.challenge);
			}

			SendArenaInfo();
		}
	}

	/// <summary>
	/// Used by both host and clients. The host resets the index to -1 so that BeginNextFight lands
	/// on fight 0. A client keeps the index it got from SyncArenaChallengeInfo, because
	/// BeginNextFight increments only on the host. An ArenaChallengeIcons object must exist in the
	/// scene.
	/// </summary>
	public void StartChallenge(Challenge challenge)
	{
		DifficultyManager.SetMode(challenge: true);

		CurrentChallenge = challenge;

		if (NetworkManager.IsSinglePlayerOrHost) {
			CurrentFightIndex = -1;
		}
		
		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();

		icons.challenge = challenge;
		icons.Setup();

		BeginNextFight();

		icons.StartWaveAnimation(CurrentFightIndex);

		StartWave();
	}

	/// <summary>
	/// The check runs only on the host or in single player; on clients it always returns false. A
	/// null enemies array counts as not finished.
	/// </summary>
	bool AreAllEnemiesDead()
	{
		bool allDead = false;

		if (NetworkManager.IsSinglePlayerOrHost) {
			// Scanning stops at the first living enemy whose faction is not 26. The wave counts as
			// won when every enemy is dead or every survivor has faction 26. Example: with three
			// enemies, two dead and one alive with faction 26, allHostile stays true and the wave
			// ends.
			bool allHostile = true;
			bool allDead2 = true;
			if (enemies != null) {
				for (int eI = 0, endI = enemies.Length; eI < endI; ++eI) {
					if (enemies[eI].isDead == false) {
						allDead2 = false;
						if (enemies[eI].faction != 26) {
							allHostile = false;
							break;
						}
					}
				}
			}
			else {
				allDead2 = false;
				allHostile = false;
			}

			allDead = allHostile || allDead2;
		}

		return allDead;
	}

	/// <summary>
	/// Runs only on a multiplayer host. Indices travel as bytes, with byte.MaxValue meaning no
	/// challenge or no fight yet. The order of the values must match the parameters of
	/// SyncArenaChallengeInfo. Entrances is the only caller that passes true, once combat begins.
	/// </summary>
	void SendArenaInfo(bool sendWaveStarted = false)
	{
		if (NetworkManager.IsMultiplayerAndHost) {
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, Arena.RFC_SyncArenaChallengeInfo, new object[] {
				CurrentChallenge != null ? (byte)GameManager.GetChallengeIndex(CurrentChallenge) : byte.MaxValue,
				CurrentFightIndex >= 0 ? (byte)CurrentFightIndex : byte.MaxValue,
				Arena.WaveTime,
				Arena.TotalTime,
			    waveComplete,
			    sendWaveStarted,
			});
		}
	}

	[RFC(RFC_SyncArenaChallengeInfo)]
	void SyncArenaChallengeInfo(byte challengeIndex, byte waveIndex, float waveTime, float totalTime, bool waveFinished, bool waveStarted)
	{
		if (waveStarted) {
			StartCoroutine(ForceStartWave());
		}
		else {
			if (clientChallengeIndex != challengeIndex) {
				clientChallengeIndex = challengeIndex;
				clientCurrentFightIndex = waveIndex;
				CurrentFightIndex = clientCurrentFightIndex;
				StartChallenge(GameManager.GetChallenge(challengeIndex));
			}
			else if (clientCurrentFightIndex != waveIndex && !waveFinished) {
				clientSkipEndWave = true;
				clientCurrentFightIndex = waveIndex;
				CurrentFightIndex = clientCurrentFightIndex;
				BeginNextWave();
			}
			
			WaveTime = waveTime;
			TotalTime = totalTime;
			
			if (waveComplete == false && waveFinished) {
				EntityManager.StopCombat();

				GameManager.ArenaEnd = true;

				clientSkipEndWave = false;
				EndWave();
			}
		}
	}
	
	/// <summary>
	/// Runs three seconds after the host's combat-start message. If the client is still in its
	/// end-of-wave state, with control locked and the screen not faded in, it stops Entrances and
	/// does the final steps itself. Those steps are: fade in, face the start rotation, remove the
	/// black bars, give control and close the gates.
	/// </summary>
	IEnumerator ForceStartWave()
	{
		yield return new WaitForSeconds(3f);

		if (clientEndingWave && PTTRPlayer.CanControl == false && FadeScreen.CrossFadeTarget != 0f) {
			Debug.Log("Force start wave");
			if (entrancesRoutine != null)
				StopCoroutine(entrancesRoutine);

			FadeScreen.CrossFadeTarget = 0f;

			EntityManager.MainPlayer.SetRotation(CurrentChallenge.fights[CurrentFightIndex].playerStartRotation);

			ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
			icons.BlackBarsOut();

			PTTRPlayer.CanControl = true;
			CombatStarted = true;

			for (int aI = 0; aI < arenaGates.Length; aI++) {
				arenaGates[aI].Close();
			}

			EntityManager.MainPlayer.SetSpecial(0f);

			clientEndingWave = false;
			clientSkipEndWave = false;
		}
	}

	/// <summary>
	/// Host or single player only. Because EndWave sets waveComplete, the ending runs once per
	/// wave, and the new state is then sent to clients.
	/// </summary>
	void Update()
	{
		if (NetworkManager.IsSinglePlayerOrHost && wasMultiplayerAndNotHost == false) {
			if (!waveComplete) {
				if (GameManager.AllDead || AreAllEnemiesDead()) {
					EntityManager.StopCombat();

					GameManager.ArenaEnd = true;

					EndWave();

					SendArenaInfo();
				}
			}

			if (!waveComplete && CombatStarted) {
				WaveTime += Time.deltaTime;
				TotalTime += Time.deltaTime;
			}
		}
	}
	
	[ContextMenu("Small Crowd Reaction")]
	public void SmallCrowdReaction()
	{
		// Throttle example: with a 5 second gap and a last cheer at 12 s, a call at 16 s is
		// ignored and one at 17.1 s plays. Because smallCheerTime starts at 0, no small cheer
		// plays in the first 5 seconds after startup.
		if (Time.realtimeSinceStartup - MinSmallCheerTime > smallCheerTime) {
			smallCheerTime = Time.realtimeSinceStartup;

			SoundLibrary.Sound sound = SoundLibrary.GetSound(SoundNameCrowdSmallReaction);
			
			int numSources = smallCrowdSounds.Length;
			for (int sI = 0; sI < numSources; sI++) {
				// Each source gets a random start volume, fade speed and play offset, so the
				// sources do not sound in unison.
				smallCrowdSounds[sI].FadeIn(sound, startVolume: Random.Range(0f, 0.3f), delay: 0f, endVolume: 1f, loop: false, fadeSpeed: Random.Range(0.2f, 0.5f));
				smallCrowdSounds[sI].SetPlayTime(Random.Range(0f, 2f));
			}
			
			// About 5% of the crowd cheer and the rest clap; members sit down again between 3 and
			// 8 seconds later.
			CrowdGlobalReactionAnimation(Random.Range(0.3f, 0.6f), 0.05f);
			
			StartCoroutine(CrowdSitRoutine(3f, 8f));
		}
	}

	/// <summary>
	/// Plays the big reaction on every local crowd source. FullBigCrowdReacton adds the global
	/// layer and the throttle.
	/// </summary>
	void BigCrowdReaction()
	{
		SoundLibrary.Sound sound = SoundLibrary.GetSound(SoundNameCrowdBigReaction);
		
		int numSources = bigCrowdSounds.Length;
		for (int sI = 0; sI < numSources; sI++) {
			bigCrowdSounds[sI].FadeIn(sound, startVolume: Random.Range(0f, 0.3f), delay: 0f, endVolume: 1f, loop: false, fadeSpeed: Random.Range(0.2f, 0.5f));
			bigCrowdSounds[sI].SetPlayTime(Random.Range(0f, 2f));
		}
	}
	
	void BigCrowdGlobalReaction()
	{
		SoundLibrary.Sound sound = SoundLibrary.GetSound(SoundNameCrowdGlobalBigReaction);
		
		int numSources = bigCrowdGlobalSounds.Length;
		for (int sI = 0; sI < numSources; sI++) {
			bigCrowdGlobalSounds[sI].FadeIn(sound, startVolume: Random.Range(0f, 0.3f), delay: 0f, endVolume: 0.8f, loop: false, fadeSpeed: Random.Range(0.3f, 0.5f));
			bigCrowdGlobalSounds[sI].SetPlayTime(Random.Range(0f, 2f));
		}
	}

	[ContextMenu("Full Big Crowd Reaction")]
	public void FullBigCrowdReacton()
	{
		// Uses the same throttle as small reactions with a 7 second gap. About 90% of the crowd
		// cheer, which also lets senators clap.
		if (Time.realtimeSinceStartup - MinBigCheerTime > bigCheerTime) {
			bigCheerTime = Time.realtimeSinceStartup;

			BigCrowdReaction();
			
			BigCrowdGlobalReaction();

			CrowdGlobalReactionAnimation(Random.Range(0.25f, 0.4f), 0.9f);
			
			StartCoroutine(CrowdSitRoutine(5f, 8.5f));
		}
	}
	
	/// <summary>
	/// Destroys the GameObject of every registered crowd member, skipping those already destroyed.
	/// It then replaces the array, so every slot is null until SetupFight refills them.
	/// </summary>
	void DeleteCrowd()
	{
		int numCrowdTypes = (int)CharacterFaction.NUMTYPES;
		for (int cI = 0; cI < numCrowdTypes; cI++) {
			if (crowdMembers[cI] != null) {
				int numMembers = crowdMembers[cI].Count;
				for (int mI = 0; mI < numMembers; mI++) {
					if (crowdMembers[cI][mI])
						GameObject.Destroy(crowdMembers[cI][mI].gameObject);
				}
			}
		}

		crowdMembers = new List<Animator>[(int)CharacterFaction.NUMTYPES];
	}
	
	/// <summary>
	/// bigReactionAmount is each member's chance to cheer instead of clap, so 0.9 gives about nine
	/// cheers per ten members. Senators react only at 0.9 or more, each with a 40% chance. Every
	/// crowd slot must hold a list, which SetupFight ensures. Random normalized start times keep
	/// members out of step.
	/// </summary>
	public void CrowdGlobalReactionAnimation(float crossFadeTime, float bigReactionAmount)
	{
		int numCrowdTypes = (int)CharacterFaction.NUMTYPES;
		for (int cI = 0; cI < numCrowdTypes; cI++) {
			List<Animator> currentMembers = crowdMembers[cI];
			
			int numMembers = currentMembers.Count;
			for (int mI = 0; mI < numMembers; mI++) {
				if (Random.value <= bigReactionAmount)
					currentMembers[mI].CrossFade(CrowdCheerAnimations[Random.Range(0, NumCrowdCheerAnimations)], crossFadeTime, 0, Random.value);
				else
					currentMembers[mI].CrossFade(CrowdClapAnimations[Random.Range(0, NumCrowdClapAnimations)], crossFadeTime, 0, Random.value);
			}
		}

		for (int sI = 0; sI < NumSenators; sI++) {
			if (bigReactionAmount >= 0.9f && Random.value < 0.4f) {
				senators[sI].CrossFade(CrowdClapAnimations[Random.Range(0, NumCrowdClapAnimations)], crossFadeTime, 0, Random.value);
			}
		}
	}
	
	/// <summary>
	/// Gives each crowd member a random sit time between min and max seconds. Senators sit once min
	/// seconds have passed, and after that each frame seats every member whose time has come. A
	/// time of -1 marks a member already handled. Example with min 3 and max 8: a member drawn at
	/// 4.2 sits in the first frame where t reaches 4.2.
	/// </summary>
	IEnumerator CrowdSitRoutine(float min, float max)
	{
		List<Animator> animators = new List<Animator>();
		List<float> times = new List<float>();
		
		int numMembers = 0;

		int numCrowdTypes = (int)CharacterFaction.NUMTYPES;
		for (int cI = 0; cI < numCrowdTypes; cI++) {
			List<Animator> currentMembers = crowdMembers[cI];
			
			int numCrowdMembers = currentMembers.Count;
			for (int mI = 0; mI < numCrowdMembers; mI++) {
				animators.Add(currentMembers[mI]);
				times.Add(Random.Range(min, max));
				
				numMembers += 1;
			}
		}

		float t = 0f;
		while (t < min) {
			t += Time.deltaTime;
			yield return null;
		}

		for (int sI = 0; sI < NumSenators; sI++) {
			if (senators[sI] == null)
				break;
			senators[sI].CrossFade(CrowdSitAnimations[Random.Range(0, NumCrowdSitAnimations)], Random.Range(0.4f, 1.4f), 0, Random.value);
		}

		while (t < max) {
			t += Time.deltaTime;
			
			for (int mI = 0; mI < numMembers; mI++) {
				if (times[mI] >= 0f && times[mI] <= t) {
					times[mI] = -1f;
					
					if (animators[mI] == null)
						break;
					animators[mI].CrossFade(CrowdSitAnimations[Random.Range(0, NumCrowdSitAnimations)], Random.Range(0.4f, 1.4f), 0, Random.value);
				}
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// The last challenge and fight indices received from the host. Starting at byte.MaxValue makes
	/// the first real challenge index differ, so the client starts that challenge.
	/// </summary>
	[System.NonSerialized]
	private byte clientChallengeIndex = byte.MaxValue;
	[System.NonSerialized]
	private byte clientCurrentFightIndex = byte.MaxValue;

	[ContextMenu("End Wave")]
	public void EndWave()
	{
		clientEndingWave = true;
		
		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
		icons.BlackBarsIn();

		waveComplete = true;

		CombatStarted = false;

		FullBigCrowdReacton();
		
		TimeScaleManager.DesiredTimeScale = 1f;

		if (GameManager.IsDead) {
			if (CurrentFightIndex >= 0) {
				if (NetworkManager.IsSinglePlayer) {
					Debug.Log("Died in the Arena on wave " + (CurrentFightIndex + 1) + ". Attempting progress stat set to wave " + (CurrentFightIndex));
					Stats.SetProgressStatForChallengeIfImproved(GameManager.GetChallengeIndex(CurrentChallenge) + 1, CurrentFightIndex);
				}

			}
			else {
				Debug.Log("Died in the Arena on wave " + (CurrentFightIndex + 1));
			}
		}
		else {
			if (CurrentFightIndex >= CurrentChallenge.fights.Count - 1 && NetworkManager.IsSinglePlayer) {
				Stats.SetTimeStatForChallengeIfImproved(GameManager.GetChallengeIndex(CurrentChallenge) + 1, TotalTime);
				Stats.SetProgressStatForChallengeIfImproved(GameManager.GetChallengeIndex(CurrentChallenge) + 1, CurrentChallenge.fights.Count);
			}
		}

		StartCoroutine(EndWaveRoutine());
	}

	/// <summary>
	/// Waits a frame, locks control, then waits 2 s on the host or 1 s on a client, cut short by
	/// clientSkipEndWave, before the cleared sound and icons. After the last fight, or once every
	/// player is dead, it only shows the final stats. Otherwise it waits, fades to black and waits
	/// again. It then destroys voxel objects, enemies, traps, weapons and loose root rigidbodies,
	/// and shows the between-wave stats.
	/// </summary>
	IEnumerator EndWaveRoutine()
	{
		yield return null;

		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();

		PTTRPlayer.CanControl = false;
		
		// Clients collect these objects now, before the waits; the host searches only after the
		// fade. The host's arrays stay null until then.
		VoxelObject[] voxelObjects = NetworkManager.IsSinglePlayerOrHost ? null : FindObjectsOfType<VoxelObject>();
		Enemy[] enemies = NetworkManager.IsSinglePlayerOrHost ? null : FindObjectsOfType<Enemy>();
		Weapon[] weapons = NetworkManager.IsSinglePlayerOrHost ? null : FindObjectsOfType<Weapon>();
		WeaponChild[] weaponChilds = NetworkManager.IsSinglePlayerOrHost ? null : FindObjectsOfType<WeaponChild>();
		Rigidbody[] rigidbodies = NetworkManager.IsSinglePlayerOrHost ? null : FindObjectsOfType<Rigidbody>();
		Trap[] trapCs = NetworkManager.IsSinglePlayerOrHost ? null : FindObjectsOfType<Trap>();
		
		float t = NetworkManager.IsSinglePlayerOrHost ? 2f : 1f;
		while (t > 0f && clientSkipEndWave == false) {
			t -= Time.deltaTime;
			yield return null;
		}
		
		JALVIRIOSoundManager.PlayOneShot2D("ArenaWaveCleared");
		
		LevelMusic.SetMusicType(LevelMusic.MusicType.Ambient);
		
		icons.skipEndWaveRoutine = clientSkipEndWave;
		icons.EndWaveAnimation(CurrentFightIndex + 1);
		
		// After the final fight the arena is left as it is, and no next wave starts from this
		// routine.
		if (GameManager.AllDead || CurrentFightIndex >= CurrentChallenge.fights.Count - 1) {
			ArenaStatsUI stats = statsObject.GetComponent<ArenaStatsUI>();
			stats.Show(true);
		}
		else {
			t = NetworkManager.IsSinglePlayerOrHost ? 3f : 2f;
			while (t > 0f && clientSkipEndWave == false) {
				t -= Time.deltaTime;
				yield return null;
			}
			
			FadeScreen.CrossFadeTarget = 1f;
			
			t = NetworkManager.IsSinglePlayerOrHost ? 3f : 2f;
			while (t > 0f && clientSkipEndWave == false) {
				t -= Time.deltaTime;
				yield return null;
			}

			if (NetworkManager.IsSinglePlayerOrHost) {
				voxelObjects = FindObjectsOfType<VoxelObject>();
			}
			if (NetworkManager.IsSinglePlayerOrHost) {
				enemies = FindObjectsOfType<Enemy>();
			}
			
			int voxelObjectsLength = voxelObjects.Length;
			int enemiesLength = enemies.Length;
			
			for (int i = 0; i < voxelObjectsLength; ++i) {
				if (voxelObjects[i] != null)
					GameObject.Destroy((voxelObjects[i] as Component).gameObject);
			}
			for (int i = 0; i < enemiesLength; ++i) {
				if (enemies[i] != null)
					GameObject.Destroy((enemies[i] as Component).gameObject);
			}
			
			// Clients destroy every Trap in the scene, because the traps array is filled only on
			// the host in SetupFight. The host destroys the trap objects it kept.
			if (NetworkManager.IsMultiplayerAndNotHost) {
				int trapsLength = trapCs.Length;
				for (int i = 0; i < trapsLength; ++i) {
					if (trapCs[i] != null)
						GameObject.Destroy(trapCs[i].gameObject);
				}
			}
			else {
				int trapsLength = traps.Length;
				for (int i = 0; i < trapsLength; ++i) {
					if (traps[i] != null)
						GameObject.Destroy(traps[i]);
				}
			}
			
			// The held weapon is dropped first, so the weapon sweep below destroys it too.
			if (EntityManager.MainPlayer.CurrentWeapon()) {
				EntityManager.MainPlayer.DropWeapon(false);
			}

			if (NetworkManager.IsSinglePlayerOrHost) {
				weapons = FindObjectsOfType<Weapon>();
			}
			for (int i = 0; i < weapons.Length; ++i) {
				if (weapons[i] != null)
					GameObject.Destroy(weapons[i].gameObject);
			}
			
			if (NetworkManager.IsSinglePlayerOrHost) {
				weaponChilds = FindObjectsOfType<WeaponChild>();
			}
			for (int i = 0; i < weaponChilds.Length; ++i) {
				if (weaponChilds[i] != null)
					GameObject.Destroy(weaponChilds[i].gameObject);
			}
			
			if (NetworkManager.IsSinglePlayerOrHost) {
				rigidbodies = FindObjectsOfType<Rigidbody>();
			}
			int numRBodies = rigidbodies.Length;
			for (int i = 0; i < numRBodies; ++i) {
				// Only root objects are considered, and any that have a PTTRPlayer in their
				// parents are kept.
				if (rigidbodies[i] && rigidbodies[i].transform.parent == null) {
					if (rigidbodies[i].transform.GetComponentInParent<PTTRPlayer>()) {
						continue;
					}
					if (rigidbodies[i].transform.parent == null) {
						GameObject.Destroy(rigidbodies[i].gameObject);
					}
					else {
						GameObject.Destroy(rigidbodies[i].transform.root.gameObject);
					}
				}
			}

			ArenaStatsUI stats = statsObject.GetComponent<ArenaStatsUI>();
			stats.Show(false);
		}

		// Cleared last, so the next wave's end routine does not start out skipping its waits.
		clientSkipEndWave = false;
		clientEndingWave = false;
	}
	
	public void BeginNextWave()
	{
		StartCoroutine(BeginNextWaveRoutine());
	}
	
	/// <summary>
	/// Clients first wait for their end-of-wave routine to finish. The state is sent both before
	/// and after the fight begins, so clients receive the new index. Then the stats are hidden and
	/// the wave intro plays.
	/// </summary>
	public IEnumerator BeginNextWaveRoutine()
	{
		while (NetworkManager.IsMultiplayerAndNotHost && clientEndingWave) {
			yield return null;
		}

		SendArenaInfo();
		
		ArenaStatsUI stats = statsObject.GetComponent<ArenaStatsUI>();
		stats.Hide();
		
		BeginNextFight();

		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
		icons.skipEndWaveRoutine = false;
		icons.StartWaveAnimation(CurrentFightIndex);
		
		StartWave();

		SendArenaInfo();
	}

	[ContextMenu("Begin Next Fight")]
	public void BeginNextFight()
	{
		for (int aI = 0; aI < arenaGates.Length; aI++) {
			arenaGates[aI].SnapOpen();
		}

		LevelProgression.Instance.Reset();

		if (NetworkManager.IsSinglePlayerOrHost) {
			CurrentFightIndex++;
		}
		
		waveComplete = false;
		GameManager.ArenaEnd = false;
		WaveTime = 0f;

		SendArenaInfo();

		SetupFight(CurrentChallenge.fights[CurrentFightIndex]);
	}

	[ContextMenu("Start Wave")]
	public void StartWave()
	{
		Debug.Log("Start Wave");
		if (EntityManager.MainPlayer.IsDead()) {
			EntityManager.MainPlayer.SetHealth(0.5f);
		}
		else {
			EntityManager.MainPlayer.SetHealth(Mathf.Clamp01(EntityManager.MainPlayer.health + 0.5f));
		}

		entrancesRoutine = StartCoroutine(Entrances());
	}
	
	/// <summary>
	/// Rebuilds the arena for one fight. It clears the crowd and places the player, then builds
	/// trap tiles on the floor grid. On the host it also spawns enemies and weapons. Last, it fills
	/// the crowd sections with the enemy types present.
	/// </summary>
	public void SetupFight(Challenge.Fight fight)
	{
		DeleteCrowd();

		int numTraps = fight.traps.Count;
		int numEnemies = fight.enemies.Count;
		int numWeapons = fight.weapons.Count;

		Level.Instance.enemiesPickRandomTargetsFirstChange = fight.pickRandomPersonFirstChance;

		if (EntityManager.MainPlayerTransform) {
			// The height is forced to 1 on the stored fight data itself. In multiplayer each
			// player moves along their right vector by StartPositionIndex minus one. Index 0
			// stands one unit left, index 1 on the start point, and index 2 one unit right.
			fight.playerStartPosition.y = 1f;
			EntityManager.MainPlayerTransform.position = fight.playerStartPosition;
			EntityManager.MainPlayer.SetRotation(fight.playerStartRotation);

			if (NetworkManager.IsMultiplayer) {
				EntityManager.MainPlayerTransform.position = fight.playerStartPosition - EntityManager.MainPlayerTransform.right + EntityManager.MainPlayerTransform.right * PlayerStartPositions.StartPositionIndex;
			}
		}
		
		FloorGrid floorGrid = FindObjectOfType<FloorGrid>();
		floorGrid.SetupFloorMesh();

		traps = new GameObject[numTraps];
		for (int tI = 0; tI < numTraps; tI++) {
			ChallengeTrap challengeTrap = fight.traps[tI];
			GameObject newTrapObj;

			// Every machine creates the tile. Only the host sets up its Trap component and keeps
			// the object, calling Sync after all the fields are set.
			if (!floorGrid.CreateTile(challengeTrap.positionX, challengeTrap.positionZ, challengeTrap.rotation, challengeTrap.type, out newTrapObj)) {
				Debug.LogError("Could not create tile: " + challengeTrap.positionX + ", " + challengeTrap.positionZ + ", " + challengeTrap.type);
			}

			if (NetworkManager.IsSinglePlayerOrHost) {
				Trap trapScript = newTrapObj.GetComponent<Trap>();
				trapScript.timedActivation = challengeTrap.timer;
				trapScript.touchActivation = challengeTrap.pressurePlate;
				trapScript.timeToBeActive = challengeTrap.activeTime;
				trapScript.timeToActivate = challengeTrap.inactiveTime;
				trapScript.nextStateProgress = challengeTrap.startTimeOffset;
				trapScript.spinSpeed = trapScript.spinSpeed * challengeTrap.spinSpeed;
				trapScript.playSounds = challengeTrap.playSounds;
				trapScript.navmeshCut = challengeTrap.navmeshCut;
				trapScript.Sync();
				traps[tI] = newTrapObj;
			}
		}
		
		// The floor mesh is built only after all trap tiles exist.
		floorGrid.CreateFloorMesh();

		List<ChallengeEnemy.Type> crowdTypes = new List<ChallengeEnemy.Type>(10);
		
		LevelProgression.Instance.Reset();
		// Progression is reset again before this fight's enemy count is set.
		LevelProgression.Instance.SetNumEnemies(numEnemies, 0);
		
		enemies = new Enemy[numEnemies];
		
		// On the host, enemies spawn at the computed positions facing the arena origin, because
		// LookRotation(-position.normalized) points from their configured position toward (0,0,0).
		// Each gets its index and a random seed from 1 to 19999.
		Vector3[] startPositions = ArenaSetup.FindStartPositionsForEnemies(fight.enemies);
		for (int eI = 0; eI < numEnemies; eI++) {
			ChallengeEnemy enemy = fight.enemies[eI];
			if (NetworkManager.IsSinglePlayerOrHost) {
				EntityManager.SpawnEnemy(startPositions[eI], Quaternion.LookRotation(-enemy.position.normalized), enemy.enemySettings, enemy.appearance, null, enemy.weapon, enemy.bodyType, 
				    enemyIndex: eI, randomSeed: UnityEngine.Random.Range(1, 20000));
			}

			// Collects the distinct enemy types on every machine, for the crowd below.
			if (!crowdTypes.Contains(enemy.type))
				crowdTypes.Add(enemy.type);
		}

		if (NetworkManager.IsSinglePlayerOrHost) {
			for (int wI = 0; wI < numWeapons; wI++) {
				ChallengeWeapon challengeWeapon = fight.weapons[wI];
				EntityManager.CreateWeapon(challengeWeapon.weapon.GetComponent<Weapon>(), challengeWeapon.position, challengeWeapon.rotation);
			}
		}

		for (int cI = 0, endCI = (int)CharacterFaction.NUMTYPES; cI < endCI; ++cI) {
			crowdMembers[cI] = new List<Animator>();
		}

		int numCrowdTypes = crowdTypes.Count;
		
		CrowdSection[] sections = FindObjectsOfType<CrowdSection>();
		int numSections = sections.Length;
		for (int sI = 0; sI < numSections; sI++) {
			// Crowd size per section is floor(Lerp(unpopularCrowd, popularCrowd, popularity));
			// with 1, 12 and popularity 0.5 that is floor(6.5) = 6. With no enemies every section
			// gets Random with 0; otherwise each section picks one type present in the fight and
			// passes 0.75.
			if (numCrowdTypes == 0) {
				sections[sI].CreateCrowd(Mathf.FloorToInt(Mathf.Lerp(unpopularCrowd, popularCrowd, fight.popularity)), ChallengeEnemy.Type.Random, 0f, this);
			}
			else {
				sections[sI].CreateCrowd(Mathf.FloorToInt(Mathf.Lerp(unpopularCrowd, popularCrowd, fight.popularity)), crowdTypes[Random.Range(0, numCrowdTypes)], 0.75f, this);
			}
		}
	}

	/// <summary>
	/// Fills the static Enemy.instanceSettings for the fight enemy at enemyIndex and sets
	/// Enemy.readFromInstanceSettings. Settings from an EnemySettings asset win over inline ones.
	/// Faction, appearance and the inverted dontAttackPlayerFirst are applied on top, and a missing
	/// appearance falls back to one chosen for the enemy type.
	/// </summary>
	public static void SetupSettingsForEnemy(int enemyIndex)
	{
		Challenge.Fight fight = CurrentChallenge.fights[CurrentFightIndex];
		ChallengeEnemy enemy = fight.enemies[enemyIndex];
		
		Enemy.readFromInstanceSettings = true;
		Enemy.instanceSettings = new Enemy.EnemyInstanceSettings();
		
		Enemy.EnemyInstanceSettings enemy_enemySettings = enemy.enemySettings != null ? enemy.enemySettings.enemyInstanceSettings : enemy.enemyInstanceSettings;
		
		EnemySettings.Copy(ref enemy_enemySettings, ref Enemy.instanceSettings);
		Enemy.instanceSettings.faction = enemy.faction;
		Enemy.instanceSettings.appearance = enemy.appearance;
		Enemy.instanceSettings.attackPlayerFirst = !(enemy.dontAttackPlayerFirst);
		
		if (enemy.appearance == null && enemy.type != ChallengeEnemy.Type.NUMTYPES) {
			Enemy.instanceSettings.appearance = EntityManager.Instance.GetAppearanceForEnemyType(enemy.type);
		}
	}
	
	/// <summary>
	/// Host only. Creates a new GameObject at the configured position and rotation to serve as the
	/// enemy's start target. It turns off avoidance and nav-agent gravity, which Entrances turns
	/// back on after the gates close, and stores the enemy at its index in the instance's array.
	/// </summary>
	public static void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		if (NetworkManager.IsSinglePlayerOrHost) {
			Challenge.Fight fight = CurrentChallenge.fights[CurrentFightIndex];
			ChallengeEnemy challengeEnemy = fight.enemies[enemyIndex];
			
			GameObject dummyObject = new GameObject("DummyObject");
			dummyObject.transform.position = challengeEnemy.position;
			dummyObject.transform.rotation = challengeEnemy.rotation;
			
			enemy.startTarget = dummyObject.transform;

			enemy.DoAvoidance = false;
			enemy.ApplyGravityToNavAgent = false;
			
			Instance.enemies[enemyIndex] = enemy;
		}
	}

	/// <summary>
	/// Intro sequence. Clients first wait up to 6 seconds for their end routine. The player turns
	/// to the start rotation, and the host teleports enemies that have no path to their start
	/// target. On the host it waits 2 s, fades in, waits 5 s, closes the gates, then after 1.3 s
	/// gives control and starts combat; clients wait 1 s and 4.5 s instead. The host then sends a
	/// wave-started message half a second later.
	/// </summary>
	IEnumerator Entrances()
	{
		System.DateTime startTime = System.DateTime.Now;
		while (NetworkManager.IsMultiplayerAndNotHost && (clientEndingWave && (System.DateTime.Now - startTime).TotalSeconds < 6)) {
			yield return null;
		}

		PTTRPlayer.CanControl = false;

		yield return null;

		EntityManager.MainPlayer.SetRotation(CurrentChallenge.fights[CurrentFightIndex].playerStartRotation);

		yield return null;

		int numEnemies = enemies.Length;
		if (NetworkManager.IsSinglePlayerOrHost) {
			for (int eI = 0; eI < numEnemies; eI++) {
				if (enemies[eI].HasPath() == false) {
					enemies[eI].Teleport(enemies[eI].startTarget.position);
					enemies[eI].transform.rotation = enemies[eI].startTarget.rotation;
				}
			}
		}
		
		if (NetworkManager.IsSinglePlayerOrHost) {
			yield return new WaitForSeconds(2f);
		}
		else {
			yield return new WaitForSeconds(1f);
		}
		
		FadeScreen.CrossFadeTarget = 0f;

		if (NetworkManager.IsSinglePlayerOrHost) {
			yield return new WaitForSeconds(5f);
		}
		else {
			yield return new WaitForSeconds(4.5f);
		}

		for (int aI = 0; aI < arenaGates.Length; aI++) {
			arenaGates[aI].Close();
		}

		yield return new WaitForSeconds(1.3f);
		
		if (NetworkManager.IsSinglePlayerOrHost) {
			for (int eI = 0; eI < numEnemies; eI++) {
				enemies[eI].DoAvoidance = true;
				enemies[eI].ApplyGravityToNavAgent = true;
			}
		}
		
		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
		icons.BlackBarsOut();
		
		PTTRPlayer.CanControl = true;
		CombatStarted = true;

		if (NetworkManager.IsSinglePlayerOrHost) {
			EntityManager.StartCombat();
		}
		
		EntityManager.MainPlayer.SetSpecial(0f);

		if (NetworkManager.IsMultiplayerAndHost) {
			yield return new WaitForSeconds(0.5f);
			SendArenaInfo(true);
		}
	}
	
	/// <summary>
	/// The faction's list must already exist, which SetupFight arranges before creating the crowd.
	/// New members start in a random sit animation.
	/// </summary>
	public void AddCrowdMember(Animator animator, CharacterFaction type)
	{
		crowdMembers[(int)type].Add(animator);
		animator.CrossFade(CrowdSitAnimations[Random.Range(0, NumCrowdSitAnimations)], 0.2f, 0, Random.value);
	}
	
	/// <summary>
	/// Maps enemy types to crowd factions. Types not listed, such as Random, Chef, Pimp and Cook,
	/// fall back to Biker.
	/// </summary>
	public static CharacterFaction GetFactionOfType(ChallengeEnemy.Type type)
	{
		CharacterFaction fac = CharacterFaction.Biker;
		
		if (type == ChallengeEnemy.Type.Biker || type == ChallengeEnemy.Type.BikerBoss || type == ChallengeEnemy.Type.Boxer) {
			fac = Arena.CharacterFaction.Biker;
		}
		else if (type == ChallengeEnemy.Type.Disco || type == ChallengeEnemy.Type.DiscoBoss || type == ChallengeEnemy.Type.DiscoBouncer) {
			fac = Arena.CharacterFaction.Disco;
		}
		else if (type == ChallengeEnemy.Type.Prisoner || type == ChallengeEnemy.Type.MusclePrisoner || type == ChallengeEnemy.Type.BigPrisoner) {
			fac = Arena.CharacterFaction.Prisoner;
		}
		else if (type == ChallengeEnemy.Type.PrisonGuard || type == ChallengeEnemy.Type.PrisonRiotGuard) {
			fac = Arena.CharacterFaction.PrisonGuard;
		}
		else if (type == ChallengeEnemy.Type.Pirate || type == ChallengeEnemy.Type.PirateCaptain || type == ChallengeEnemy.Type.DarkPirate || type == ChallengeEnemy.Type.Blackbeard) {
			fac = Arena.CharacterFaction.Pirate;
		}

		return fac;
	}
}
