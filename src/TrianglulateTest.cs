using UnityEngine;
using System.Collections.Generic;
using SelraFen.TriangulationForUnity;
using SelraFen.TriangulationForUnity.Examples.Data;

public class EarClipTriangle {
    public Vector2 a, b, c;
    public Rect bounds;

    public EarClipTriangle(Vector2 a, Vector2 b, Vector2 c){
		            
		// Starts as a zero-size rect at a and widens to take in b and c, giving the axis-aligned
		// bounds of all three.
		bounds = new Rect(a.x, a.y, 0, 0);
		Vector2[] points = {a,b,c};
		for (int i = 1; i < 3; i++){
			if(bounds.xMin > points[i].x) bounds.xMin = points[i].x;
			if(bounds.xMax < points[i].x) bounds.xMax = points[i].x;
			if(bounds.yMin > points[i].y) bounds.yMin = points[i].y;
			if(bounds.yMax < points[i].y) bounds.yMax = points[i].y;
		}
    }

}

public class TriangleEarClipper {


	public TriangleEarClipper(){
		
	}

	/// <summary>
	/// Ear clipping over the points in array order; returns index triples. Fewer than 3 points give
	/// an empty array. intersectionFound is only ever set to true here, so the caller must reset
	/// it.
	/// </summary>
	public static int[] Triangulate(Vector2[] points, ref bool intersectionFound){

		int numPoints = points.Length;

		List<int> pointIDs = new List<int>();
		for (int i = 0; i < numPoints; i++){
			pointIDs.Add(i);
		}
		
		int pointsLeft = pointIDs.Count;

		List<int> indices = new List<int>();
		if (numPoints < 3) return indices.ToArray();
		
		// Counts passes in a row that clip no ear. After 100 such passes the loop gives up, and
		// the first three remaining ids form the last triangle.
		int maxIterCount = 100;
		while (pointsLeft > 3){
			for (int i = 0; i < pointsLeft; i++){
				int c = pointIDs[i];
				int a;
				// a and b are the next two ids after c, wrapping round. With 5 left and i = 4, a =
				// ids[0] and b = ids[1].
				if(i >= pointsLeft-1) a = pointIDs[0]; else a = pointIDs[i+1];
				int b;
				if(i >= pointsLeft-2) b = pointIDs[i+2-pointsLeft]; else b = pointIDs[i+2];

				Vector2 p0 = points[a];
				Vector2 p1 = points[c];
				Vector2 p2 = points[b];

				float distA = Vector2.Distance(p0,p1);
				float distB = Vector2.Distance(p1,p2);
				float distC = Vector2.Distance(p2,p0);

				// Only the sign matters: acos lies in 0 to 180, so the value is negative exactly
				// when c, a, b wind the wrong way. Mathf.Sign(0) is 1, so collinear triples pass.
				// A zero-length side gives NaN, which also passes.
				float angle = Mathf.Rad2Deg * Mathf.Acos((Mathf.Pow(distB, 2) - Mathf.Pow(distA, 2) - Mathf.Pow(distC, 2)) / (2 * distA * distC))
					* Mathf.Sign(Sign(points[c], points[a], points[b]));
				
				if (angle < 0) continue;

				bool found2 = true;
				for (int j = 0; j < pointsLeft; j++) {
					int pointId = pointIDs[j];
					if(pointId == c || pointId == a || pointId == b) continue;
					if(IntersectsTriangle2(points[c], points[a], points[b], points[pointId])) {
						intersectionFound = true;
						found2 = false;
						break;
					}
				}
				if(found2){
					indices.Add(c);
					indices.Add(a);
					indices.Add(b);

					// a lies between c and b in the ring, so it is the clipped ear tip.
					pointIDs.Remove(a);
					maxIterCount = 100;
					pointsLeft = pointIDs.Count;
					i--;
					break;
				}
				
			}
			// Each clip resets the count to 100, so it only runs down across passes that clip
			// nothing.
			maxIterCount --;
			if(maxIterCount <0) break;
			
		}
		// The three ids left over close the polygon.
		indices.Add(pointIDs[0]);
		indices.Add(pointIDs[1]);
		indices.Add(pointIDs[2]);

		// Reversing the whole list flips every triangle's winding as well as the order of the
		// triangles.
		indices.Reverse();

		return indices.ToArray();
	}

	

