/*
 * Counts a level's enemies, tracks elapsed time and the fraction killed, and fires ProgressStages
 * when their time, kill or after-stage conditions are met. Triggering a stage wakes its zones and
 * enemies and spawns its waves. Only the single player game or the host runs the counting and
 * triggering. Clients instead read the remaining and total counts pushed to them through
 * SetClientEnemiesRemaining. It also drives the end-of-level camera, which cycles through a list
 * of positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TNet;
using Beebyte.Obfuscator;

public class LevelProgression : MonoBehaviour {

	/// <summary>
	/// Set in both Awake and OnEnable and never cleared here, so it points at the last instance
	/// enabled.
	/// </summary>
	public static LevelProgression Instance=null;

	public ProgressStage[] stages;

	/// <summary>
	/// These properties read and write the Secure wrappers created in Awake, so they can't be used
	/// before Awake has run.
	/// </summary>
	public float time {get{return STime.GetValue();} set{STime.SetValue(value);}}
	public float killsP {get{return SKillsP.GetValue();} set{SKillsP.SetValue(value);}}
	public float killsNonWaveP {get{return SKillsNonWaveP.GetValue();} set{SKillsNonWaveP.SetValue(value);}}
	public int totalEnemies {get{return STotalEnemies.GetValue();}set{STotalEnemies.SetValue(value);}}
	public int totalEnemiesNonWave {get{return STotalEnemiesNonWave.GetValue();}set{STotalEnemiesNonWave.SetValue(value);}}

	/// <summary>
	/// Reciprocals are cached so Update multiplies instead of dividing. With 20 enemies this is
	/// 0.05, and 10 kills gives killsP 0.5.
	/// </summary>
	float totalEnemiesRecip=1f;
	float totalEnemiesNonWaveRecip=1f;
	/// <summary>
	/// Start overwrites this with the local count only while it is still 500 or more. A lower value
	/// set earlier by SetClientEnemiesRemaining is kept.
	/// </summary>
	int clientEnemiesRemaining=500;
	SecureFloat STime;
	SecureFloat SKillsP;
	SecureFloat SKillsNonWaveP;
	SecureInt STotalEnemies;
	SecureInt STotalEnemiesNonWave;
	int clientTotalEnemies=0;

	public Transform[] levelCompleteCameraPositions;
	int cameraIndex=0;

	public Dictionary<string,float> StageTimes=new Dictionary<string, float>(10);

	public static void SetClientEnemiesRemaining(int remaining, int total)
	{
		if (Instance){
			Instance.clientEnemiesRemaining=remaining;
			Instance.clientTotalEnemies=total;
		}
	}

	public static int EnemiesRemaining {
		get{ 
			if (Instance){
				if (NetworkManager.IsMultiplayerAndNotHost){
					return Instance.clientEnemiesRemaining;
				}
				// With no enemies counted, this returns 0 for user-generated levels and -1
				// otherwise. For example, 16 enemies with 5 killed returns 11.
				if (Instance.totalEnemies==0){return GameManager.IsUGC ? 0 : -1;}
				return Instance.totalEnemies-CharacterManager.EnemiesKilled;
			}
			return -1;
		}
	}

	public static int TotalEnemies {
		get{ 
			if (Instance){
				if (NetworkManager.IsMultiplayerAndNotHost){
					return Instance.clientTotalEnemies;
				}
				return Instance.totalEnemies;
			}
			return 0;
		}
	}

	void Awake(){
		STime=new SecureFloat(0f);
		SKillsP=new SecureFloat(0f);
		SKillsNonWaveP=new SecureFloat(0f);
		STotalEnemies=new SecureInt(0);
		STotalEnemiesNonWave=new SecureInt(0);
		Instance = this;
	}

	void OnEnable(){
			Instance = this;
	}

	// Use this for initialization
	void Start () {
		// Enemies already in the scene count as non-wave enemies. Wave sizes are then added to the
		// total only. For example, 8 placed enemies and waves of 5 and 3 give a total of 16 and a
		// non-wave count of 8.
		totalEnemies=0;
		Enemy[] enemies = FindObjectsOfType<Enemy>();
		totalEnemies+=enemies.Length;
		totalEnemiesNonWave = totalEnemies;
		if (clientEnemiesRemaining>=500){
			clientEnemiesRemaining=totalEnemies;
		}
		
		for (int i=0, iMax=stages.Length; i<iMax; i++){
			ProgressStage stage=stages[i];
			if (!string.IsNullOrEmpty(stage.stageName)){
				// Named stages start at infinity. This makes time minus the stage time negative,
				// so an after-stage condition can't pass until the named stage has triggered.
				StageTimes[stage.stageName]=float.PositiveInfinity;
			}
			Wave[] waves=stage.waves;
			if (waves!=null){
				for (int wi=0, wiMax=waves.Length; wi<wiMax; wi++){
					totalEnemies+=waves[wi].numEnemies;
				}
			}
		}
		totalEnemiesRecip=1f/totalEnemies;
		totalEnemiesNonWaveRecip=1f/totalEnemiesNonWave;

		// The host syncs match info only after the counts above are final.
		if (NetworkManager.IsMultiplayerAndHost){
			NetSceneManager.Instance.MatchInfoSync();
		}

	}

	public void Reset(){
		time=0f;
		killsNonWaveP=0f;
		killsP=0f;
		CharacterManager.EnemiesKilled=0;
	}

	public void SetNumEnemies(int numEnemies, int numWaveEnemies=0){
		Debug.Log("SetNumEnemies: "+numEnemies+", Num Wave Enemies: "+numWaveEnemies);
		// The total includes wave enemies, and the non-wave count does not. A zero count gets a
		// reciprocal of 0 instead of a division by zero.
		totalEnemies=numEnemies+numWaveEnemies;
		totalEnemiesNonWave=numEnemies;
		if (totalEnemies>0){
			totalEnemiesRecip=1f/totalEnemies;
		}else{
			totalEnemiesRecip=0;
		}
		if (totalEnemiesNonWave>0){
			totalEnemiesNonWaveRecip=1f/totalEnemiesNonWave;
		}else{
			totalEnemiesNonWaveRecip=0;
		}
		if (totalEnemies==0){
			// With no enemies at all, the kill fraction is set to full, which AreAllEnemiesDead
			// reads as all dead.
			killsP=1f;
		}
	}

	public bool AreAllEnemiesDead(){
		if (NetworkManager.IsMultiplayerAndNotHost){
			return clientEnemiesRemaining<=0;
		}
		return killsP>=1f;
	}
	
	void Update () 
	{
		// Time and kill fractions only advance on the single player game or the host, and only
		// once EveryoneIsAngry is true.
		if (NetworkManager.IsSinglePlayerOrHost && EntityManager.EveryoneIsAngry)
		{
			time += Time.deltaTime;
			killsP = CharacterManager.EnemiesKilled*totalEnemiesRecip;
			killsNonWaveP = CharacterManager.EnemiesKilled*totalEnemiesNonWaveRecip;

			for (int i=0, iMax=stages.Length; i<iMax; i++)
			{
				ProgressStage stage=stages[i];
				if (!stage.hasTriggered)
				{
					// The conditions are checked in order, and any one of them fires the stage. A
					// value of zero or less (the default is -1) turns a condition off.
					// triggerAfterStage must name a stage in stages, or the dictionary lookup
					// throws KeyNotFoundException.
					if (stage.time > 0.0f && stage.time <= time)
						TriggerStage(stage);
					else if (stage.kills > 0.0f && stage.kills <= killsP)
						TriggerStage(stage);
					else if (stage.nonWaveKills>0f && stage.nonWaveKills<=killsNonWaveP)
						TriggerStage(stage);
					else if (!string.IsNullOrEmpty(stage.triggerAfterStage) && stage.timeAfterStage>0f && stage.timeAfterStage<=(time-StageTimes[stage.triggerAfterStage]))
						TriggerStage(stage);
				}
			}
		}		
	}

	void TriggerStage(ProgressStage stage)
	{
		// The hasTriggered flag makes a stage fire at most once. The trigger time is recorded in
		// StageTimes for later after-stage checks.
		if (!stage.hasTriggered)
		{
			Debug.Log(GameManager.CurrentLevel+" TriggerState "+stage.stageName);
			stage.hasTriggered = true;
			if (!string.IsNullOrEmpty(stage.stageName)){
				StageTimes[stage.stageName]=time;
			}
			EnemyTriggerZone[] stageZones=stage.zones;
			if (stageZones!=null){
				for (int i=0, iMax=stageZones.Length; i<iMax; i++)
				{
					if (stageZones[i]!=null){
						stageZones[i].Trigger();
					}
				}
			}
			
			Enemy[] stageEnemies=stage.enemies;
			if (stageEnemies!=null){
				for (int i=0, iMax=stageEnemies.Length; i<iMax; i++)
				{
					stageEnemies[i].StartCombat(0.3f, true);
				}
			}
			
			if (stage.waves!=null){
				for (int i=0, iMax=stage.waves.Length; i<iMax; i++){
					SpawnWave(stage.waves[i]);
				}
			}
		}
	}

	void SpawnWave(Wave wave){
		StartCoroutine(SpawnWaveRoutine(wave));
	}

	/// <summary>
	/// Spawns one enemy per frame and cycles the spawn points in turn. For 5 enemies at 2 points,
	/// the points used are 0, 1, 0, 1, 0. spawnPoints must hold at least one entry, or the modulo
	/// divides by zero.
	/// </summary>
	IEnumerator SpawnWaveRoutine(Wave wave){
		int numEnemies=wave.numEnemies;
		int spawnIndex=0;
		int numSpawnPoints=wave.spawnPoints.Length;
		
		for (int iE=0; iE<numEnemies; iE++){
			EntityManager.SpawnEnemy(wave.spawnPoints[spawnIndex], wave.enemySettingsAsset, wave.enemyAppearanceAsset, null, wave.weapon, wave.bodyType, 0);
			spawnIndex=(spawnIndex+1)%numSpawnPoints;
			yield return null;
		}
	}

	public void StartWinRoutine()
	{
		// The coroutine is started by its string name, so StopEndCameraRoutine can stop it by that
		// same name.
		StartCoroutine("EndCameraRoutine");
	}
	
	public void StartEndCameraRoutine()
	{
		StartCoroutine("EndCameraRoutine");
	}
	
	public void StopEndCameraRoutine()
	{
		StopCoroutine("EndCameraRoutine");
	}
	
	[SkipRename]
	IEnumerator EndCameraRoutine()
	{
		// Frees the camera from the player, sets the time scale to 1, and then shows the current
		// camera position.
		CameraManager.SeparateCameraFromPlayer();
		TimeScaleManager.SetTimeScale(1f, 0f);
		
		float cameraTime = 5.0f;

		int numCameraPositions=levelCompleteCameraPositions.Length;
		CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
		
		// Only in single player, or when everyone is dead, does the camera cycle to the next
		// position every 5 seconds while this component is enabled. cameraIndex is shared with the
		// spectator methods below.
		if (NetworkManager.IsSinglePlayer || GameManager.AllDead){
			while (enabled)
			{
				float t = cameraTime;
				while (t > 0.0f)
				{
					t -= Time.deltaTime;
					yield return null;
				}
				
				cameraIndex++;
				if (cameraIndex >= numCameraPositions)
					cameraIndex = 0;
				
				CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
			}
		}
	}

	public void NextSpectatorCameraPosition(){
		// Wraps around: with 3 positions, index 2 goes to 0, and in the method below index 0 goes
		// back to 2.
		cameraIndex++;
		if (cameraIndex >= levelCompleteCameraPositions.Length)
			cameraIndex = 0;
		CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
	}

	public void PreviousSpectatorCameraPosition(){
		cameraIndex--;
		if (cameraIndex < 0)
			cameraIndex = levelCompleteCameraPositions.Length-1;
		CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
	}

	[System.Serializable]
	public class ProgressStage
	{
		public string stageName=string.Empty;
		public float time = -1.0f;
		public float kills = -1.0f;
		public float nonWaveKills = -1f;
		public EnemyTriggerZone[] zones;
		public Enemy[] enemies;
		public bool hasTriggered = false;
		public Wave[] waves;
		public string triggerAfterStage=string.Empty;
		public float timeAfterStage=-1f;
	}

	[System.Serializable]
	public class Wave
	{
		public Transform[] spawnPoints;
		public int numEnemies;
		public Enemy.EnemyInstanceSettings enemySettings;
		public EnemySettings enemySettingsAsset;
		public EnemyAppearance enemyAppearanceAsset;
		public Weapon weapon;
		public Enemy.BodyType bodyType;
	}

}
