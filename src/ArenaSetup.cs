/*
 * Populates the arena for one fight. Setup instantiates trap prefabs on floor-grid tiles and
 * weapon prefabs at their stored poses, all parented under the object named ChallengeObjects.
 * Clear destroys that object and recreates it empty under ChallengeObjectsBase, so running Clear
 * then Setup rebuilds a fight from scratch. A fixed table of start positions, with nearest-free
 * matching, assigns enemies to spawn spots.
 */
using System.Collections.Generic;
using UnityEngine;

using Type = Arena.ChallengeEnemy.Type;

public class ArenaSetup : MonoBehaviour
{
    /// <summary>
    /// 76 spots: two mirrored clusters of 22 at z 32 to 42 and z -32 to -42, then four diagonal
    /// lines of 8 at x ±21 to ±28. Order matters, because ties in distance go to the lower index.
    /// </summary>
    public static Vector3[] StartPositions = new Vector3[]
    {
        new Vector3(-2, 0, 32), new Vector3(0, 0, 32), new Vector3(2, 0, 32),
        new Vector3(-2, 0, 34), new Vector3(0, 0, 34), new Vector3(2, 0, 34),
        new Vector3(-2, 0, 36), new Vector3(0, 0, 36), new Vector3(2, 0, 36),
        new Vector3(-2, 0, 38), new Vector3(0, 0, 38), new Vector3(2, 0, 38),
        new Vector3(-4, 0, 40), new Vector3(-2, 0, 40), new Vector3(0, 0, 40), new Vector3(2, 0, 40), new Vector3(4, 0, 40), 
        new Vector3(-4, 0, 42), new Vector3(-2, 0, 42), new Vector3(0, 0, 42), new Vector3(2, 0, 42), new Vector3(4, 0, 42), 

        new Vector3(-2, 0, -32), new Vector3(0, 0, -32), new Vector3(2, 0, -32),
        new Vector3(-2, 0, -34), new Vector3(0, 0, -34), new Vector3(2, 0, -34),
        new Vector3(-2, 0, -36), new Vector3(0, 0, -36), new Vector3(2, 0, -36),
        new Vector3(-2, 0, -38), new Vector3(0, 0, -38), new Vector3(2, 0, -38),
        new Vector3(-4, 0, -40), new Vector3(-2, 0, -40), new Vector3(0, 0, -40), new Vector3(2, 0, -40), new Vector3(4, 0, -40),
        new Vector3(-4, 0, -42), new Vector3(-2, 0, -42), new Vector3(0, 0, -42), new Vector3(2, 0, -42), new Vector3(4, 0, -42),

        new Vector3(21, 0, 7.5f), new Vector3(22, 0, 7.75f), new Vector3(23, 0, 8), new Vector3(24, 0, 8.25f), new Vector3(25, 0, 8.5f), new Vector3(26, 0, 8.75f), new Vector3(27, 0, 9), new Vector3(28, 0, 9.25f),
        new Vector3(-21, 0, 7.5f), new Vector3(-22, 0, 7.75f), new Vector3(-23, 0, 8), new Vector3(-24, 0, 8.25f), new Vector3(-25, 0, 8.5f), new Vector3(-26, 0, 8.75f), new Vector3(-27, 0, 9), new Vector3(-28, 0, 9.25f),
        new Vector3(21, 0, -7.5f), new Vector3(22, 0, -7.75f), new Vector3(23, 0, -8), new Vector3(24, 0, -8.25f), new Vector3(25, 0, -8.5f), new Vector3(26, 0, -8.75f), new Vector3(27, 0, -9), new Vector3(28, 0, -9.25f),
        new Vector3(-21, 0, -7.5f), new Vector3(-22, 0, -7.75f), new Vector3(-23, 0, -8), new Vector3(-24, 0, -8.25f), new Vector3(-25, 0, -8.5f), new Vector3(-26, 0, -8.75f), new Vector3(-27, 0, -9), new Vector3(-28, 0, -9.25f),
    };

    public GameObject managers;

    public GameObject enemySetup;

    public GameObject tileGroundSpikes;
    public GameObject tileSpikePillar;
    public GameObject tileBlades;
    public GameObject tileFirePit;
    public GameObject tileDirectionalFlameThrower;

    /// <summary>
    /// Both names are looked up with GameObject.Find, which only finds active objects.
    /// </summary>
    private const string BaseObjectBase = "ChallengeObjectsBase";
    private const string BaseObject = "ChallengeObjects";