    /// <summary>
    /// True when P lies on the same side of all three edges, in either winding. A zero Sign counts
    /// with the positive side.
    /// </summary>
    private static bool IntersectsTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P) {
        bool b1 = Sign(P, A, B) < 0.0f;
        bool b2 = Sign(P, B, C) < 0.0f;
        bool b3 = Sign(P, C, A) < 0.0f;
        return ((b1 == b2) && (b2 == b3));
    }

    /// <summary>
    /// Twice the signed area of the three points. (0,0), (1,0), (0,1) give 1, the reverse order
    /// gives -1, and collinear points give 0.
    /// </summary>
    private static float Sign(Vector2 p1, Vector2 p2, Vector2 p3) {
        return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
    }



    /// <summary>
    /// Same test as IntersectsTriangle but with P as the origin; each cross value is the signed
    /// area of P and one edge.
    /// </summary>
    private static bool IntersectsTriangle2(Vector2 A, Vector2 B, Vector2 C, Vector2 P) {
        float cross1 = (A.x - P.x)*(B.y - P.y) - (B.x - P.x)*(A.y - P.y);
        float cross2 = (B.x - P.x) * (C.y - P.y) - (C.x - P.x) * (B.y - P.y);
        float cross3 = (C.x - P.x)*(A.y - P.y) - (A.x - P.x)*(C.y - P.y);
        return Sign(cross1) == Sign(cross2) && Sign(cross2) == Sign(cross3);
    }
	
    /// <summary>
    /// Yields 1 or -1 for nonzero n and is only meaningful away from zero.
    /// </summary>
    private static int Sign(float n) {
        return (int)(Mathf.Abs(n) / n);
    }

}

/// <summary>
/// Builds wall, floor and ceiling meshes from the XZ positions of every descendant transform, taken
/// in hierarchy order as a closed ring.
/// </summary>
public class TrianglulateTest : MonoBehaviour {
	// The generated wall mesh
	Mesh mesh;
	//Your floor's mesh filter (should use sharedMesh)
	public MeshFilter floorMeshFilter;
	//Your ceiling's mesh filter (should use sharedMesh)
	public MeshFilter ceilingMeshFilter;
	//The wall's height
	public float wallHeight = 4.0f;

	//Determines if the floor has triangles on both sides
	public bool doBackfacesOnFloor = false;
	//Determines if the walls have triangles on both sides
	public bool doBackfacesOnWalls = true;
	//Determines if the ceiling has triangles on both sides
	public bool doBackfacesOnCeiling = true;
	//Determines the floor's UV scale
	public float uvScaleFloor = 4f;
	//Determines the wall's UV scale
	public float uvScaleWalls = 4f;
	//Determines the ceiling's UV scale
	public float uvScaleCeiling = 4f;
	//Determines if there's a ceiling that's generated
	public bool haveCeiling = true;

	void OnEnable() {
		// Check to see if a mesh filter is attached to the same object
		if(GetComponent<MeshFilter>()) {
			// create new mesh
			mesh = new Mesh();
			// DontSave keeps the generated mesh out of the saved scene; OnDestroy frees it.
			mesh.hideFlags = HideFlags.DontSave;
			// set the mesh to the mesh component
			GetComponent<MeshFilter>().sharedMesh = mesh;
			// Add a mesh collider
			if(GetComponent<MeshCollider>()) {
				GetComponent<MeshCollider>().sharedMesh = mesh;
			}
			// Generate the room
			GenerateRoom();
		}
	}

	//Cleans up the walls
	void OnDestroy() {
		// DestroyImmediate also works in edit mode, where this component builds meshes through
		// OnDrawGizmos.
		if(mesh) DestroyImmediate(mesh); // removes the generated mesh
		mesh = null;
	}

