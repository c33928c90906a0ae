/*
 * Builds a procedural staircase inside a Unity GameObject's local space from the sizes, flags and
 * materials in stairsInfo. It produces a render mesh with two submeshes and a separate, coarse
 * collision mesh. OnEnable must run first: it creates both meshes, a renderer, a MeshCollider and
 * a hidden child renderer that draws the collision mesh as a highlight. FullRegenerate then
 * rebuilds both meshes and assigns materials whenever stairsInfo changes. The render and collision
 * builders compute the step count with the same rule, so the collider's slope lines up with the
 * step edges. ContainsWorldSpacePoint tests points against a region below that slope using only
 * stairsInfo's sizes.
 */
using UnityEngine;

public class LevelEditorStairs : MonoBehaviour
{
	/// <summary>
	/// Read only on the first OnEnable; when true, no LevelEditorProxy is attached. Unity runs
	/// OnEnable inside AddComponent on an active object, so this must be set before the component
	/// is first enabled to affect that call.
	/// </summary>
	public bool playing;
	private const float MinStairDepth = 0.25f;
	private const float MaxStairDepth = 0.4f;
	private const float MinStairHeight = 0.15f;
	private const float MaxStairHeight = 0.24f;
	/// <summary>
	/// Target size of one step. The builders divide the height or the depth by one of these and
	/// round down to get the step count.
	/// </summary>
	public const float IdealStairDepth = 0.325f;
	public const float IdealStairHeight = 0.195f;
	/// <summary>
	/// Depth-to-height ratios derived from the step limits above: 0.25/0.24 ≈ 1.0417 for the
	/// minimum, 0.4/0.15 ≈ 2.6667 for the maximum and 0.325/0.195 ≈ 1.6667 for the ideal.
	/// </summary>
	public const float MinDepthHeightRatio = 1.0416667f;
	public const float MaxDepthHeightRatio = 2.6666665f;
	/// <summary>
	/// The ideal ratio is the threshold that decides whether the step count follows the height or
	/// the depth.
	/// </summary>
	public const float IdealDepthHeightRatio = 1.6666666f;

	/// <summary>
	/// Render mesh with two submeshes, created in OnEnable and destroyed in OnDestroy.
	/// </summary>
	private Mesh mesh;
	/// <summary>
	/// Coarse shape shared by the MeshCollider and the highlight child, so one rebuild updates
	/// both.
	/// </summary>
	private Mesh collisionMesh;
	private MeshFilter stairsMesh;
	private MeshRenderer stairsRenderer;
	private MeshRenderer highlightRenderer;
	public MeshCollider meshCollider;

	public UGCLevel.StairsInfo stairsInfo;

	public LevelEditorProxy proxy;
	public bool selected;

	private void OnEnable()
	{
		// Guard so that re-enabling after a disable reuses the existing meshes and components
		// instead of adding a second MeshFilter, renderer and collider.
		if (mesh)
		{
			return;
		}
		mesh = new Mesh();
		collisionMesh = new Mesh();
		stairsMesh = gameObject.AddComponent<MeshFilter>();
		stairsMesh.sharedMesh = mesh;
		stairsRenderer = gameObject.AddComponent<MeshRenderer>();
		meshCollider = gameObject.AddComponent<MeshCollider>();
		meshCollider.sharedMesh = collisionMesh;
		// The highlight child sits at the same local pose and renders collisionMesh. The highlight
		// therefore shows the collider's simplified outline rather than the stepped mesh, and it
		// starts hidden.
		GameObject highlightMesh = new GameObject();
		highlightMesh.transform.parent = transform;
		highlightMesh.transform.localPosition = Vector3.zero;
		highlightMesh.transform.localRotation = Quaternion.identity;
		highlightMesh.AddComponent<MeshFilter>().sharedMesh = collisionMesh;
		highlightRenderer = highlightMesh.AddComponent<MeshRenderer>();
		highlightRenderer.enabled = false;
		// Only stairs built for editing get a proxy, and it is flagged as stairs.
		if (!playing)
		{
			proxy = gameObject.AddComponent<LevelEditorProxy>();
			proxy.isStairs = true;
		}
		gameObject.layer = LayerManager.StaticDefaultLayer;
		RemoveHighlight();
	}

