/*
 * Collects the ObjectVisibility instances whose counts changed. In LateUpdate, each one applies
 * its change, and then the static list is cleared for the next frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectVisibilityManager : MonoBehaviour
{
    void LateUpdate()
    {
        int numChanged = objectsChangedThisFrame.Count;
        for(int i = 0; i < numChanged; ++i) {
            objectsChangedThisFrame[i].UpdateVisibility();
        }
        objectsChangedThisFrame.Clear();
    }

    public static List<ObjectVisibility> objectsChangedThisFrame = new List<ObjectVisibility>();

    public static void ObjectChanged(ObjectVisibility objectVisibility)
    {
        objectsChangedThisFrame.Add(objectVisibility);
    }
}
