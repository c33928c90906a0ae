using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gathers many decals (blood splats) into one mesh. Each decal is a box projected onto the triangles of a hit
/// object's mesh: the triangles inside the box are clipped to it and copied into this system's mesh, textured by
/// their position in the box. The mesh is rebuilt once a frame (UpdateMesh) rather than on every decal.
/// A system either sits on its own decal object (one per octree zone, made by BloodDecalsManager) or on a prop,
/// where it draws the decals of that prop onto a child object; colliders below such a prop redirect to it through
/// ParentSystem.
/// </summary>
public class PTTRDecalSystem : MonoBehaviour
{
	// This might be a bit optimistic, but should support all practical cases
	private const int MaxVertices = 64000;

	private const int VertexArrayGrowth = 1000;

	// A clipped triangle has at most 3 + 6 corners (one more for each face of the box)
	private const int MaxClippedVertices = 9;

	// Allows us to ignore triangles that face too far away from the projection direction
	public float allowedNormalAngle = 80f;

	// How far the decal's vertices are lifted off the surface along its normal, against z-fighting
	public float normalOffset = 0.001f;

	// Material of the decal object made for a prop (the decal object of a zone brings its own)
	public Material decalMaterial;

	// Where the decals are drawn; found or made in Setup when not set
	public MeshFilter decalMeshFilter;

	// ping pong between A and B if this is set to true to avoid updating while rendering
	public bool doubleBuffer = true;

	// Whether the vertex arrays are full: no more decals are added
	[System.NonSerialized]
	public bool atCapacity;

	private bool isSetup;
	private bool modified;

	private int currentVertexArrayLength = VertexArrayGrowth;
	private Vector3[] vertices = new Vector3[VertexArrayGrowth];
	private Vector3[] normals = new Vector3[VertexArrayGrowth];
	private Vector4[] tangents = new Vector4[VertexArrayGrowth];
	private Vector2[] uvs = new Vector2[VertexArrayGrowth];
	private int[] triangles = new int[VertexArrayGrowth * 3];
	private int vertexCount;
	private int triangleCount;

	private Mesh currentMesh;
	private Mesh meshA;
	private Mesh meshB;

	// The meshes of the prop this system sits on (decals hitting this transform are projected onto them)
	private MeshFilter[] ownSurfaceMeshFilters;

	// The area this system covers, in world space (the octree zone)
	private bool hasBounds;
	private Bounds worldBounds;

	private PTTRDecalSystem parentSystem;

	// Avoiding garbage allocations!
	private Vector3[] clipA = new Vector3[MaxClippedVertices + 1];
	private Vector3[] clipB = new Vector3[MaxClippedVertices + 1];

	/// <summary>
	/// The system that owns this one: the top-most decal system among this object and its parents.
	/// </summary>
	public PTTRDecalSystem ParentSystem
	{
		get
		{
			if (parentSystem == null)
			{
				parentSystem = this;
				Transform t = transform.parent;
				while (t != null)
				{
					PTTRDecalSystem system = t.GetComponent<PTTRDecalSystem>();
					if (system != null)
					{
						parentSystem = system;
					}
					t = t.parent;
				}
			}
			return parentSystem;
		}
	}

	private void OnEnable()
	{
		Setup();
	}

	private void OnDestroy()
	{
		if (meshA != null)
		{
			Destroy(meshA);
		}
		if (meshB != null)
		{
			Destroy(meshB);
		}
	}