	/// <summary>
	/// Makes two vertices per point, at ground and at wallHeight, plus a copy of the first pair at
	/// the end. The copy lets U run the full perimeter at the seam instead of wrapping back to
	/// zero.
	/// </summary>
	void UpdateWallMesh(Vector2[] points) {
		Vector3 VELOCITY_DIRECTION = Vector3.up;
		// Checks to see if there are enough points
		int pointCount = points.Length;
		if(pointCount > 3) { //Needs more than 3 points

			Bounds newBound = new Bounds(new Vector3(points[0].x, 0, points[1].y), new Vector3(1, 1, 1));

			// Creates the vertices
			int vertS = (pointCount * 2) + 2;
			// 4 points give 10 vertices; indices 8 and 9 repeat 0 and 1.
			Vector3[] vertices = new Vector3[vertS];
			Vector3[] normals = new Vector3[vertS];
			Vector4[] tangent = new Vector4[vertS];
			Vector2[] uvs = new Vector2[vertS];

			// Creates the triangles
			int trisS = (pointCount * 6);
			// Two triangles per segment: 4 points give 24 indices before backfaces.
			int[] tris = new int[trisS];

			//Creates carries a "U distance" to determine the uvs
			float distU = 0;

			// Segment i spans points i and i+1. For the last point, i*2+2 and i*2+3 land on the
			// seam pair.
			for(int i = 0; i < pointCount; i++) {
				// Generates the vertices (uvs are generated)
				vertices[i * 2] = new Vector3(points[i].x, 0, points[i].y);
				vertices[(i * 2) + 1] = new Vector3(points[i].x, wallHeight, points[i].y);

				// Stretches the bounds along the wall
				newBound.Encapsulate(vertices[(i * 2)]);
				newBound.Encapsulate(vertices[(i * 2) + 1]);

				// Generates the triangles
				// Front facing
				tris[i * 6] = (i * 2) % vertS;
				tris[(i * 6) + 1] = (i * 2 + 2) % vertS;
				tris[(i * 6) + 2] = (i * 2 + 1) % vertS;

				tris[(i * 6) + 3] = (i * 2 + 2) % vertS;
				tris[(i * 6) + 4] = (i * 2 + 3) % vertS;
				tris[(i * 6) + 5] = (i * 2 + 1) % vertS;

				// Creates the texture map
				if(i > 0) distU += Vector2.Distance(points[i], points[i - 1]);
				// U is the running perimeter times uvScaleWalls. A square of side 2 at scale 4
				// gives 0, 8, 16 and 24, and 32 on the seam.
				uvs[i * 2] = new Vector2(distU * uvScaleWalls, 0);
				uvs[(i * 2) + 1] = new Vector2(distU * uvScaleWalls, wallHeight * uvScaleWalls);
			}

			// Links up the end to the beginning
			vertices[(vertS - 2)] = vertices[0];
			vertices[(vertS - 1)] = vertices[1];
			distU += Vector2.Distance(points[pointCount - 1], points[0]);
			uvs[(vertS - 2)] = new Vector2(distU * uvScaleWalls, 0);
			uvs[(vertS - 1)] = new Vector2(distU * uvScaleWalls, wallHeight * uvScaleWalls);

			for(int i = 0; i < pointCount; i++) {
				// Computes the normals
				Vector3 vBefore, v0, vAfter;
				if(i == 0) { 
					// This extra code is used to make sure their isn't an ugly connection between
					// the start and the end
					vAfter = (vertices[i * 2 + 2] - vertices[i * 2]).normalized;
					vBefore = (vertices[i * 2] - vertices[vertS - 2]).normalized;
				} else {
					// For the last point, i*2+2 is the seam copy of point 0, so its outgoing edge
					// runs back to the start.
					vAfter = (vertices[(i * 2 + 2) % vertS] - vertices[i * 2]).normalized;
					vBefore = (vertices[i * 2] - vertices[i * 2 - 2]).normalized;
				}

				// Averages the incoming and outgoing directions and crosses the result with up. An
				// edge running along +X gives a normal along +Z.
				Vector3 normFace = Vector3.Cross(((vAfter + vBefore) * 0.5f), VELOCITY_DIRECTION);
				
				normals[i * 2] = normFace;
				normals[i * 2 + 1] = normFace;

				// Computes the tangent (This will make sure the texture outside works.
				// It should also end up fixing the texture around the corners too...)
				Vector3 tangCurrVect = Vector3.Cross(VELOCITY_DIRECTION, normFace);
				tangent[i * 2] = new Vector4(tangCurrVect.x, tangCurrVect.y, tangCurrVect.z, 1f);
				tangent[i * 2 + 1] = tangent[i * 2];

				Gizmos.color = Color.magenta;
				if (!Application.isPlaying)
					Gizmos.DrawLine(vertices[i * 2], vertices[i * 2] + vAfter);
				if (!Application.isPlaying)
					Gizmos.DrawLine(vertices[i * 2], vertices[i * 2] - vBefore);

				Gizmos.color = Color.red;
				if (!Application.isPlaying)
					Gizmos.DrawLine(vertices[i * 2], vertices[i * 2] + normals[i * 2]);

				Gizmos.color = Color.green;
				if (!Application.isPlaying)
					Gizmos.DrawLine(vertices[i * 2], vertices[i * 2] + tangCurrVect);
			}

			// Links up the end to the beginning
			normals[(vertS - 2)] = normals[0];
			normals[(vertS - 1)] = normals[1];
			tangent[(vertS - 2)] = tangent[0];
			tangent[(vertS - 1)] = tangent[1];

			// May still be null here, for instance when OnEnable found no MeshFilter. A new mesh
			// is made, and it is attached only if a filter exists.
			if(mesh == null){
				mesh = new Mesh();
				mesh.hideFlags = HideFlags.DontSave;
				MeshFilter meshFilter = GetComponent<MeshFilter>();
				if(meshFilter) meshFilter.sharedMesh = mesh;
			}
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.tangents = tangent;
			mesh.uv = uvs;

			if(doBackfacesOnWalls) {
				// If it has an extra facing direction duplicate it! Only works on one level.
				int initTrisS = tris.Length;
				System.Array.Resize<int>(ref tris, initTrisS * 2);

				trisS = tris.Length;
				// Each copy swaps its second and third index to reverse the winding: (0,2,1)
				// becomes (0,1,2).
				for(int f = initTrisS; f < trisS; f = f + 3) {
					tris[(f + 0)] = tris[(f + 0) - initTrisS];
					tris[(f + 1)] = tris[(f + 2) - initTrisS];
					tris[(f + 2)] = tris[(f + 1) - initTrisS];
				}
			}

			// Set after the vertices, since Unity rejects triangle indices past the current vertex
			// count.
			mesh.triangles = tris;

			// Assigning triangles recalculates the bounds, so the explicit bounds must come after
			// it.
			mesh.bounds = newBound;
			
			// Reassigned so the collider rebuilds from the new geometry.
			if(GetComponent<MeshCollider>()) {
				GetComponent<MeshCollider>().sharedMesh = mesh;
			}

		}
	}

