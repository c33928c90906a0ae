/*
 * Builds static lookup tables when the component wakes: a copy of the vertex, normal and triangle
 * arrays for each listed mesh, and a set of colliders marked as static level geometry. Other code
 * queries both through the static methods. Because the tables are static, every caller shares
 * them, and another instance's Awake replaces them wholesale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CacheManager : MonoBehaviour
{
    public Mesh[] meshes;
    public Collider[] staticLevelColliders;
    public static Dictionary<Mesh, CacheManager.MeshData> CachedMeshData = new Dictionary<Mesh, CacheManager.MeshData>(32);
    public static HashSet<Collider> StaticLevelColliders = new HashSet<Collider>();
    private void Awake()
    {
        // Clearing first means entries from an earlier instance never survive. A null mesh is
        // skipped, and a repeated mesh just overwrites its entry.
        CacheManager.ClearCache();
        int count = this.meshes.Length;
        for (int i = 0; i < count; i++)
        {
            if (this.meshes[i] != null)
            {
                CacheManager.CachedMeshData[this.meshes[i]] = new CacheManager.MeshData(this.meshes[i]);
            }
        }
        count = this.staticLevelColliders.Length;
        for (int j = 0; j < count; j++)
        {
            CacheManager.StaticLevelColliders.Add(this.staticLevelColliders[j]);
        }
    }
    /// <summary>
    /// Returns null for any mesh that is not in the table.
    /// </summary>
    public static CacheManager.MeshData GetCachedMeshData(Mesh mesh)
    {
        CacheManager.MeshData result = null;
        CacheManager.CachedMeshData.TryGetValue(mesh, out result);
        return result;
    }

    public static bool IsStaticLevelCollider(Collider collider)
    {
        return CacheManager.StaticLevelColliders.Contains(collider);
    }

    public static void ClearCache()
    {
        CacheManager.StaticLevelColliders.Clear();
        CacheManager.CachedMeshData.Clear();
    }

    public class MeshData
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public int[] triangles;
        public MeshData(Mesh mesh)
        {
            this.vertices = mesh.vertices;
            this.normals = mesh.normals;
            this.triangles = mesh.triangles;
        }
    }
}
