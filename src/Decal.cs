/*
 * Editor aid: while selected, draws a unit wire box spanning local z 0 to 1 in the object's own
 * space.
 */
using UnityEngine;

public class Decal : MonoBehaviour {
    public DecalMesh decalMesh;
    public MeshFilter[] testMeshFilters;

    void Update() {

    }

    void OnDrawGizmosSelected() {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(new Vector3(0, 0, 0.5f), Vector3.one);
        Gizmos.matrix = Matrix4x4.identity;
    }
}