	/// <summary>
	/// points and indices come from Triangulate after the y-to-z swap. The floor lies at y 0, faces
	/// up, and uses world XZ times uvScaleFloor as UV, so (1.5, 0, 2) at scale 4 maps to (6, 8).
	/// </summary>
	void UpdateFloorMesh(Vector3[] points, int[] indices) {

		// Checks to see if there are enough points
		if(floorMeshFilter && points.Length > 3) { //Needs more than 3 points



			// create new mesh
			Mesh newMesh = floorMeshFilter.sharedMesh;
			// Whatever mesh the filter already holds is overwritten in place. A new unsaved mesh
			// is made only when none is set.
			if(newMesh == null){
				newMesh = new Mesh();
				newMesh.hideFlags = HideFlags.DontSave;
				floorMeshFilter.sharedMesh = newMesh;
			}

			Bounds newBound = new Bounds(new Vector3(points[0].x, 0, points[1].z), new Vector3(1, 1, 1));

			// Creates the vertices
			int vertS = points.Length;
			Vector3[] vertices = new Vector3[vertS];
			Vector3[] normals = new Vector3[vertS];
			Vector4[] tangent = new Vector4[vertS];
			Vector2[] uvs = new Vector2[vertS];

			for(int i = 0; i < vertS; i++) {
				// Vertices
				vertices[i] = new Vector3(points[i].x, 0, points[i].z);
				newBound.Encapsulate(vertices[i]);

				// Normals
				normals[i] = new Vector3(0, 1, 0);

				// Tangent
				tangent[i] = new Vector4(1, 0, 0, -1);

				// UVs
				uvs[i] = new Vector2(points[i].x, points[i].z) * uvScaleFloor;
			}
			newMesh.vertices = vertices;
			newMesh.normals = normals;
			newMesh.tangents = tangent;
			newMesh.uv = uvs;

			if(doBackfacesOnFloor) {
				// Duplicate the triangles for the back facing side
				int initTrisS = indices.Length;
				// Array.Resize with ref makes a new array, so the caller's index array stays
				// unchanged.
				System.Array.Resize<int>(ref indices, initTrisS * 2);

				for(int f = indices.Length, newf = initTrisS; newf < f; newf+=3) {
					indices[(newf + 0)] = indices[(newf + 0) - initTrisS];
					indices[(newf + 1)] = indices[(newf + 2) - initTrisS];
					indices[(newf + 2)] = indices[(newf + 1) - initTrisS];
				}
			}

			newMesh.triangles = indices;

			newMesh.bounds = newBound;
			if(floorMeshFilter.GetComponent<MeshCollider>()) {
				floorMeshFilter.GetComponent<MeshCollider>().sharedMesh = newMesh;
			}
		}
	}

