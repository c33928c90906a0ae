/*
 * Stops physics collisions between every pair of enabled, assigned colliders in its list. The work
 * runs in Awake when doImmediately is set, or one frame after Start otherwise. Null and disabled
 * entries are skipped on both sides of each pair.
 */
using UnityEngine;
using System.Collections;

public class IgnoreCollisions : MonoBehaviour
{
    public Collider[] ignoreColliders;
    public bool doImmediately = false;

    void Awake()
    {
        // Each pair is visited in both orders, so three usable colliders lead to six
        // IgnoreCollision calls.
        if(doImmediately)
        {
            int ignoreCollidersLength = ignoreColliders.Length;
            for(int i = 0; i < ignoreCollidersLength; i++)
            {
                Collider ignoreCollidersI = ignoreColliders[i];
                if(ignoreCollidersI == null || !ignoreCollidersI.enabled)
                    continue;

                for(int j = 0; j < ignoreCollidersLength; j++)
                {
                    Collider ignoreCollidersJ = ignoreColliders[j];
                    if(i == j || ignoreCollidersJ == null || !ignoreCollidersJ.enabled)
                        continue;

                    Physics.IgnoreCollision(ignoreCollidersI, ignoreCollidersJ);
                }
            }
        }
    }
    
	// Use this for initialization
	IEnumerator Start ()
    {
        // The Awake pass has already run, so it is not repeated here.
        if(doImmediately)
            yield break;

        // Waiting one frame lets colliders that are enabled or created during the first frame be
        // included.
        yield return null;

        int ignoreCollidersLength = ignoreColliders.Length;
        for(int i = 0; i < ignoreCollidersLength; i++)
        {
            Collider ignoreCollidersI = ignoreColliders[i];
            if(ignoreCollidersI == null || !ignoreCollidersI.enabled)
                continue;

            for(int j = 0; j < ignoreCollidersLength; j++)
            {
                Collider ignoreCollidersJ = ignoreColliders[j];
                if(i == j || ignoreCollidersJ == null || !ignoreCollidersJ.enabled)
                    continue;

                Physics.IgnoreCollision(ignoreCollidersI, ignoreCollidersJ);
            }
        }
	}

    [ContextMenu("Add Child Colliders")]
    void AddChildColliders()
    {
        // Fills the list with colliders from this object and its children, replacing the current
        // contents.
        ignoreColliders = GetComponentsInChildren<Collider>();
    }
}
