/*
 * Spawns the prefab at objectPath through NetObjectManager at this transform's pose, then removes
 * this component so it spawns once.
 */
using UnityEngine;
using TNet;

public class InstantiateNetObject : MonoBehaviour
{
    public string objectPath;

    public bool createImmediately = true;
    
    void OnEnable()
    {
        if(createImmediately)
        {
            InstantiateThePrefab();
        }
    }

    public void InstantiateThePrefab()
    {
        NetObjectManager.Instantiate(objectPath, transform.position, transform.rotation);
        Destroy(this);
    }
}