	/// <summary>
	/// Same layout as the floor, but at wallHeight, facing down, with negated UVs.
	/// </summary>
	void UpdateCeilingMesh(Vector3[] points, int[] indices) {
			

		if(haveCeiling && ceilingMeshFilter && points.Length > 3) {
			// create new mesh
			Mesh newMesh = ceilingMeshFilter.sharedMesh;
			if(newMesh == null){
				newMesh = new Mesh();
				newMesh.hideFlags = HideFlags.DontSave;
				ceilingMeshFilter.sharedMesh = newMesh;
			}


			Bounds newBound = new Bounds(new Vector3(points[0].x, wallHeight, points[1].z), new Vector3(1, 1, 1));

			// Creates the vertices
			int vertS = points.Length;
			Vector3[] vertices = new Vector3[vertS];
			Vector3[] normals = new Vector3[vertS];
			Vector4[] tangent = new Vector4[vertS];
			Vector2[] uvs = new Vector2[vertS];

			for(int i = 0; i < vertS; i++) {
				// Vertices
				vertices[i] = new Vector3(points[i].x, wallHeight, points[i].z);
				newBound.Encapsulate(vertices[i]);

				// Normals
				normals[i] = new Vector3(0, -1, 0);

				// Tangent
				tangent[i] = new Vector4(-1, 0, 0, 1);

				// UVs
				uvs[i] = new Vector2(points[i].x, points[i].z) * -uvScaleCeiling;
			}
			newMesh.vertices = vertices;
			newMesh.normals = normals;
			newMesh.tangents = tangent;
			newMesh.uv = uvs;



			// Creates the triangles
			int trisS = indices.Length;
			if(doBackfacesOnCeiling) {
				System.Array.Resize<int>(ref indices, trisS * 2);
				System.Array.Copy(indices, 0, indices, trisS, trisS);
			}
			// The copy is made before this swap. With backfaces, the second half keeps the floor's
			// winding and the first half faces down.
			for(int f = 0; f < trisS; f += 3) {
				int temp = indices[(f + 1)];
				indices[(f + 1)] = indices[(f + 2)];
				indices[(f + 2)] = temp;
			}
			
			newMesh.triangles = indices;
			newMesh.bounds = newBound;
			if(ceilingMeshFilter.GetComponent<MeshCollider>()) {
				ceilingMeshFilter.GetComponent<MeshCollider>().sharedMesh = newMesh;
			}
		} else if(ceilingMeshFilter) {
			Mesh newMesh = ceilingMeshFilter.sharedMesh;
			if(newMesh) {
				newMesh.Clear();
				ceilingMeshFilter.sharedMesh = newMesh;
			}
			if(ceilingMeshFilter.GetComponent<MeshCollider>()) {
				ceilingMeshFilter.GetComponent<MeshCollider>().sharedMesh = null;
			}
		}
	}

