/*
 * Collects every TNObject under this GameObject, including inactive ones, into an array that
 * leaves out this object's own TNObject.
 */
using UnityEngine;
using TNet;

[ExecuteInEditMode]
public class ChildTNObjects : MonoBehaviour
{
    public int numChildTNObjects;
    public TNObject[] childTNObjects;

    public int additionalNumNetObjects;
    public int[] sceneStoredAdditionalNetObjectIDs;

    [ContextMenu("Find Child TNObjects")]
    public void FindChildTNObjects()
    {
        TNObject t = GetComponent<TNObject>();

        childTNObjects = GetComponentsInChildren<TNObject>(true);
        int indexOfSelf = -1;
        numChildTNObjects = childTNObjects.Length - 1;

        for(int i = 0; i < numChildTNObjects; i ++)
        {
            if(childTNObjects[i] == t)
            {
                indexOfSelf = i;
                break;
            }
        }

        if(indexOfSelf >= 0)
        {
            // Removes self by overwriting it with the last entry before shrinking; e.g. [A, self,
            // B] becomes [A, B]. If self is last, the loop never reaches it and the resize drops
            // it.
            childTNObjects[indexOfSelf] = childTNObjects[numChildTNObjects];
        }

        System.Array.Resize<TNObject>(ref childTNObjects, numChildTNObjects);
    }
}
