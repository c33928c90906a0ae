/*
 * Spawns a weapon through EntityManager at this transform, from weaponPrefab if set or else from
 * weaponPath, then removes this component so it spawns only once.
 */
using UnityEngine;
using TNet;

public class InstantiateNetWeapon : MonoBehaviour
{
    public string weaponPath;
    public Weapon weaponPrefab;
    public bool keepParent;
    public bool fixedJoint;
    public bool kinematic;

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
        uint parentID = 0;

        // With keepParent the parent's TNObject uid is passed and the local pose is used; a parent
        // without a TNObject falls back to the world pose and parentID 0.
        if (keepParent)
        {
            var tnObject = transform.parent.GetComponent<TNObject>();

            if (tnObject)
            {
                parentID = tnObject.uid;
            }
            else
            {
                keepParent = false;
            }
        }

        if (weaponPrefab)
        {
            if (!keepParent)
            {
                EntityManager.CreateWeapon(weaponPrefab, transform.position, transform.rotation, 0, 0, parentID, fixedJoint, kinematic);
            }
            else
            {
                EntityManager.CreateWeapon(weaponPrefab, transform.localPosition, transform.localRotation, 0, 0, parentID, fixedJoint, kinematic);
            }
        }
        else if(!string.IsNullOrEmpty(weaponPath))
        {
            if(!keepParent)
            {
                EntityManager.CreateWeapon(weaponPath, transform.position, transform.rotation, 0, 0, parentID, fixedJoint, kinematic);
            }
            else
            {
                EntityManager.CreateWeapon(weaponPath, transform.localPosition, transform.localRotation, 0, 0, parentID, fixedJoint, kinematic);
            }
        }

        // Runs even when neither prefab nor path is set, so the component is then removed without
        // spawning anything.
        Destroy(this);
    }
}