	void GenerateRoom() {
		Gizmos.color = Color.yellow;
		// Get the vertex points of the room
		Transform[] allT = GetComponentsInChildren<Transform>();
		// GetComponentsInChildren includes this transform itself, hence one slot fewer.
		Vector2[] pt = new Vector2[allT.Length - 1];
		int allTL = allT.Length;
		// Create the points
		int numb = 0;
		for(int i = 0; i < allTL; i++) {
			if(allT[i] != transform) {
				Vector3 point = allT[i].transform.position;
				pt[numb] = new Vector2(point.x, point.z);
				numb++;
				if (!Application.isPlaying)
					Gizmos.DrawSphere(point, 0.05f * numb);
			}
		}

		// Creates the shape from a list of vector2's
		int shapeDataCount = pt.Length;

		// Triangulate the shapes if there are more than 2 points
		if(shapeDataCount > 2) {
			int ALengthMinusOne = shapeDataCount - 1;

			bool point_in_room = false;
			// Tests edge j against the following edges around the ring. The last two i values
			// reach the edge ending at A and edge j itself; their shared endpoints give a zero
			// determinant and fail the strict test. point_in_room ends true when two edges cross.
			for (int j = 0; j < shapeDataCount && !point_in_room; j++) {
				Vector2 A = pt[j];
				Vector2 B = pt[(j+1)%shapeDataCount];
				for (int i = 0; i < ALengthMinusOne && !point_in_room; i++) {
					Vector2 C = pt[(j+i+2)%shapeDataCount];
					Vector2 D = pt[(j+i+3)%shapeDataCount];
					point_in_room = LineSegment2DIntersection(A, B, C, D);
				}
			}
			
			// The triangulator works in XY, so the world z is carried in y until the swap below.
			Vector3[] vec3ed = new Vector3[shapeDataCount];
			for(int i = 0; i < shapeDataCount; i++) {
				vec3ed[i] = new Vector3(pt[i].x, pt[i].y, 0);
			}

		List<Vector3> circleShape = new List<Vector3>();

		ShapeGenerator shapeGenerator = new ShapeGenerator();
		circleShape.AddRange(shapeGenerator.CreateCircle(2f, 36));
			
			int[] outputMesh; //Array of int indices
			Vector3[] vertices; //Array of Vector3 indices
			// The ring serves as both the points and the boundary, with no holes.
			Triangulate(vec3ed, null, vec3ed, out outputMesh, out vertices);

			for (int v = 0, vin = vertices.Length; v < vin; v++){
				//Temporary swap because my triangulation pass is 2D and Unity works off 3D points for it's map: 
				vertices[v].z = vertices[v].y;
				vertices[v].y = 0;
			}

			int edgeCount = outputMesh.Length;

			if (!Application.isPlaying){
				Gizmos.color = point_in_room ? Color.red : Color.blue;
				for (int ed = 0; ed < edgeCount; ed+=3){
					Vector3 AA = vertices[outputMesh[ed]];
					Vector3 BB= vertices[outputMesh[ed+1]];
					Vector3 CC = vertices[outputMesh[ed+2]];
					Gizmos.DrawLine(AA,BB);
					Gizmos.DrawLine(BB,CC);
					Gizmos.DrawLine(AA,CC);
				}
			}

			// When edges cross, no mesh is rebuilt and the previous geometry stays.
			if(!point_in_room){
				UpdateWallMesh(pt);
				UpdateFloorMesh(vertices, outputMesh);
				// Runs last because, without ceiling backfaces, it swaps entries inside outputMesh
				// itself.
				UpdateCeilingMesh(vertices, outputMesh);
			}


		}
	}

