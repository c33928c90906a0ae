/*
 * Only holds a transform list for the inspector; this class defines no behaviour.
 */
using UnityEngine;

public class IgnoreCollisionsForVoxelObject : MonoBehaviour
{
    public Transform[] ignoreColliders;
}
