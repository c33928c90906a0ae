/*
 * Builds a convex frustum-shaped MeshCollider in Start. Four corner directions through a square
 * 90-degree view are scaled so the near and far quads sit at nearClipPlane and farClipPlane along
 * local z, and twelve triangles close the six sides. OnDrawGizmos draws the centre axis and the
 * corner edges out to the far distance from the world origin. OnDisable destroys the mesh.
 */
using UnityEngine;

public class TestFrustumMesh : MonoBehaviour {

    Mesh mesh;
    Vector3[] vertices;
    int[] triangles;

    /// <summary>
    /// Normalizing (±1, ±1, 1) shrinks z to about 0.577, and this factor undoes that. For example,
    /// nearClipPlane 0.01 gives nearDist ≈ 0.0173 and vertex z ≈ 0.01.
    /// </summary>
    const float AngleSinCornerInv = 1.7320509f;

    public float nearClipPlane = 0.01f;
    public float farClipPlane = 30.0f;

    // Use this for initialization
    void Start () {
        Vector3 tlDir = new Vector3(-1.0f, 1f, 1f).normalized;
        Vector3 trDir = new Vector3(1.0f, 1f, 1f).normalized;
        Vector3 blDir = new Vector3(-1.0f, -1f, 1f).normalized;
        Vector3 brDir = new Vector3(1.0f, -1f, 1f).normalized;

        float nearDist = nearClipPlane * AngleSinCornerInv;
        float farDist = farClipPlane * AngleSinCornerInv;

        vertices = new Vector3[8];
        triangles = new int[36];

        // Vertices 0–3 form the near quad and 4–7 the far quad, each ordered top-left, top-right,
        // bottom-right, bottom-left.
        vertices[0] = tlDir * nearDist;
        vertices[1] = trDir * nearDist;
        vertices[2] = brDir * nearDist;
        vertices[3] = blDir * nearDist;

        vertices[4] = tlDir * farDist;
        vertices[5] = trDir * farDist;
        vertices[6] = brDir * farDist;
        vertices[7] = blDir * farDist;

        // Two triangles per side: near, far, left, right, top, bottom, in that order.
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 0;
        triangles[4] = 2;
        triangles[5] = 3;
        triangles[6] = 4;
        triangles[7] = 6;
        triangles[8] = 5;
        triangles[9] = 4;
        triangles[10] = 7;
        triangles[11] = 6;
        triangles[12] = 4;
        triangles[13] = 0;
        triangles[14] = 3;
        triangles[15] = 4;
        triangles[16] = 3;
        triangles[17] = 7;
        triangles[18] = 1;
        triangles[19] = 5;
        triangles[20] = 6;
        triangles[21] = 1;
        triangles[22] = 6;
        triangles[23] = 2;
        triangles[24] = 0;
        triangles[25] = 4;
        triangles[26] = 5;
        triangles[27] = 0;
        triangles[28] = 5;
        triangles[29] = 1;
        triangles[30] = 2;
        triangles[31] = 6;
        triangles[32] = 7;
        triangles[33] = 2;
        triangles[34] = 7;
        triangles[35] = 3;

        mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;

        // The fields are released once their contents are assigned to the mesh.
        vertices = null;
        triangles = null;

        MeshCollider mc = GetComponent<MeshCollider>();
        if(mc == null) {
            mc = gameObject.AddComponent<MeshCollider>();
        }

        mc.convex = true;
        mc.sharedMesh = mesh;
        mc.convex = true;
    }

    void OnDisable() {
        if(mesh) {
            DestroyImmediate(mesh);
        }
    }

    void OnDrawGizmos() {
        Vector3 tlDir = new Vector3(-1.0f, 1f, 1f).normalized;
        Vector3 trDir = new Vector3(1.0f, 1f, 1f).normalized;
        Vector3 blDir = new Vector3(-1.0f, -1f, 1f).normalized;
        Vector3 brDir = new Vector3(1.0f, -1f, 1f).normalized;

        // Mathf.Sin(0.6154797f) is about 0.577, so this length matches the corner scaling in
        // Start, and each gizmo corner line ends near z = farClipPlane.
        float farDist = farClipPlane / Mathf.Sin(0.6154797f);

        Gizmos.DrawLine(Vector3.zero, Vector3.forward * farClipPlane);
        Gizmos.DrawLine(Vector3.zero, tlDir * farDist);
        Gizmos.DrawLine(Vector3.zero, trDir * farDist);
        Gizmos.DrawLine(Vector3.zero, blDir * farDist);
        Gizmos.DrawLine(Vector3.zero, brDir * farDist);
    }
}