	/// <summary>
	/// Rebuilds on every editor repaint, so moving a child point updates the room live.
	/// </summary>
	void OnDrawGizmos() {
		if(!Application.isPlaying) {
			GenerateRoom();
		}
	}

	/// <summary>
	/// Renumber lets each vertex Id index the array directly. The 2, 1, 0 order reverses the
	/// library's winding.
	/// </summary>
	void Triangulate(Vector3[] points, Vector3[][] holes, Vector3[] boundaryPoints, out int[] indices, out Vector3[] vertices) {
		TriangulationGenerator generator = new TriangulationGenerator();

		TriangulationLibrary.Mesh.ITriangulatedMesh mesh = generator.Triangulate2DBase(points, boundaryPoints, holes);
		mesh.Renumber();

		//Vertices
		var meshVertices = mesh.Vertices;

		vertices = new Vector3[meshVertices.Count];
		foreach (TriangulationLibrary.IVertex v in meshVertices)
		{
			vertices[v.Id] = v.Position;
		}

		//Triangles -  indices
		var triangles = mesh.Triangles;

		indices = new int[triangles.Count * 3];

		int i = 0;
		foreach (TriangulationLibrary.Geometry.Topology.Triangle t in triangles)
		{
			indices[i] = t.GetVertexID(2);
			indices[i + 1] = t.GetVertexID(1);
			indices[i + 2] = t.GetVertexID(0);

			i += 3;
		}
	}

	//Checks if two line segments intersect. Adapted from http://stackoverflow.com/questions/3746274/line-intersection-with-aabb-rectangle
	public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref float t, ref Vector2 intersectionPoint){
		Vector2 a1 = a; Vector2 a2 = b;
		Vector2 b1 = c; Vector2 b2 = d;
		bool collision = false;

		float det1 = (a1.x - b2.x) * (a2.y - b2.y) - (a1.y - b2.y) * (a2.x - b2.x);
		float det2 = (a1.x - b1.x) * (a2.y - b1.y) - (a1.y - b1.y) * (a2.x - b1.x);
		if (det1 * det2 < 0.0f) {//If line segment b endpoints are on opposite sides of line segment a
			float det3 = (b1.x - a1.x) * (b2.y - a1.y) - (b1.y - a1.y) * (b2.x - a1.x);
			float det4 = det3 + det2 - det1;
			if (det3 * det4 < 0.0f) {//If line segment a endpoints are on opposite sides of line segment b
				t = det3 / (det3 - det4);
				intersectionPoint = a1 + t * (a2 - a1);
				collision = true;
			}
		}
		return collision;
	}

	/// <summary>
	/// Same test without computing t or the point.
	/// </summary>
	public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d){
		Vector2 a1 = a; Vector2 a2 = b;
		Vector2 b1 = c; Vector2 b2 = d;
		bool collision = false;

		float det1 = (a1.x - b2.x) * (a2.y - b2.y) - (a1.y - b2.y) * (a2.x - b2.x);
		float det2 = (a1.x - b1.x) * (a2.y - b1.y) - (a1.y - b1.y) * (a2.x - b1.x);
		if (det1 * det2 < 0.0f) {//If line segment b endpoints are on opposite sides of line segment a
			float det3 = (b1.x - a1.x) * (b2.y - a1.y) - (b1.y - a1.y) * (b2.x - a1.x);
			float det4 = det3 + det2 - det1;
			if (det3 * det4 < 0.0f) {//If line segment a endpoints are on opposite sides of line segment b
				collision = true;
			}
		}
		return collision;
	}
}
