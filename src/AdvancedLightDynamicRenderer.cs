using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects the moving shadow casters of one light (an AdvancedLight or AdvancedSpotlight on the same object).
/// The light's volume (a cube for a point light, a pyramid for a spot light) is a trigger; the mesh filters of the
/// objects on the light's dynamic layers that enter it are sorted by the cube face they lie in (one list for a spot
/// light). The light asks RequiresRender / FaceRequiresRender before it redraws its dynamic shadow map, draws the
/// casters in renderersInDirections, and calls PostShadowRender when done.
/// </summary>
[ExecuteInEditMode]
public class AdvancedLightDynamicRenderer : MonoBehaviour
{
	// Redraw the faces whose casters moved even when the light's own face list leaves them out
	public bool overrideLightsDynamicFaceList = true;

	// Casters are drawn into the four faces around their own too (they may reach over the edge)
	public bool drawRendersInNeighbouringFaces = true;

	// The casters found, by cube face (PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ); one list for a spot light
	[System.NonSerialized]
	public List<MeshFilter>[] renderersInDirections;

	class Caster
	{
		public int face;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
	}

	private AdvancedLight pointLight;
	private AdvancedSpotlight spotlight;
	private Dictionary<MeshFilter, Caster> casters = new Dictionary<MeshFilter, Caster>();
	private List<MeshFilter> removeList = new List<MeshFilter>();
	private bool[] faceDirty;
	private MeshCollider volumeCollider;
	private Mesh volumeMesh;

	void OnEnable()
	{
		pointLight = GetComponent<AdvancedLight>();
		spotlight = GetComponent<AdvancedSpotlight>();

		int faces = pointLight != null ? 6 : 1;
		renderersInDirections = new List<MeshFilter>[faces];
		for (int i = 0; i < faces; i++)
		{
			renderersInDirections[i] = new List<MeshFilter>();
		}
		faceDirty = new bool[faces];
		casters.Clear();

		if (pointLight != null)
		{
			pointLight.dynamicShadowRenderer = this;
		}
		if (spotlight != null)
		{
			spotlight.dynamicShadowRenderer = this;
		}

		CreateFrustumMesh();
	}

	void OnDisable()
	{
		if (pointLight != null && pointLight.dynamicShadowRenderer == this)
		{
			pointLight.dynamicShadowRenderer = null;
		}
		if (spotlight != null && spotlight.dynamicShadowRenderer == this)
		{
			spotlight.dynamicShadowRenderer = null;
		}
		casters.Clear();
		if (volumeCollider != null)
		{
			volumeCollider.enabled = false;
		}
	}

	void OnDestroy()
	{
		if (volumeMesh != null)
		{
			DestroyImmediate(volumeMesh);
		}
	}

	/// <summary>
	/// Builds the light's volume for the current range (and angle) and makes it the trigger that finds the casters.
	/// </summary>
	public void CreateFrustumMesh()
	{
		Vector3[] vertices;
		int[] triangles;
		if (spotlight != null && pointLight == null)
		{
			// Pyramid from the light along +Z, as wide as the spot light's shadow camera
			float range = spotlight.m_Range;
			float half = Mathf.Tan(spotlight.m_Angle * 0.5f * Mathf.Deg2Rad) * range;
			vertices = new Vector3[]
			{
				Vector3.zero,
				new Vector3(-half, -half, range),
				new Vector3(half, -half, range),
				new Vector3(half, half, range),
				new Vector3(-half, half, range),
			};
			triangles = new int[]
			{
				0, 1, 4,
				0, 4, 3,
				0, 3, 2,
				0, 2, 1,
				1, 2, 3,
				1, 3, 4,
			};
		}
		else
		{
			// Cube around the light: the six face frustums of the shadow cubemap together
			float range = pointLight != null ? pointLight.m_Range : 10f;
			vertices = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				vertices[i] = new Vector3((i & 1) == 0 ? -range : range, (i & 2) == 0 ? -range : range, (i & 4) == 0 ? -range : range);
			}
			triangles = new int[]
			{
				0, 2, 3, 0, 3, 1,
				4, 5, 7, 4, 7, 6,
				0, 1, 5, 0, 5, 4,
				2, 6, 7, 2, 7, 3,
				0, 4, 6, 0, 6, 2,
				1, 3, 7, 1, 7, 5,
			};
		}

		if (volumeMesh == null)
		{
			volumeMesh = new Mesh();
			volumeMesh.name = "AdvancedLightVolume";
			volumeMesh.hideFlags = HideFlags.HideAndDontSave;
		}
		volumeMesh.Clear();
		volumeMesh.vertices = vertices;
		volumeMesh.triangles = triangles;
		volumeMesh.RecalculateBounds();

		if (volumeCollider == null)
		{
			volumeCollider = GetComponent<MeshCollider>();
		}
		if (volumeCollider == null)
		{
			volumeCollider = gameObject.AddComponent<MeshCollider>();
		}
		volumeCollider.sharedMesh = volumeMesh;
		volumeCollider.convex = true;
		volumeCollider.isTrigger = true;
		volumeCollider.enabled = true;