	private void OnDestroy()
	{
		// Meshes made with new Mesh() are not freed when their GameObject is destroyed, so they
		// are destroyed here explicitly. The null checks make a second call harmless.
		if (mesh)
		{
			DestroyImmediate(mesh);
			mesh = null;
		}
		if (collisionMesh)
		{
			DestroyImmediate(collisionMesh);
			collisionMesh = null;
		}
	}

	/// <summary>
	/// Rebuilds everything from the current stairsInfo. It depends on the meshes, renderer and
	/// collider created in OnEnable.
	/// </summary>
	public void FullRegenerate()
	{
		SetupMesh();
		SetupCollisionMesh();
		// The material array order matches the submesh indices set in SetupMesh: element 0
		// (stairsMaterial) covers treads and risers, element 1 (sideMaterial) covers side walls
		// and undersides.
		stairsRenderer.sharedMaterials = new Material[]{
			LevelEditor.GetMaterial(stairsInfo.stairsMaterial),
			LevelEditor.GetMaterial(stairsInfo.sideMaterial)
		};
	}

	/// <summary>
	/// Builds the stepped render mesh in local space: x spans the width centred on 0, y rises from
	/// 0 to height, and z runs from 0 to depth. Step i occupies z from i*stairDepth to
	/// (i+1)*stairDepth, with its tread at y=(i+1)*stairHeight. No vertices are shared between
	/// faces, so each quad gets its own four corners with a flat normal and tangent.
	/// </summary>
	private void SetupMesh()
	{
		float stairsSlopeAngle = (stairsInfo.depth) / (stairsInfo.height);

		int numStairs;
		// Picks which dimension sets the step count by comparing depth/height to the ideal ratio.
		// Example: height 1 and depth 2 give a ratio of 2 ≥ 1.667, so numStairs = floor(2/0.325) =
		// 6. Height 1 and depth 1 give a ratio of 1, so numStairs = floor(1/0.195) = 5.
		if (stairsSlopeAngle < IdealDepthHeightRatio)
		{
			//height limited, snap to floor height
			numStairs = Mathf.FloorToInt(stairsInfo.height / IdealStairHeight);
		}
		else
		{
			//depth limited, snap to floor depth
			numStairs = Mathf.FloorToInt(stairsInfo.depth / IdealStairDepth);
		}

		// The chosen count is then spread over both dimensions, so the steps exactly fill the
		// height and the depth. With height 1, depth 2 and 6 steps, each step is 0.1667 high and
		// 0.3333 deep.
		float stairHeight = (stairsInfo.height / numStairs);
		float stairDepth = (stairsInfo.depth / numStairs);
		float stairWidth = stairsInfo.width;
		float halfStairWidth = stairWidth * 0.5f;
		float stairUVScale = stairsInfo.uvScaleStairs;
		float wallUVScale = stairsInfo.uvScaleWalls;
		// Buffer sizes must match exactly what the loop writes. Per step there are 4 quads of 4
		// vertices when closed (tread, riser, two side panels) or 6 quads when openUnder, plus 8
		// vertices for the floor and back wall when closed. For 6 closed steps that is 4*4*6+8 =
		// 104 vertices.
		int numVerts = (stairsInfo.openUnder ? (6 * 4 * numStairs) : ((4 * 4 * numStairs) + 8));
		// Submesh 0 holds two quads per step (12 indices). Submesh 1 holds two side quads per
		// step, plus either two underside quads per step when open or two closing quads (12
		// indices) when not. For 6 closed steps that is 72 and 84 indices.
		int numInsideTriIdx = (6 * 2 * numStairs);
		int numOutsideTriIdx = (stairsInfo.openUnder ? (6 * 4 * numStairs) : ((6 * 2 * numStairs) + 12));
		Vector3[] verts = new Vector3[numVerts];
		Vector3[] normals = new Vector3[numVerts];
		Vector4[] tangents = new Vector4[numVerts];
		Vector2[] uvs = new Vector2[numVerts];
		int[] insideTriIdx = new int[numInsideTriIdx];
		int[] outsideTriIdx = new int[numOutsideTriIdx];

		int vertOffset = 0;
		int insideTriIdxOffset = 0;
		int outsideTriIdxOffset = 0;
		// Each iteration appends the faces of one step. vertOffset and the matching index offset
		// advance by 4 and 6 per quad, so the arrays end exactly full.
		for (int i = 0; i < numStairs; ++i)
		{
			//INSIDE FACES INDEX SETUP
			//Stairs tops
			verts[vertOffset + 0] = new Vector3(-halfStairWidth, (i * stairHeight) + stairHeight, (i * stairDepth));
			// Tread quad at the top of step i. UVs are planar: the local x and z positions times
			// uvScaleStairs. Texture density therefore depends only on size and scale, not on the
			// step count.
			verts[vertOffset + 1] = new Vector3(halfStairWidth, (i * stairHeight) + stairHeight, (i * stairDepth));
			verts[vertOffset + 2] = new Vector3(halfStairWidth, (i * stairHeight) + stairHeight, (i * stairDepth) + stairDepth);
			verts[vertOffset + 3] = new Vector3(-halfStairWidth, (i * stairHeight) + stairHeight, (i * stairDepth) + stairDepth);
			normals[vertOffset + 0] = new Vector3(0.0f, 1.0f, 0.0f);
			normals[vertOffset + 1] = new Vector3(0.0f, 1.0f, 0.0f);
			normals[vertOffset + 2] = new Vector3(0.0f, 1.0f, 0.0f);
			normals[vertOffset + 3] = new Vector3(0.0f, 1.0f, 0.0f);
			tangents[vertOffset + 0] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 1] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 2] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 3] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			uvs[vertOffset + 0] = new Vector2(-halfStairWidth * stairUVScale, (i * stairDepth) * stairUVScale);
			uvs[vertOffset + 1] = new Vector2(halfStairWidth * stairUVScale, (i * stairDepth) * stairUVScale);
			uvs[vertOffset + 2] = new Vector2(halfStairWidth * stairUVScale, ((i * stairDepth) + (stairDepth)) * stairUVScale);
			uvs[vertOffset + 3] = new Vector2(-halfStairWidth * stairUVScale, ((i * stairDepth) + (stairDepth)) * stairUVScale);
			// Every quad is split into triangles (0,2,1) and (0,3,2) relative to its first corner.
			// The order in which its four corners are written is what sets the face's winding.
			insideTriIdx[insideTriIdxOffset + 0] = vertOffset;
			insideTriIdx[insideTriIdxOffset + 1] = vertOffset + 2;
			insideTriIdx[insideTriIdxOffset + 2] = vertOffset + 1;
			insideTriIdx[insideTriIdxOffset + 3] = vertOffset;
			insideTriIdx[insideTriIdxOffset + 4] = vertOffset + 3;
			insideTriIdx[insideTriIdxOffset + 5] = vertOffset + 2;
			vertOffset += 4;
			insideTriIdxOffset += 6;
			//Stairs Sides
			verts[vertOffset + 0] = new Vector3(-halfStairWidth, (i * stairHeight), (i * stairDepth));
			// Riser: the vertical front face of step i at z=i*stairDepth, covering only its own
			// rise and facing -z. Here the UV v coordinate follows height instead of depth.
			verts[vertOffset + 1] = new Vector3(halfStairWidth, (i * stairHeight), (i * stairDepth));
			verts[vertOffset + 2] = new Vector3(halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth));
			verts[vertOffset + 3] = new Vector3(-halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth));
			normals[vertOffset + 0] = new Vector3(0.0f, 0.0f, -1.0f);
			normals[vertOffset + 1] = new Vector3(0.0f, 0.0f, -1.0f);
			normals[vertOffset + 2] = new Vector3(0.0f, 0.0f, -1.0f);
			normals[vertOffset + 3] = new Vector3(0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 0] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 1] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 2] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			tangents[vertOffset + 3] = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
			uvs[vertOffset + 0] = new Vector2(-halfStairWidth * stairUVScale, (i * stairHeight) * stairUVScale);
			uvs[vertOffset + 1] = new Vector2(halfStairWidth * stairUVScale, (i * stairHeight) * stairUVScale);
			uvs[vertOffset + 2] = new Vector2(halfStairWidth * stairUVScale, ((i * stairHeight) + (stairHeight)) * stairUVScale);
			uvs[vertOffset + 3] = new Vector2(-halfStairWidth * stairUVScale, ((i * stairHeight) + (stairHeight)) * stairUVScale);
			insideTriIdx[insideTriIdxOffset + 0] = vertOffset;
			insideTriIdx[insideTriIdxOffset + 1] = vertOffset + 2;
			insideTriIdx[insideTriIdxOffset + 2] = vertOffset + 1;
			insideTriIdx[insideTriIdxOffset + 3] = vertOffset;
			insideTriIdx[insideTriIdxOffset + 4] = vertOffset + 3;
			insideTriIdx[insideTriIdxOffset + 5] = vertOffset + 2;
			vertOffset += 4;
			insideTriIdxOffset += 6;
			//OUTSIDE FACES INDEX SETUP
			//Left Side of Stairs
			verts[vertOffset + 0] = new Vector3(-halfStairWidth, (stairsInfo.openUnder ? (i * stairHeight) : 0.0f), (i * stairDepth) + (stairDepth));
			// Left side panel, added to submesh 1. When closed it reaches down to the floor (y=0),
			// so the panels together form a solid stepped wall. When openUnder it covers only the
			// step's own rise, leaving a gap under the flight. UV u follows z and v follows y,
			// both scaled by uvScaleWalls.
			verts[vertOffset + 1] = new Vector3(-halfStairWidth, (stairsInfo.openUnder ? (i * stairHeight) : 0.0f), (i * stairDepth));
			verts[vertOffset + 2] = new Vector3(-halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth));
			verts[vertOffset + 3] = new Vector3(-halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth) + (stairDepth));
			normals[vertOffset + 0] = new Vector3(-1.0f, 0.0f, 0.0f);
			normals[vertOffset + 1] = new Vector3(-1.0f, 0.0f, 0.0f);
			normals[vertOffset + 2] = new Vector3(-1.0f, 0.0f, 0.0f);
			normals[vertOffset + 3] = new Vector3(-1.0f, 0.0f, 0.0f);
			tangents[vertOffset + 0] = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
			tangents[vertOffset + 1] = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
			tangents[vertOffset + 2] = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
			tangents[vertOffset + 3] = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
			uvs[vertOffset + 0] = new Vector2((i * stairDepth + (stairDepth)) * wallUVScale, (stairsInfo.openUnder ? (i * stairHeight) * wallUVScale : 0.0f));
			uvs[vertOffset + 1] = new Vector2((i * stairDepth) * wallUVScale, (stairsInfo.openUnder ? (i * stairHeight) * wallUVScale : 0.0f));
			uvs[vertOffset + 2] = new Vector2((i * stairDepth) * wallUVScale, ((i * stairHeight) + (stairHeight)) * wallUVScale);
			uvs[vertOffset + 3] = new Vector2((i * stairDepth + (stairDepth)) * wallUVScale, ((i * stairHeight) + (stairHeight)) * wallUVScale);
			outsideTriIdx[outsideTriIdxOffset + 0] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 1] = vertOffset + 2;
			outsideTriIdx[outsideTriIdxOffset + 2] = vertOffset + 1;
			outsideTriIdx[outsideTriIdxOffset + 3] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 4] = vertOffset + 3;
			outsideTriIdx[outsideTriIdxOffset + 5] = vertOffset + 2;
			vertOffset += 4;
			outsideTriIdxOffset += 6;
			//right side of stairs
			verts[vertOffset + 0] = new Vector3(halfStairWidth, (stairsInfo.openUnder ? (i * stairHeight) : 0.0f), (i * stairDepth));
			// Right side panel, built like the left one but with its corners in mirrored order and
			// its normal along +x.
			verts[vertOffset + 1] = new Vector3(halfStairWidth, (stairsInfo.openUnder ? (i * stairHeight) : 0.0f), (i * stairDepth) + (stairDepth));
			verts[vertOffset + 2] = new Vector3(halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth) + (stairDepth));
			verts[vertOffset + 3] = new Vector3(halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth));
			normals[vertOffset + 0] = new Vector3(1.0f, 0.0f, 0.0f);
			normals[vertOffset + 1] = new Vector3(1.0f, 0.0f, 0.0f);
			normals[vertOffset + 2] = new Vector3(1.0f, 0.0f, 0.0f);
			normals[vertOffset + 3] = new Vector3(1.0f, 0.0f, 0.0f);
			tangents[vertOffset + 0] = new Vector4(0.0f, 0.0f, 1.0f, -1.0f);
			tangents[vertOffset + 1] = new Vector4(0.0f, 0.0f, 1.0f, -1.0f);
			tangents[vertOffset + 2] = new Vector4(0.0f, 0.0f, 1.0f, -1.0f);
			tangents[vertOffset + 3] = new Vector4(0.0f, 0.0f, 1.0f, -1.0f);
			uvs[vertOffset + 0] = new Vector2((i * stairDepth) * wallUVScale, (stairsInfo.openUnder ? (i * stairHeight) * wallUVScale : 0.0f));
			uvs[vertOffset + 1] = new Vector2(((i * stairDepth) + (stairDepth)) * wallUVScale, (stairsInfo.openUnder ? (i * stairHeight) * wallUVScale : 0.0f));
			uvs[vertOffset + 2] = new Vector2(((i * stairDepth) + (stairDepth)) * wallUVScale, ((i * stairHeight) + (stairHeight)) * wallUVScale);
			uvs[vertOffset + 3] = new Vector2((i * stairDepth) * wallUVScale, ((i * stairHeight) + (stairHeight)) * wallUVScale);
			outsideTriIdx[outsideTriIdxOffset + 0] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 1] = vertOffset + 2;
			outsideTriIdx[outsideTriIdxOffset + 2] = vertOffset + 1;
			outsideTriIdx[outsideTriIdxOffset + 3] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 4] = vertOffset + 3;
			outsideTriIdx[outsideTriIdxOffset + 5] = vertOffset + 2;
			vertOffset += 4;
			outsideTriIdxOffset += 6;
			// With openUnder each step becomes a separate block, so it also needs its own
			// underside and back face; both go into submesh 1.
			if (stairsInfo.openUnder)
			{
				//UNDER FACES
				//stairs top faces (bottom faces of stairs)
				verts[vertOffset + 0] = new Vector3(-halfStairWidth, (i * stairHeight), (i * stairDepth) + (stairDepth));
				// Underside of step i at y=i*stairHeight with a downward normal, textured with the
				// stair scale like the tread.
				verts[vertOffset + 1] = new Vector3(halfStairWidth, (i * stairHeight), (i * stairDepth) + (stairDepth));
				verts[vertOffset + 2] = new Vector3(halfStairWidth, (i * stairHeight), (i * stairDepth));
				verts[vertOffset + 3] = new Vector3(-halfStairWidth, (i * stairHeight), (i * stairDepth));
				normals[vertOffset + 0] = new Vector3(0.0f, -1.0f, 0.0f);
				normals[vertOffset + 1] = new Vector3(0.0f, -1.0f, 0.0f);
				normals[vertOffset + 2] = new Vector3(0.0f, -1.0f, 0.0f);
				normals[vertOffset + 3] = new Vector3(0.0f, -1.0f, 0.0f);
				tangents[vertOffset + 0] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 1] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 2] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 3] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				uvs[vertOffset + 0] = new Vector2(-halfStairWidth * stairUVScale, (i * stairDepth + stairDepth) * stairUVScale);
				uvs[vertOffset + 1] = new Vector2(halfStairWidth * stairUVScale, (i * stairDepth + stairDepth) * stairUVScale);
				uvs[vertOffset + 2] = new Vector2(halfStairWidth * stairUVScale, (i * stairDepth) * stairUVScale);
				uvs[vertOffset + 3] = new Vector2(-halfStairWidth * stairUVScale, (i * stairDepth) * stairUVScale);
				outsideTriIdx[outsideTriIdxOffset + 0] = vertOffset;
				outsideTriIdx[outsideTriIdxOffset + 1] = vertOffset + 2;
				outsideTriIdx[outsideTriIdxOffset + 2] = vertOffset + 1;
				outsideTriIdx[outsideTriIdxOffset + 3] = vertOffset;
				outsideTriIdx[outsideTriIdxOffset + 4] = vertOffset + 3;
				outsideTriIdx[outsideTriIdxOffset + 5] = vertOffset + 2;
				vertOffset += 4;
				outsideTriIdxOffset += 6;
				//stairs side faces (bottom faces of stairs)
				verts[vertOffset + 0] = new Vector3(halfStairWidth, (i * stairHeight), (i * stairDepth) + (stairDepth));
				// Back face of step i at z=(i+1)*stairDepth with a +z normal, closing the block
				// behind its tread.
				verts[vertOffset + 1] = new Vector3(-halfStairWidth, (i * stairHeight), (i * stairDepth) + (stairDepth));
				verts[vertOffset + 2] = new Vector3(-halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth) + (stairDepth));
				verts[vertOffset + 3] = new Vector3(halfStairWidth, (i * stairHeight) + (stairHeight), (i * stairDepth) + (stairDepth));
				normals[vertOffset + 0] = new Vector3(0.0f, 0.0f, 1.0f);
				normals[vertOffset + 1] = new Vector3(0.0f, 0.0f, 1.0f);
				normals[vertOffset + 2] = new Vector3(0.0f, 0.0f, 1.0f);
				normals[vertOffset + 3] = new Vector3(0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 0] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 1] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 2] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				tangents[vertOffset + 3] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
				uvs[vertOffset + 0] = new Vector2(halfStairWidth * wallUVScale, (i * stairHeight) * wallUVScale);
				uvs[vertOffset + 1] = new Vector2(-halfStairWidth * wallUVScale, (i * stairHeight) * wallUVScale);
				uvs[vertOffset + 2] = new Vector2(-halfStairWidth * wallUVScale, ((i * stairHeight) + (stairHeight)) * wallUVScale);
				uvs[vertOffset + 3] = new Vector2(halfStairWidth * wallUVScale, ((i * stairHeight) + (stairHeight)) * wallUVScale);
				outsideTriIdx[outsideTriIdxOffset + 0] = vertOffset;
				outsideTriIdx[outsideTriIdxOffset + 1] = vertOffset + 2;
				outsideTriIdx[outsideTriIdxOffset + 2] = vertOffset + 1;
				outsideTriIdx[outsideTriIdxOffset + 3] = vertOffset;
				outsideTriIdx[outsideTriIdxOffset + 4] = vertOffset + 3;
				outsideTriIdx[outsideTriIdxOffset + 5] = vertOffset + 2;
				vertOffset += 4;
				outsideTriIdxOffset += 6;
			}
		}

		// A closed staircase instead gets one floor quad under the whole run and one full-height
		// back wall. These use the 8 extra vertices and 12 extra indices reserved in the sizes
		// above.
		if (!stairsInfo.openUnder)
		{
			//bottom face at the end of the staircase
			verts[vertOffset + 0] = new Vector3(-halfStairWidth, 0.0f, numStairs * stairDepth);
			verts[vertOffset + 1] = new Vector3(halfStairWidth, 0.0f, numStairs * stairDepth);
			verts[vertOffset + 2] = new Vector3(halfStairWidth, 0.0f, 0.0f);
			verts[vertOffset + 3] = new Vector3(-halfStairWidth, 0.0f, 0.0f);
			normals[vertOffset + 0] = new Vector3(0.0f, -1.0f, 0.0f);
			normals[vertOffset + 1] = new Vector3(0.0f, -1.0f, 0.0f);
			normals[vertOffset + 2] = new Vector3(0.0f, -1.0f, 0.0f);
			normals[vertOffset + 3] = new Vector3(0.0f, -1.0f, 0.0f);
			tangents[vertOffset + 0] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 1] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 2] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 3] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			uvs[vertOffset + 0] = new Vector2(-halfStairWidth * wallUVScale, (numStairs * stairDepth) * wallUVScale);
			uvs[vertOffset + 1] = new Vector2(halfStairWidth * wallUVScale, (numStairs * stairDepth) * wallUVScale);
			uvs[vertOffset + 2] = new Vector2(halfStairWidth * wallUVScale, 0.0f);
			uvs[vertOffset + 3] = new Vector2(-halfStairWidth * wallUVScale, 0.0f);
			outsideTriIdx[outsideTriIdxOffset + 0] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 1] = vertOffset + 2;
			outsideTriIdx[outsideTriIdxOffset + 2] = vertOffset + 1;
			outsideTriIdx[outsideTriIdxOffset + 3] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 4] = vertOffset + 3;
			outsideTriIdx[outsideTriIdxOffset + 5] = vertOffset + 2;
			vertOffset += 4;
			outsideTriIdxOffset += 6;
			// Back wall at z = numStairs*stairDepth, running from the floor up to
			// numStairs*stairHeight, which is the full height.
			verts[vertOffset + 0] = new Vector3(halfStairWidth, 0.0f, numStairs * stairDepth);
			verts[vertOffset + 1] = new Vector3(-halfStairWidth, 0.0f, numStairs * stairDepth);
			verts[vertOffset + 2] = new Vector3(-halfStairWidth, numStairs * stairHeight, numStairs * stairDepth);
			verts[vertOffset + 3] = new Vector3(halfStairWidth, numStairs * stairHeight, numStairs * stairDepth);
			normals[vertOffset + 0] = new Vector3(0.0f, 0.0f, 1.0f);
			normals[vertOffset + 1] = new Vector3(0.0f, 0.0f, 1.0f);
			normals[vertOffset + 2] = new Vector3(0.0f, 0.0f, 1.0f);
			normals[vertOffset + 3] = new Vector3(0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 0] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 1] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 2] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			tangents[vertOffset + 3] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);
			uvs[vertOffset + 0] = new Vector2(halfStairWidth * wallUVScale, 0.0f);
			uvs[vertOffset + 1] = new Vector2(-halfStairWidth * wallUVScale, 0.0f);
			uvs[vertOffset + 2] = new Vector2(-halfStairWidth * wallUVScale, (numStairs * stairHeight) * wallUVScale);
			uvs[vertOffset + 3] = new Vector2(halfStairWidth * wallUVScale, (numStairs * stairHeight) * wallUVScale);
			outsideTriIdx[outsideTriIdxOffset + 0] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 1] = vertOffset + 2;
			outsideTriIdx[outsideTriIdxOffset + 2] = vertOffset + 1;
			outsideTriIdx[outsideTriIdxOffset + 3] = vertOffset;
			outsideTriIdx[outsideTriIdxOffset + 4] = vertOffset + 3;
			outsideTriIdx[outsideTriIdxOffset + 5] = vertOffset + 2;
			vertOffset += 4;
			outsideTriIdxOffset += 6;
		}

		// Clear comes first so the new vertex arrays can differ in length from the old ones
		// without conflicting with the old triangle indices. subMeshCount must be 2 before
		// SetTriangles writes to submesh 1.
		mesh.Clear();
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.tangents = tangents;
		mesh.uv = uvs;
		mesh.subMeshCount = 2;
		mesh.SetTriangles(insideTriIdx, 0);
		mesh.SetTriangles(outsideTriIdx, 1);
	}

	private void SetupCollisionMesh()
	{
		float stairsSlopeAngle = (stairsInfo.depth) / (stairsInfo.height);
		int numStairs;
		if (stairsSlopeAngle < IdealDepthHeightRatio)
		{
			//height limited, snap to floor height
			numStairs = Mathf.FloorToInt(stairsInfo.height / IdealStairHeight);
		}
		else
		{
			//depth limited, snap to floor depth
			numStairs = Mathf.FloorToInt(stairsInfo.depth / IdealStairDepth);
		}

		float stairHeight = (stairsInfo.height / numStairs);
		float stairDepth = (stairsInfo.depth / numStairs);
		float stairWidth = stairsInfo.width;
		float halfStairWidth = stairWidth * 0.5f;
		Vector3[] verts = new Vector3[stairsInfo.openUnder ? 12 : 8];
		int[] triIdx = new int[stairsInfo.openUnder ? 24 : 30];
		// The slope runs from the floor at z=-stairDepth to full height at z=depth-stairDepth.
		// Shifted back one step this way, it passes through each nosing: at z=i*stairDepth its
		// height is (i+1)*stairHeight, the top of step i. With steps of 0.1667 by 0.3333, z=0
		// gives 0.1667.
		verts[0] = new Vector3(-halfStairWidth, 0, -stairDepth);
		verts[1] = new Vector3(halfStairWidth, 0, -stairDepth);
		verts[2] = new Vector3(halfStairWidth, (numStairs * stairHeight), (numStairs * stairDepth) - stairDepth);
		verts[3] = new Vector3(-halfStairWidth, (numStairs * stairHeight), (numStairs * stairDepth) - stairDepth);
		// Vertices 4 and 5 close a flat strip at full height, from z=depth-stairDepth to depth,
		// over the top tread.
		verts[4] = new Vector3(halfStairWidth, (numStairs * stairHeight), (numStairs * stairDepth));
		verts[5] = new Vector3(-halfStairWidth, (numStairs * stairHeight), (numStairs * stairDepth));
		// Indices 0 to 5 form the slope quad and 6 to 11 the top strip; the remaining indices
		// depend on openUnder.
		triIdx[0] = 0;
		triIdx[1] = 2;
		triIdx[2] = 1;
		triIdx[3] = 0;
		triIdx[4] = 3;
		triIdx[5] = 2;
		triIdx[6] = 3;
		triIdx[7] = 4;
		triIdx[8] = 2;
		triIdx[9] = 3;
		triIdx[10] = 5;
		triIdx[11] = 4;
		if (stairsInfo.openUnder)
		{
			// Open stairs: vertices 6 to 9 form an underside slope from the top step's lower back
			// edge (height-stairHeight at z=depth) down to the floor at z=stairDepth. It passes
			// through each step's lower back edge: at z=(i+1)*stairDepth its height is
			// i*stairHeight.
			verts[6] = new Vector3(halfStairWidth, (numStairs * stairHeight) - stairHeight, (numStairs * stairDepth));
			verts[7] = new Vector3(-halfStairWidth, (numStairs * stairHeight) - stairHeight, (numStairs * stairDepth));
			verts[8] = new Vector3(halfStairWidth, 0, stairDepth);
			verts[9] = new Vector3(-halfStairWidth, 0, stairDepth);
			// Vertices 10 and 11 add a floor strip under the first step, from z=0 to stairDepth.
			verts[10] = new Vector3(halfStairWidth, 0, 0);
			verts[11] = new Vector3(-halfStairWidth, 0, 0);
			triIdx[12] = 6;
			triIdx[13] = 8;
			triIdx[14] = 7;
			triIdx[15] = 6;
			triIdx[16] = 9;
			triIdx[17] = 8;
			triIdx[18] = 9;
			triIdx[19] = 10;
			triIdx[20] = 8;
			triIdx[21] = 9;
			triIdx[22] = 11;
			triIdx[23] = 10;
		}
		else
		{
			// Closed stairs: two floor corners at the back, which the triangles below join to the
			// ramp to close the shape down to y=0.
			verts[6] = new Vector3(halfStairWidth, 0, (numStairs * stairDepth));
			verts[7] = new Vector3(-halfStairWidth, 0, (numStairs * stairDepth));
			triIdx[12] = 1;
			triIdx[13] = 2;
			triIdx[14] = 6;
			triIdx[15] = 6;
			triIdx[16] = 2;
			triIdx[17] = 4;
			triIdx[18] = 0;
			triIdx[19] = 7;
			triIdx[20] = 3;
			triIdx[21] = 3;
			triIdx[22] = 7;
			triIdx[23] = 4;
			triIdx[24] = 0;
			triIdx[25] = 7;
			triIdx[26] = 6;
			triIdx[27] = 0;
			triIdx[28] = 6;
			triIdx[29] = 1;
		}
		// The collider is detached and made non-convex while its mesh is rewritten. It is then
		// reattached and set convex, so Unity builds a fresh convex shape from the new vertices.
		meshCollider.sharedMesh = null;
		meshCollider.convex = false;
		collisionMesh.Clear();
		collisionMesh.vertices = verts;
		collisionMesh.triangles = triIdx;
		meshCollider.sharedMesh = collisionMesh;
		meshCollider.convex = true;
	}

	public void Highlight(Material highlightMaterial)
	{
		// Shows the collision shape in the given material. The renderer belongs to the child made
		// in OnEnable, so this needs OnEnable to have run first.
		highlightRenderer.enabled = true;
		highlightRenderer.sharedMaterial = highlightMaterial;
	}

	public void RemoveHighlight()
	{
		highlightRenderer.enabled = false;
	}

	public bool ContainsWorldSpacePoint(Vector3 point)
	{
		// Works in the component's local frame. The box test is strict on x and z; y may sit on
		// the floor within Mathf.Epsilon and must stay MaxStairHeight (0.24) below the full
		// height.
		point = transform.InverseTransformPoint(point);
		//is within the stairs's depth/height/width space
		if (point.x > stairsInfo.width * -0.5f &&
			point.x < stairsInfo.width * 0.5f &&
			point.y >= -Mathf.Epsilon && point.y < stairsInfo.height - MaxStairHeight &&
			point.z > 0 && point.z < stairsInfo.depth)
		{
			//check if it's in between the collision surface of the stairs (above) and the floor of the stairs
			float yInSlope = ((point.z / stairsInfo.depth) * stairsInfo.height);
			// The line from the floor at z=0 to full height at z=depth is lowered by
			// MaxStairHeight, so only points at least 0.24 below it count. Example: height 1,
			// depth 2 and z=1 give yInSlope 0.5, so y must be under 0.26.
			if (point.y < yInSlope - MaxStairHeight)
			{
				return true;
			}
		}
		return false;
	}
}