    public void Setup(Arena.Challenge.Fight fight)
    {
        // Needs an active ChallengeObjects object, such as the one Clear creates; otherwise the
        // parenting below has nothing to attach to.
        GameObject arenaObject = GameObject.Find(BaseObject);

        EntityManager entityManager = managers.GetComponent<EntityManager>();

        int numTraps = fight.traps.Count;
        for (int i = 0; i < numTraps; i ++)
        {
            GameObject trapToSpawn = GetTrapObjectFromType(fight.traps[i].type);

            // Traps sit on the centre of their grid tile, rotated only around Y by the trap's
            // rotation in degrees.
            GameObject go = (GameObject)Instantiate(trapToSpawn, FloorGrid.GetTilePosition(fight.traps[i].positionX, fight.traps[i].positionZ), Quaternion.Euler(0, fight.traps[i].rotation, 0));
            go.transform.parent = arenaObject.transform;
        }

        int numWeapons = fight.weapons.Count;
        for (int i = 0; i < numWeapons; ++i)
        {
            Arena.ChallengeWeapon weap = fight.weapons[i];

            // weap.weapon is a prefab reference; the copy takes the stored world position and
            // rotation.
            GameObject weaponObject = (GameObject)Instantiate(weap.weapon, weap.position, weap.rotation);
            weaponObject.transform.parent = arenaObject.transform;
        }

        int numEnemies = fight.enemies.Count;
        for (int i = 0; i < numEnemies; ++i)
        {
            Arena.ChallengeEnemy ench = fight.enemies[i];
            
		}
    }

    public void Clear()
    {
        GameObject arenaObject = GameObject.Find(BaseObject);

        // DestroyImmediate removes the old object now instead of at the end of the frame. A Setup
        // in the same frame therefore cannot find the stale object by name.
        DestroyImmediate(arenaObject);

        GameObject baseObject = GameObject.Find(BaseObjectBase);
        arenaObject = new GameObject(BaseObject);
        // Requires ChallengeObjectsBase to exist as an active object.
        arenaObject.transform.parent = baseObject.transform;
    }
    
    public void AddEnemy()
    {
       
    }

    public GameObject GetTrapObjectFromType(Arena.ChallengeTrap.Type trapType)
    {
        GameObject result = null;

        switch (trapType)
        {
            case Arena.ChallengeTrap.Type.GroundSpikes:
                result = tileGroundSpikes;
                break;
            case Arena.ChallengeTrap.Type.SpikePillar:
                result = tileSpikePillar;
                break;
            case Arena.ChallengeTrap.Type.Blades:
                result = tileBlades;
                break;
            case Arena.ChallengeTrap.Type.FirePit:
                result = tileFirePit;
                break;
            case Arena.ChallengeTrap.Type.DirectionFlameThrower:
                result = tileDirectionalFlameThrower;
                break;
            default:
                // Any trap type not listed above falls back to the ground spikes prefab.
                result = tileGroundSpikes;
                break;
        }

        return result;
    }

    /// <summary>
    /// Linear scan on squared distance, which keeps the same ordering without a square root.
    /// Starting bestDist at 1000000 means a point more than 1000 units from every spot returns
    /// index 0.
    /// </summary>
    public static Vector3 FindClosestStartPosition(Vector3 pos)
    {
        int closestIndex = 0;
        float bestDist = 1000000.0f;

        int numStartPositions = StartPositions.Length;
        for (int i = 0; i < numStartPositions; ++i)
        {
            Vector3 startPos = StartPositions[i];
            float dist = (startPos - pos).sqrMagnitude;

            if (dist < bestDist)
            {
                bestDist = dist;
                closestIndex = i;
            }
        }

        return StartPositions[closestIndex];
    }

    /// <summary>
    /// Like the overload above, but skips taken spots and marks the chosen one as taken. Example:
    /// pos (0,0,33) is 1 away from both (0,0,32) and (0,0,34); the first, index 1, wins. If every
    /// spot is taken, index 0 is returned and marked again.
    /// </summary>
    public static Vector3 FindClosestStartPosition(Vector3 pos, ref bool[] occupied)
    {
        int closestIndex = 0;
        float bestDist = 1000000.0f;

        int numStartPositions = StartPositions.Length;
        for (int i = 0; i < numStartPositions; ++i)
        {
            if (!occupied[i])
            {
                Vector3 startPos = StartPositions[i];
                float dist = (startPos - pos).sqrMagnitude;

                if (dist < bestDist)
                {
                    bestDist = dist;
                    closestIndex = i;
                }
            }
        }

        occupied[closestIndex] = true;

        return StartPositions[closestIndex];
    }

    /// <summary>
    /// Greedy in list order: earlier enemies get the nearest free spot first, and later ones take
    /// what remains.
    /// </summary>
    public static Vector3[] FindStartPositionsForEnemies(List<Arena.ChallengeEnemy> enemies)
    {
        int numEnemies = enemies.Count;
        Vector3[] result = new Vector3[numEnemies];

        bool[] occupied = new bool[StartPositions.Length];

        // This fires at 76 enemies or more. Assignment still runs, and once all spots are taken
        // further enemies all get StartPositions[0].
        if (numEnemies >= StartPositions.Length)
        {
            Debug.LogError("Not enough Start Positions for number of enemies");
        }

        for (int i = 0; i < numEnemies; ++i)
        {
            result[i] = FindClosestStartPosition(enemies[i].position, ref occupied);
        }

        return result;
    }

    void OnDrawGizmos()
    {
        // Draws every start position in red whenever the object's gizmos are shown, selected or
        // not.
        if (StartPositions != null && StartPositions.Length > 0)
        {
            Gizmos.color = Color.red;
            int numPositions = StartPositions.Length;
            for (int i = 0; i < numPositions; ++i)
            {
                Gizmos.DrawSphere(StartPositions[i], 0.5f);
            }
        }
    }
}
