/*
 * Shows a notice for 10 seconds when the level starts, and keeps two text meshes in step with
 * WorldButtonSpawner's enemy and weapon spawn counts.
 */
using UnityEngine;

public class SandboxLevel : MonoBehaviour
{
    public SimpleTextMesh enemiesSpawnedText;
    public SimpleTextMesh weaponsSpawnedText;

    private int previousNumSpawnedEnemies = 0;
    private int previousNumSpawnedWeapons = 0;

    void Start()
    {
        DebugInfo.ShowInfo("The Sandbox level is a bonus level for testing.\nIt will evolve and be added to throughout Early Access", 10f);
    }

    void Update()
    {
        // Text is rebuilt only when a count changes; as the cached counts start at 0, the labels
        // keep their scene text until a count first differs from 0.
        if(previousNumSpawnedEnemies != WorldButtonSpawner.SpawnedEnemyCount)
        {
            previousNumSpawnedEnemies = WorldButtonSpawner.SpawnedEnemyCount;
            enemiesSpawnedText.text = string.Format("{0}/{1} ENEMIES SPAWNED\nRESTART LEVEL TO RESET ", previousNumSpawnedEnemies, WorldButtonSpawner.MaxEnemySpawns);
            enemiesSpawnedText.FullUpdate();
        }
        if(previousNumSpawnedWeapons != WorldButtonSpawner.SpawnedWeaponCount)
        {
            previousNumSpawnedWeapons = WorldButtonSpawner.SpawnedWeaponCount;
            weaponsSpawnedText.text = string.Format("{0}/{1} WEAPONS SPAWNED\nRESTART LEVEL TO RESET ", previousNumSpawnedWeapons, WorldButtonSpawner.MaxWeaponSpawns);
            weaponsSpawnedText.FullUpdate();
        }
    }
}
