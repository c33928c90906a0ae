/*
 * Builds a projected decal mesh: each hit-mesh triangle facing along the given normal is clipped
 * to a box centred on the hit point and oriented by normal and tangent, the pieces are stored in
 * fixed arrays with texture coordinates from their place in the box, and the result goes on a new
 * child GameObject of the hit transform. CreateDecal runs SetupPlanes, then ClipMesh, which sends
 * triangles through ClipPolygon's six plane passes and AddPolygon. Update only advances the age
 * DecalManager reads.
 */
using UnityEngine;

public class Decal2 {
	public string name = string.Empty;
	public Vector3 size = Vector3.one;
	public Material decalMaterial;
	public float lifeTime;

	/// <summary>
	/// These buffers are handed to the mesh whole; AddPolygon fills them from the front,
	/// m_VertexCount and m_IndexCount mark the used part, and unused slots keep their zero
	/// defaults.
	/// </summary>
	Vector3[] m_VertexArray = new Vector3[MAX_DECAL_VERTICES];
	Vector3[] m_NormalArray = new Vector3[MAX_DECAL_VERTICES];
	Vector2[] m_TexcoordArray = new Vector2[MAX_DECAL_VERTICES];
	Color[] m_ColorArray = new Color[MAX_DECAL_VERTICES];
	int[] m_IndexArray = new int[MAX_DECAL_INDICES];

	Vector3 m_Center;
	Vector3 m_Normal;
	Vector3 m_Tangent;
	Vector3 m_Binormal;
	Vector3 m_Direction;
	
	Plane m_LeftPlane;
	Plane m_RightPlane;
	Plane m_TopPlane;
	Plane m_BottomPlane;
	Plane m_FrontPlane;
	Plane m_BackPlane;
	
	int m_VertexCount;
	int m_IndexCount;
	
	Vector2 m_UVScale;
	Vector2 m_UVOffset;

	static int MAX_DECAL_VERTICES = 120;
	/// <summary>
	/// Static initializers run in textual order, so MAX_DECAL_VERTICES must stay above this line;
	/// placed below, it would still read 0 here and give an index buffer of length 0.
	/// </summary>
	static int MAX_DECAL_INDICES = MAX_DECAL_VERTICES*3;
	
	GameObject decalGOB;
	Transform decalXForm;
	Mesh decalMesh;
	MeshRenderer decalRenderer;

	Transform attachedTo;

	float timeAlive;

	public float TimeAlive { get { return timeAlive; } }
	public MeshRenderer DecalRenderer { get { return decalRenderer; } }
	public GameObject GOB { get { return decalGOB; } }
	public Mesh DecalMesh { get { return decalMesh; } }
	
	public Decal2(DecalType decalType, Transform hitTransform, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent) {
		CreateDecal(decalType.name, decalType.decalMaterial, decalType.lifeTime, decalType.size, hitTransform, hitMesh, position, normal, tangent);
	}

    public Decal2(string pName, Material pDecalMaterial, float pLifeTime, Vector3 pSize, Transform hitTransform, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent) {
		CreateDecal(pName, pDecalMaterial, pLifeTime, pSize, hitTransform, hitMesh, position, normal, tangent);
	}