		// Triggers need a body on one side; the light's is kinematic
		if (GetComponent<Rigidbody>() == null)
		{
			Rigidbody body = gameObject.AddComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
		}

		// Sort the casters again for the new volume
		List<MeshFilter> known = new List<MeshFilter>(casters.Keys);
		for (int i = 0; i < known.Count; i++)
		{
			if (known[i] != null)
			{
				MoveToFace(known[i], casters[known[i]], FaceOf(known[i].transform.position));
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (!IsDynamicCaster(other.gameObject.layer))
		{
			return;
		}
		MeshFilter[] filters = other.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < filters.Length; i++)
		{
			MeshFilter filter = filters[i];
			if (filter == null || casters.ContainsKey(filter))
			{
				continue;
			}
			Caster caster = new Caster();
			caster.face = FaceOf(filter.transform.position);
			caster.position = filter.transform.position;
			caster.rotation = filter.transform.rotation;
			caster.scale = filter.transform.lossyScale;
			casters[filter] = caster;
			renderersInDirections[caster.face].Add(filter);
			faceDirty[caster.face] = true;
		}
	}

	void OnTriggerExit(Collider other)
	{
		MeshFilter[] filters = other.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < filters.Length; i++)
		{
			Caster caster;
			if (filters[i] != null && casters.TryGetValue(filters[i], out caster))
			{
				// Its shadow has to be drawn away once more
				renderersInDirections[caster.face].Remove(filters[i]);
				faceDirty[caster.face] = true;
				casters.Remove(filters[i]);
			}
		}
	}

	/// <summary>
	/// True when a caster moved, came or went since the last shadow render.
	/// </summary>
	public bool RequiresRender()
	{
		if (faceDirty == null)
		{
			return false;
		}

		removeList.Clear();
		foreach (KeyValuePair<MeshFilter, Caster> entry in casters)
		{
			MeshFilter filter = entry.Key;
			Caster caster = entry.Value;
			if (filter == null)
			{
				removeList.Add(filter);
				faceDirty[caster.face] = true;
				continue;
			}
			Transform t = filter.transform;
			if (t.position != caster.position || t.rotation != caster.rotation || t.lossyScale != caster.scale)
			{
				faceDirty[caster.face] = true;
				int face = FaceOf(t.position);
				if (face != caster.face)
				{
					removeList.Add(filter);
				}
			}
		}
		for (int i = 0; i < removeList.Count; i++)
		{
			MeshFilter filter = removeList[i];
			if (filter == null)
			{
				RemoveDestroyed();
				continue;
			}
			MoveToFace(filter, casters[filter], FaceOf(filter.transform.position));
		}

		for (int i = 0; i < faceDirty.Length; i++)
		{
			if (faceDirty[i])
			{
				return true;
			}
		}
		return false;
	}

	public bool FaceRequiresRender(int face)
	{
		return faceDirty != null && face >= 0 && face < faceDirty.Length && faceDirty[face];
	}

	/// <summary>
	/// The light drew its dynamic shadows: the casters' places are remembered as drawn.
	/// </summary>
	public void PostShadowRender()
	{
		foreach (KeyValuePair<MeshFilter, Caster> entry in casters)
		{
			if (entry.Key != null)
			{
				Transform t = entry.Key.transform;
				entry.Value.position = t.position;
				entry.Value.rotation = t.rotation;
				entry.Value.scale = t.lossyScale;
			}
		}
		for (int i = 0; i < faceDirty.Length; i++)
		{
			faceDirty[i] = false;
		}
	}

	bool IsDynamicCaster(int layer)
	{
		int mask = pointLight != null ? (int)pointLight.dynamicRenderMask : (spotlight != null ? (int)spotlight.dynamicRenderMask : ~0);
		return (mask & (1 << layer)) != 0;
	}

	// The cube face a point lies in, seen from the light (always 0 for a spot light)
	int FaceOf(Vector3 worldPosition)
	{
		if (renderersInDirections.Length == 1)
		{
			return 0;
		}
		Vector3 d = worldPosition - transform.position;
		float ax = Mathf.Abs(d.x);
		float ay = Mathf.Abs(d.y);
		float az = Mathf.Abs(d.z);
		if (ax >= ay && ax >= az)
		{
			return d.x >= 0f ? 0 : 1;
		}
		if (ay >= az)
		{
			return d.y >= 0f ? 2 : 3;
		}
		return d.z >= 0f ? 4 : 5;
	}

	void MoveToFace(MeshFilter filter, Caster caster, int face)
	{
		if (face == caster.face)
		{
			return;
		}
		renderersInDirections[caster.face].Remove(filter);
		faceDirty[caster.face] = true;
		caster.face = face;
		renderersInDirections[face].Add(filter);
		faceDirty[face] = true;
	}

	void RemoveDestroyed()
	{
		List<MeshFilter> keys = new List<MeshFilter>(casters.Keys);
		for (int i = 0; i < keys.Count; i++)
		{
			if (keys[i] == null)
			{
				casters.Remove(keys[i]);
			}
		}
	}
}
