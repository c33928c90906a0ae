/*
 * Door prefab lists for the level editor; lookups depend on all and proxies being filled in
 * matching order.
 */
using UnityEngine;

public class LevelEditorDoors : MonoBehaviour
{
    public GameObject[] singleDoors;
    public GameObject[] doubleDoors;

    [Header("Auto-Filled")]
    public GameObject[] all;
    public Texture2D[] icons;
    public GameObject[] proxies;
    public int[] indicesAll;
    public int[] indicesSingleDoors;
    public int[] indicesDoubleDoors;
    
    public GameObject GetDoor(int index)
    {
        // The index must be non-negative; values at or past all.Length return null.
        return index < all.Length ? all[index] : null;
    }

    public GameObject GetProxyForDoor(GameObject door)
    {
        int doorCount = all.Length;
        for (int i = 0; i < doorCount; ++i)
        {
            if (all[i] == door)
            {
                return proxies[i];
            }
        }
        // A prefab not found in all has no proxy.
        return null;
    }
}
