/*
 * Spawns enemies or weapons at random points on top of this object's renderer bounds, captured
 * when the component is enabled.
 */
using UnityEngine;

public class SpawnArea : MonoBehaviour
{
    private Bounds bounds;

    void OnEnable()
    {
        bounds = GetComponent<Renderer>().bounds;
    }

    public void SpawnEnemies(Enemy.EnemyInstanceSettings enemyType, int count, Enemy.AdditionalSpawnInfo additionalInfo, Enemy.BodyType bodyType = Enemy.BodyType.Normal)
    {
        // Static settings on Enemy are set first, so the spawn calls below run with this type in
        // place.
        Enemy.readFromInstanceSettings = true;
        Enemy.instanceSettings = enemyType;

        for (int i = 0; i < count; i ++)
        {
            EntityManager.SpawnEnemy(GetRandomPosition(), Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), null, null, additionalInfo, null, bodyType);
        }
    }

    public void SpawnWeapon(Weapon weaponType, int count)
    {
        for(int i = 0; i < count; i ++)
        {
            Instantiate(weaponType, GetRandomPosition(), Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)));
        }
    }

    public Vector3 GetRandomPosition()
    {
        // x and z are uniform within the bounds and y sits 0.1 above the top; e.g. centre (0, 1,
        // 0) with extents (2, 0.5, 3) gives y 1.6.
        return new Vector3(bounds.center.x + Random.Range(-bounds.extents.x, bounds.extents.x), bounds.center.y + bounds.extents.y + 0.1f, bounds.center.z + Random.Range(-bounds.extents.z, bounds.extents.z));
    }
}