    private void CreateDecal(string pName, Material pDecalMaterial, float pLifeTime, Vector3 pSize, Transform hitTransform, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent) {
        name = pName; decalMaterial = pDecalMaterial; lifeTime = pLifeTime; size = pSize;
		attachedTo = hitTransform;
		timeAlive = 0;
		
		m_Center = position;
		m_Normal = normal;
		m_Tangent = tangent;
		m_Binormal = Vector3.Cross(m_Normal, m_Tangent);
		
		m_VertexCount = 0;
		m_IndexCount = 0;
		
		SetupPlanes();
		
		// Setup UVs for the decal space projection transform.
		m_UVScale = new Vector2(1f / size.x * decalMaterial.mainTextureScale.x, 1f / size.y  * decalMaterial.mainTextureScale.y);
		// decalMaterial is read here and hitTransform just below, so neither may be null.
		m_UVOffset = new Vector2(0.5f * decalMaterial.mainTextureScale.x + decalMaterial.mainTextureOffset.x, 0.5f * decalMaterial.mainTextureScale.y + decalMaterial.mainTextureOffset.y);
		
		ClipMesh(hitMesh, hitTransform.localToWorldMatrix);
		
		// When nothing survives clipping, no GameObject is made and GOB, DecalRenderer and
		// DecalMesh stay null, though the Decal2 still exists and ages.
		if (m_VertexCount > 0) {
			
			for (int i = 0; i < m_VertexCount; ++i) {
				// Calculate texture coordinates for this decal vertex.
				Vector3 P = m_VertexArray[i] - m_Center;
				
				float u = -Vector3.Dot(P, m_Tangent);
				float v = Vector3.Dot(P, m_Binormal);
				
				// Example: size.x 2, texture scale 1 and offset 0 give scale 0.5 and offset 0.5; a
				// vertex 1 unit along -tangent has u 1 and maps to 1.0, the centre to 0.5, and 1
				// unit along +tangent to 0, so the box width spans the texture once.
				m_TexcoordArray[i].x = u * m_UVScale.x + m_UVOffset.x;
				m_TexcoordArray[i].y = v * m_UVScale.y + m_UVOffset.y;
			}
			
			decalGOB = new GameObject();
			decalGOB.name = "Decal";
			decalXForm = decalGOB.transform;
			
			MeshFilter newmesh = (MeshFilter)decalGOB.AddComponent(typeof(MeshFilter));
			decalRenderer = (MeshRenderer)decalGOB.AddComponent(typeof(MeshRenderer));
			decalMesh = newmesh.mesh;
			// Vertices are assigned before triangles because Unity checks each index against the
			// current vertex count; all indices here are below MAX_DECAL_VERTICES.
			decalMesh.vertices = m_VertexArray;
			decalMesh.normals = m_NormalArray;
			decalMesh.colors = m_ColorArray;
			decalMesh.triangles = m_IndexArray;
			decalMesh.uv = m_TexcoordArray;
			
			decalRenderer.material = decalMaterial;
			
			decalMesh.RecalculateBounds();
			
			// Assigning parent keeps the world transform, and world position zero with identity
			// rotation make the world-space vertices appear where they were clipped; afterwards
			// the decal moves with the hit object.
			decalXForm.parent = attachedTo;
			decalXForm.position = Vector3.zero;
			decalXForm.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// A Unity plane's positive side holds points where Dot(normal, p) + d &gt; 0, and each plane
	/// here is built so that side is the inside of the box; call only after m_Center, m_Normal,
	/// m_Tangent and size are set. With unit, perpendicular normal and tangent, size (1,1,1) and
	/// centre at the origin, the box spans 0.5 each way along tangent and binormal and 1 each way
	/// along the normal.
	/// </summary>
	public void SetupPlanes() {
		Vector3 binormal = Vector3.Cross(m_Normal, m_Tangent);
		
		float distance = Vector3.Dot(m_Center, m_Tangent);
		m_LeftPlane = new Plane(new Vector3(m_Tangent.x, m_Tangent.y, m_Tangent.z), size.x * 0.5f - distance);
		
		m_RightPlane = new Plane(new Vector3(-m_Tangent.x, -m_Tangent.y, -m_Tangent.z), size.x * 0.5f + distance);
		
		distance = Vector3.Dot(m_Center, binormal);
		m_BottomPlane = new Plane(new Vector3(binormal.x, binormal.y, binormal.z), size.y * 0.5f - distance);
		
		m_TopPlane = new Plane(new Vector3(-binormal.x, -binormal.y, -binormal.z), size.y * 0.5f + distance);
		
		distance = Vector3.Dot(m_Center, m_Normal);
		// Front and back each sit size.z from the centre, so the depth along the normal is twice
		// size.z, while width and height are size.x and size.y.
		m_FrontPlane = new Plane(new Vector3(-m_Normal.x, -m_Normal.y, -m_Normal.z), size.z + distance);
		
		m_BackPlane = new Plane(new Vector3(m_Normal.x, m_Normal.y, m_Normal.z), size.z - distance);
	}

	void ClipMesh(Mesh hitMesh, Matrix4x4 localToWorldMatrix) {
		Vector3[] clip_vertex = new Vector3[9];
		Vector3[] clip_normal = new Vector3[9];
		
		Vector3[] mesh_vertex = hitMesh.vertices;
		Vector3[] mesh_normal = hitMesh.normals;
		int[] mesh_triangles = hitMesh.triangles;
		
		int face_count = mesh_triangles.Length;
		for (int i = 0; i < face_count; i += 3) {
			int i0 = i; // index for first vertex of the face
			int i1 = i+1; // index for second vertex of the face
			int i2 = i+2; // index for third vertex of the face
			
			// Positions and normals go to world space to match m_Center and the planes; below,
			// only faces whose winding normal has a positive dot with m_Normal are clipped, so
			// faces turned away or edge-on get nothing.
			Vector3 v0 = localToWorldMatrix.MultiplyPoint(mesh_vertex[mesh_triangles[i0]]);
			Vector3 v1 = localToWorldMatrix.MultiplyPoint(mesh_vertex[mesh_triangles[i1]]);
			Vector3 v2 = localToWorldMatrix.MultiplyPoint(mesh_vertex[mesh_triangles[i2]]);
			
			clip_normal[0] = localToWorldMatrix.MultiplyVector(mesh_normal[mesh_triangles[i0]]);
			clip_normal[1] = localToWorldMatrix.MultiplyVector(mesh_normal[mesh_triangles[i1]]);
			clip_normal[2] = localToWorldMatrix.MultiplyVector(mesh_normal[mesh_triangles[i2]]);
			
			// Get the face's normal.
			Vector3 face_normal = Vector3.Cross(v1 - v0, v2 - v0);
			
			// If the mesh's face is facing the same direction as we specified in the 'm_Normal' variable.
			if (Vector3.Dot(m_Normal, face_normal) > 0) {
				// Transform the vertex into world space.  This is for when checking against multiple mesh colliders.
				clip_vertex[0] = v0;
				// clip_vertex and clip_normal go to ClipPolygon as both input and output; that
				// works because its first pass copies them into temp arrays and only its second
				// pass writes back.
				clip_vertex[1] = v1;
				clip_vertex[2] = v2;
				
				// Clip the face to the decal space box.
				int n = ClipPolygon(3, ref clip_vertex, ref clip_normal, ref clip_vertex, ref clip_normal);
				
				// If we should create a polygon from the clipped face, then do so.
				if (n != 0) {
					// AddPolygon fails once the buffers are full, and the break then skips all
					// remaining triangles.
					if (!AddPolygon(n, clip_vertex, clip_normal)) {
						break;
					}
				}
			}
		}
	}
	
	// Clip the input polygon to the cube in decal space.
	int ClipPolygon(int vertex_count, ref Vector3[] vertex, ref Vector3[] normal, ref Vector3[] new_vertex, ref Vector3[] new_normal) {
		// Each pass adds at most one vertex, so a triangle ends with at most 3 + 6 = 9, the size
		// of these arrays.
		Vector3[] temp_vertex = new Vector3[9];
		Vector3[] temp_normal = new Vector3[9];
		
		// Passes alternate between temp and the output arrays, so after the sixth, front-plane
		// pass the result sits in new_vertex and new_normal; a pass leaving 0 vertices ends early.
		int num_vertices = ClipPolygonAgainstPlane(m_LeftPlane, vertex_count, ref vertex, ref normal, ref temp_vertex, ref temp_normal);
		if (num_vertices == 0) {
			return num_vertices;
		}
		num_vertices = ClipPolygonAgainstPlane(m_RightPlane, num_vertices, ref temp_vertex, ref temp_normal, ref new_vertex, ref new_normal);
		if (num_vertices == 0) {
			return num_vertices;
		}
		num_vertices = ClipPolygonAgainstPlane(m_BottomPlane, num_vertices, ref new_vertex, ref new_normal, ref temp_vertex, ref temp_normal);
		if (num_vertices == 0) {
			return num_vertices;
		}
		num_vertices = ClipPolygonAgainstPlane(m_TopPlane, num_vertices, ref temp_vertex, ref temp_normal, ref new_vertex, ref new_normal);
		if (num_vertices == 0) {
			return num_vertices;
		}
		num_vertices = ClipPolygonAgainstPlane(m_BackPlane, num_vertices, ref new_vertex, ref new_normal, ref temp_vertex, ref temp_normal);
		if (num_vertices == 0) {
			return num_vertices;
		}
		num_vertices = ClipPolygonAgainstPlane(m_FrontPlane, num_vertices, ref temp_vertex, ref temp_normal, ref new_vertex, ref new_normal);
		return num_vertices;
	}

	bool AddPolygon(int vertex_count, Vector3[] vertex, Vector3[] normal) {
		int index_vertex = m_VertexCount;
		// Both limits use >=, so totals never reach the maxima: with 117 vertices stored, a
		// 3-vertex polygon (117 + 3 = 120) is rejected.
		if (index_vertex + vertex_count >= MAX_DECAL_VERTICES) {
			return false;
		}
		
		int index_array = m_IndexCount;
		if (index_array + (vertex_count - 2) * 3 >= MAX_DECAL_INDICES) {
			return false;
		}
		
		// Add vertex index groups to form triangles for this polygon
		for (int i = 2; i < vertex_count; i++) {
			// Fan triangulation around the first vertex gives vertex_count - 2 triangles; 5
			// vertices at base 10 add (10,11,12), (10,12,13) and (10,13,14).
			m_IndexArray[index_array] = index_vertex;
			m_IndexArray[index_array + 1] = index_vertex + (i - 1);
			m_IndexArray[index_array + 2] = index_vertex + i;
			
			index_array += 3;
		}
		
		// Record our new total for indices
		m_IndexCount = index_array;
		
		for (int i = 0; i < vertex_count; i++) {
			// Output vertex position
			m_VertexArray[index_vertex] = vertex[i];
			
			// Output normal
			m_NormalArray[index_vertex] = normal[i];
			
			float alpha = 1;
			
			// Output vertex color
			m_ColorArray[index_vertex] = new Color(1, 1, 1, alpha);
			
			index_vertex++;
		}

		m_VertexCount = index_vertex;

		return true;
	}

	int ClipPolygonAgainstPlane(Plane plane, int vertex_count, ref Vector3[] vertex, ref Vector3[] normal, ref Vector3[] new_vertex, ref Vector3[] new_normal) {		
		bool[] v_in_front = new bool[10];
		int num_vertices_in_front = 0;
		
		// Loop through all the vertices, determine if they are is_in_front of the plane or not.
		for (int i = 0; i < vertex_count; ++i) {
			// is_in_front is true for a vertex on the negative side, which is outside the box.
			bool is_in_front = !plane.GetSide(vertex[i]);
			v_in_front[i] = is_in_front;
			if (is_in_front) {
				num_vertices_in_front += 1;
			}
		}
		
		// If all of the vertices of the face were in front, the face is clipped away entirely.
		if (num_vertices_in_front == vertex_count) {
			return 0;
		}
		
		// We take a simple approach to clipping the polygon to the plane.
		int vertex_index = 0;
		
		for (int this_index = 0; this_index < vertex_count; this_index++) {
			// next_index is the previous vertex, wrapping from 0 to the last.
			int next_index = this_index != 0 ? this_index-1 : vertex_count-1;
			
			if (v_in_front[this_index])	{
				if (!v_in_front[next_index]) {
					Vector3 v0 = vertex[next_index];
					Vector3 v1 = vertex[this_index];
					Vector3 directionV0toV1 = v1 - v0;
					
					directionV0toV1.Normalize();
					
					float delta = 0;
					
					// Both branches cast from the inside vertex toward the outside one, so delta
					// is the positive distance to the plane and the new point lies on it.
					plane.Raycast(new Ray(v0, directionV0toV1), out delta);
					
					new_vertex[vertex_index] = v0 + directionV0toV1 * delta;
					new_normal[vertex_index] = Vector3.Lerp(normal[next_index], normal[this_index], delta);
					vertex_index++;
				} else {
					// we don't need to insert anything
				}
			} else {
				if (v_in_front[next_index]) {
					Vector3 v0 = vertex[this_index];
					Vector3 v1 = vertex[next_index];
					Vector3 directionV0toV1 = v1 - v0;
					directionV0toV1.Normalize();
					
					float delta = 0;
					
					plane.Raycast(new Ray(v0, directionV0toV1), out delta);
					
					new_vertex[vertex_index] = v0 + directionV0toV1 * delta;
					
					Vector3 normal0 = normal[this_index];
					Vector3 normal1 = normal[next_index];
					new_normal[vertex_index] = Vector3.Lerp(normal0, normal1, delta);
					vertex_index++;
				}
				new_vertex[vertex_index] = vertex[this_index];
				new_normal[vertex_index] = normal[this_index];
				vertex_index++;
			}
		}
		return vertex_index;
	}

	/// <summary>
	/// Called once per frame by DecalManager, which compares this age with lifeTime.
	/// </summary>
	public void Update() {
		timeAlive += Time.deltaTime;
	}
}
