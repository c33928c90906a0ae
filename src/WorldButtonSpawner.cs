/*
 * On each press, spawns up to numWeaponsToSpawn random weapons and numEnemiesToSpawn random
 * enemies into the spawn area. Each kind is capped by static counters that every spawner shares.
 */
using UnityEngine;

public class WorldButtonSpawner : WorldButtonAction {

    /// <summary>
    /// The shown code only ever increases these counters, so the caps of 100 apply across all
    /// spawner buttons together.
    /// </summary>
    public static int SpawnedEnemyCount;
    public static int SpawnedWeaponCount;
    public static int MaxEnemySpawns = 100;
    public static int MaxWeaponSpawns = 100;

    public SpawnArea spawnArea;
    public int numWeaponsToSpawn;
    public Weapon[] weapons;
    public int numEnemiesToSpawn;
    /// <summary>
    /// The three arrays after this one run parallel to it by index; if an array is shorter, the
    /// missing entries keep their defaults.
    /// </summary>
    public EnemySettings[] enemyTypes2;
    public Enemy.BodyType[] enemyTypes2BodyTypes;
    public int[] enemyTypes2Factions;
    public EnemyNonCombatAnimation[] enemyTypes2Animations;
    
    
    public override void DoPressAction()
    {

        if (weapons != null && weapons.Length > 0)
        {
            for (int i = 0; i < numWeaponsToSpawn; i++)
            {
            	// Iterations past the cap are skipped without ending the loop. For example, with
            	// 98 weapons spawned and 5 requested, only 2 appear.
            	if( SpawnedWeaponCount < MaxWeaponSpawns ){
                spawnArea.SpawnWeapon(weapons[Random.Range(0, weapons.Length)], 1);
				SpawnedWeaponCount++;
				}
            }
        }

        if (enemyTypes2 != null && enemyTypes2.Length > 0)
        {
            for (int i = 0; i < numEnemiesToSpawn; i++)
            {
            	if( SpawnedEnemyCount < MaxEnemySpawns ){
                // One index picks the settings, body type, faction and animation together, so the
                // parallel arrays stay matched.
                int enemySettingsIndex = Random.Range(0, enemyTypes2.Length);
                Enemy.BodyType bodyType = Enemy.BodyType.Normal;
                if (enemyTypes2BodyTypes.Length > enemySettingsIndex)
                {
                    bodyType = enemyTypes2BodyTypes[enemySettingsIndex];
                }
                
                Enemy.AdditionalSpawnInfo spawnInfo = new Enemy.AdditionalSpawnInfo();
                if (enemyTypes2Factions.Length > enemySettingsIndex)
                {
                    spawnInfo.faction = (short)enemyTypes2Factions[enemySettingsIndex];
                }
                if (enemyTypes2Animations.Length > enemySettingsIndex)
                {
                    spawnInfo.nonCombatAnimation = EntityManager.Instance.EnemyNonCombatAnimationIndex(enemyTypes2Animations[enemySettingsIndex]);
                    // When EntityManager does not find the animation and returns -1, the index is
                    // stored as 32767, the largest short value.
                    if (spawnInfo.nonCombatAnimation == -1)
                    {
                        spawnInfo.nonCombatAnimation = 32767;
                    }
                }

                spawnArea.SpawnEnemies(enemyTypes2[enemySettingsIndex].enemyInstanceSettings, 1, spawnInfo, bodyType);
                SpawnedEnemyCount++;
            	}
              
            }
        }
    }
    
    public override void DoUnpressAction()
    {

    }
}