	/// <summary>
	/// Finds or makes the mesh filter the decals are drawn with and the two meshes used in turn. Safe to call again.
	/// </summary>
	public void Setup()
	{
		if (isSetup)
		{
			return;
		}
		isSetup = true;

		MeshFilter ownMeshFilter = GetComponent<MeshFilter>();
		if (decalMeshFilter == null)
		{
			Mesh ownMesh = ownMeshFilter != null ? ownMeshFilter.sharedMesh : null;
			if (ownMeshFilter != null && (ownMesh == null || ownMesh.vertexCount == 0))
			{
				// A decal object: its own mesh filter shows the decals
				decalMeshFilter = ownMeshFilter;
			}
			else
			{
				// A prop: the decals go on a child so that the prop keeps its own mesh
				GameObject decalObject = new GameObject(name + " Decals");
				decalObject.layer = gameObject.layer;
				decalObject.transform.parent = transform;
				decalObject.transform.localPosition = Vector3.zero;
				decalObject.transform.localRotation = Quaternion.identity;
				decalObject.transform.localScale = Vector3.one;
				decalMeshFilter = decalObject.AddComponent<MeshFilter>();
				MeshRenderer decalRenderer = decalObject.AddComponent<MeshRenderer>();
				decalRenderer.sharedMaterial = decalMaterial;
			}
		}

		List<MeshFilter> surfaces = new List<MeshFilter>();
		MeshFilter[] childFilters = GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < childFilters.Length; i++)
		{
			if (childFilters[i] != decalMeshFilter && childFilters[i].sharedMesh != null)
			{
				surfaces.Add(childFilters[i]);
			}
		}
		ownSurfaceMeshFilters = surfaces.ToArray();

		// Own meshes: the filter's mesh may be an asset shared by every copy of the prefab
		meshA = new Mesh();
		meshA.name = "DecalMeshA";
		meshB = new Mesh();
		meshB.name = "DecalMeshB";
		currentMesh = meshA;
	}

	/// <summary>
	/// Sets the world-space area this system covers; the mesh's bounds always include it.
	/// </summary>
	public void SetBounds(Bounds bounds)
	{
		worldBounds = bounds;
		hasBounds = true;
	}

	private bool GrowArrays()
	{
		int newVertexArrayLength = currentVertexArrayLength + VertexArrayGrowth;
		if (newVertexArrayLength > MaxVertices)
		{
			atCapacity = true;
			return false;
		}

		System.Array.Resize(ref vertices, newVertexArrayLength);
		System.Array.Resize(ref normals, newVertexArrayLength);
		System.Array.Resize(ref tangents, newVertexArrayLength);
		System.Array.Resize(ref uvs, newVertexArrayLength);
		System.Array.Resize(ref triangles, newVertexArrayLength * 3);
		currentVertexArrayLength = newVertexArrayLength;

		return true;
	}

	/// <summary>
	/// Projects a decal onto the mesh of the hit object.
	/// </summary>
	/// <param name="hitObject">The object hit; its mesh (or mesh collider) receives the decal.</param>
	/// <param name="position">Start of the projection box (the middle of its near face), in world space.</param>
	/// <param name="normal">The surface normal: the box reaches from position along -normal.</param>
	/// <param name="tangent">Up direction of the decal on the surface (turns the texture).</param>
	/// <param name="size">Width, height and depth of the projection box.</param>
	public void CreateDecal(Transform hitObject, Vector3 position, Vector3 normal, Vector3 tangent, Vector3 size)
	{
		if (atCapacity || hitObject == null)
		{
			return;
		}
		Setup();

		if (normal.sqrMagnitude < 1e-8f || size.x <= 0f || size.y <= 0f || size.z <= 0f)
		{
			return;
		}
		if (Mathf.Abs(Vector3.Dot(normal.normalized, tangent.normalized)) > 0.999f || tangent.sqrMagnitude < 1e-8f)
		{
			tangent = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.9f ? Vector3.up : Vector3.forward);
		}

		Quaternion rotation = Quaternion.LookRotation(-normal, tangent);
		Matrix4x4 decalToWorld = Matrix4x4.TRS(position, rotation, size);
		Matrix4x4 worldToDecal = decalToWorld.inverse;
		Matrix4x4 worldToThis = decalMeshFilter.transform.worldToLocalMatrix;
		Matrix4x4 decalToThis = worldToThis * decalToWorld;

		Vector3 worldNormal = normal.normalized;
		Vector3 localNormal = worldToThis.MultiplyVector(worldNormal).normalized;
		Vector3 localTangentXYZ = worldToThis.MultiplyVector(rotation * Vector3.right).normalized;
		Vector4 localTangent = new Vector4(localTangentXYZ.x, localTangentXYZ.y, localTangentXYZ.z, 1f);
		Vector3 offset = localNormal * normalOffset;
		float minFacing = Mathf.Cos(allowedNormalAngle * Mathf.Deg2Rad);

		bool added = false;
		if (hitObject == transform)
		{
			for (int i = 0; i < ownSurfaceMeshFilters.Length; i++)
			{
				if (ownSurfaceMeshFilters[i] != null)
				{
					added |= ProjectOnto(ownSurfaceMeshFilters[i].sharedMesh, ownSurfaceMeshFilters[i].transform.localToWorldMatrix, worldToDecal, decalToThis, worldNormal, minFacing, localNormal, localTangent, offset);
				}
			}
		}
		else
		{
			Mesh mesh = null;
			MeshFilter hitMeshFilter = hitObject.GetComponent<MeshFilter>();
			if (hitMeshFilter != null && hitMeshFilter != decalMeshFilter)
			{
				mesh = hitMeshFilter.sharedMesh;
			}
			if (mesh == null)
			{
				MeshCollider hitMeshCollider = hitObject.GetComponent<MeshCollider>();
				if (hitMeshCollider != null)
				{
					mesh = hitMeshCollider.sharedMesh;
				}
			}
			added = ProjectOnto(mesh, hitObject.localToWorldMatrix, worldToDecal, decalToThis, worldNormal, minFacing, localNormal, localTangent, offset);
		}

		if (added)
		{
			modified = true;
		}
	}

	private bool ProjectOnto(Mesh mesh, Matrix4x4 meshToWorld, Matrix4x4 worldToDecal, Matrix4x4 decalToThis, Vector3 worldNormal, float minFacing, Vector3 localNormal, Vector4 localTangent, Vector3 offset)
	{
		if (mesh == null)
		{
			return false;
		}

		Vector3[] meshVertices = mesh.vertices;
		int[] meshTriangles = mesh.triangles;
		int meshTriangleCount = meshTriangles.Length;
		bool added = false;

		for (int i = 0; i + 2 < meshTriangleCount; i += 3)
		{
			Vector3 w0 = meshToWorld.MultiplyPoint(meshVertices[meshTriangles[i]]);
			Vector3 w1 = meshToWorld.MultiplyPoint(meshVertices[meshTriangles[i + 1]]);
			Vector3 w2 = meshToWorld.MultiplyPoint(meshVertices[meshTriangles[i + 2]]);

			// Only triangles facing the projection receive the decal
			Vector3 faceNormal = Vector3.Cross(w1 - w0, w2 - w0);
			float faceNormalLength = faceNormal.magnitude;
			if (faceNormalLength < 1e-10f || Vector3.Dot(faceNormal / faceNormalLength, worldNormal) < minFacing)
			{
				continue;
			}

			clipA[0] = worldToDecal.MultiplyPoint(w0);
			clipA[1] = worldToDecal.MultiplyPoint(w1);
			clipA[2] = worldToDecal.MultiplyPoint(w2);

			int count = ClipToBox(3);
			if (count < 3)
			{
				continue;
			}

			// Ensure that we have enough space for the new triangles
			while (vertexCount + count > currentVertexArrayLength)
			{
				if (!GrowArrays())
				{
					return added;
				}
			}

			for (int v = 0; v < count; v++)
			{
				Vector3 p = clipA[v];
				vertices[vertexCount + v] = decalToThis.MultiplyPoint(p) + offset;
				normals[vertexCount + v] = localNormal;
				tangents[vertexCount + v] = localTangent;
				uvs[vertexCount + v] = new Vector2(p.x + 0.5f, p.y + 0.5f);
			}
			for (int v = 1; v + 1 < count; v++)
			{
				triangles[triangleCount] = vertexCount;
				triangles[triangleCount + 1] = vertexCount + v;
				triangles[triangleCount + 2] = vertexCount + v + 1;
				triangleCount += 3;
			}
			vertexCount += count;
			added = true;
		}
		return added;
	}

	/// <summary>
	/// Clips the polygon in clipA (decal space) against the box x,y in [-0.5, 0.5], z in [0, 1]
	/// (Sutherland-Hodgman); the result is left in clipA and its corner count returned.
	/// </summary>
	private int ClipToBox(int count)
	{
		for (int plane = 0; plane < 6 && count >= 3; plane++)
		{
			int axis = plane >> 1;
			bool isMax = (plane & 1) == 1;
			float limit = axis == 2 ? (isMax ? 1f : 0f) : (isMax ? 0.5f : -0.5f);

			int outCount = 0;
			for (int i = 0; i < count; i++)
			{
				Vector3 a = clipA[i];
				Vector3 b = clipA[(i + 1) % count];
				float da = isMax ? limit - a[axis] : a[axis] - limit;
				float db = isMax ? limit - b[axis] : b[axis] - limit;

				if (da >= 0f)
				{
					clipB[outCount++] = a;
				}
				if ((da >= 0f) != (db >= 0f) && outCount <= MaxClippedVertices)
				{
					float t = da / (da - db);
					clipB[outCount++] = a + (b - a) * t;
				}
				if (outCount > MaxClippedVertices)
				{
					break;
				}
			}

			Vector3[] swap = clipA;
			clipA = clipB;
			clipB = swap;
			count = outCount;
		}
		return count;
	}

	/// <summary>
	/// Puts the decals added since the last call into the mesh shown by the decal object.
	/// </summary>
	public void UpdateMesh()
	{
		if (!isSetup || !modified)
		{
			return;
		}
		modified = false;

		Vector3[] meshVertices = new Vector3[vertexCount];
		Vector3[] meshNormals = new Vector3[vertexCount];
		Vector4[] meshTangents = new Vector4[vertexCount];
		Vector2[] meshUvs = new Vector2[vertexCount];
		int[] meshTriangles = new int[triangleCount];
		System.Array.Copy(vertices, meshVertices, vertexCount);
		System.Array.Copy(normals, meshNormals, vertexCount);
		System.Array.Copy(tangents, meshTangents, vertexCount);
		System.Array.Copy(uvs, meshUvs, vertexCount);
		System.Array.Copy(triangles, meshTriangles, triangleCount);

		currentMesh.Clear();
		currentMesh.vertices = meshVertices;
		currentMesh.normals = meshNormals;
		currentMesh.tangents = meshTangents;
		currentMesh.uv = meshUvs;
		currentMesh.triangles = meshTriangles;
		currentMesh.RecalculateBounds();
		if (hasBounds)
		{
			// Keep the whole zone inside the bounds so that the mesh is not culled while it still grows
			Bounds bounds = currentMesh.bounds;
			Matrix4x4 worldToThis = decalMeshFilter.transform.worldToLocalMatrix;
			Vector3 min = worldBounds.min;
			Vector3 max = worldBounds.max;
			if (vertexCount == 0)
			{
				bounds = new Bounds(worldToThis.MultiplyPoint(min), Vector3.zero);
			}
			for (int corner = 0; corner < 8; corner++)
			{
				Vector3 p = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
				bounds.Encapsulate(worldToThis.MultiplyPoint(p));
			}
			currentMesh.bounds = bounds;
		}

		decalMeshFilter.sharedMesh = currentMesh;

		if (doubleBuffer)
		{
			currentMesh = currentMesh == meshA ? meshB : meshA;
		}
	}
}
