// Stand-in for the part of "Triangulation for Unity" (SelraFen.TriangulationForUnity) that is not vendored with the game:
// - TriangulationGenerator.Triangulate2DBase / Triangulate2D: real. An outline (boundary) with optional holes and no other
//   points is ear clipped (this is the level editor's room and platform floors); when further inner points are given, or
//   no outline, all points are Delaunay triangulated and the triangles outside the outline or inside a hole are dropped
//   (the outline's edges are not forced in then). Each distinct input point is one vertex, in input order; triangles are
//   counter-clockwise in XY.
// - Triangulate3D gives the surface of the points' 3D convex hull (no inner tetrahedra).
// - VoronoiDiagramGenerator.Voronoi2D: real, the finite edges of the Voronoi diagram (joined circumcentres of neighbouring
//   Delaunay triangles); Voronoi3D is not computed and gives an empty mesh.
// - Hull2D: the convex hull (the maximum edge length that would carve a concave outline is not applied).
// - ShapeGenerator makes the sample point sets; the Horse13k and Owl15k sample data are not shipped, so they are empty.
using System;
using System.Collections.Generic;
using TriangulationLibrary;
using TriangulationLibrary.Geometry.Topology;
using TriangulationLibrary.Mesh;
using UnityEngine;

namespace SelraFen.TriangulationForUnity
{
	public class TriangulationGenerator : GeometricalGenerator
	{
		public ITriangulatedMesh Triangulate2DBase(Vector3[] points, Vector3[] boundaryPoints, Vector3[][] holes)
		{
			List<IVertex> vertices = new List<IVertex>();
			TriangulatedMesh mesh = new TriangulatedMesh(vertices);
			if (!ValidateInput2D(points, boundaryPoints, holes))
			{
				return mesh;
			}
			PointSet set = new PointSet(vertices);
			List<int> inner = set.Add(points);
			List<int> outer = boundaryPoints != null ? set.Ring(boundaryPoints) : null;
			List<List<int>> holeRings = new List<List<int>>();
			HashSet<int> onRings = new HashSet<int>();
			if (outer != null)
			{
				onRings.UnionWith(outer);
			}
			if (holes != null)
			{
				foreach (Vector3[] hole in holes)
				{
					List<int> ring = set.Ring(hole);
					holeRings.Add(ring);
					onRings.UnionWith(ring);
				}
			}
			double[] x = set.X.ToArray(), y = set.Y.ToArray();
			List<int[]> triangles;
			if (outer != null && outer.Count >= 3 && inner.TrueForAll(onRings.Contains))
			{
				triangles = Planar.EarClip(x, y, outer, holeRings);
			}
			else
			{
				List<int> all = new List<int>();
				for (int i = 0; i < vertices.Count; i++)
				{
					all.Add(i);
				}
				triangles = Planar.Delaunay(x, y, all);
				triangles.RemoveAll(t =>
				{
					double cx = (x[t[0]] + x[t[1]] + x[t[2]]) / 3.0, cy = (y[t[0]] + y[t[1]] + y[t[2]]) / 3.0;
					return (outer != null && outer.Count >= 3 && !Planar.Inside(x, y, outer, cx, cy))
						|| holeRings.Exists(h => h.Count >= 3 && Planar.Inside(x, y, h, cx, cy));
				});
			}
			foreach (int[] t in triangles)
			{
				mesh.Triangles.Add(new Triangle(vertices[t[0]], vertices[t[1]], vertices[t[2]]));
			}
			return mesh;
		}

		public UnityEngine.Mesh Triangulate2D(Vector3[] points, Vector3[] boundaryPoints, Vector3[][] holes)
		{
			ITriangulatedMesh result = Triangulate2DBase(points, boundaryPoints, holes);
			result.Renumber();
			Vector3[] vertices = new Vector3[result.Vertices.Count];
			foreach (IVertex v in result.Vertices)
			{
				vertices[v.Id] = v.Position;
			}
			List<int> indices = new List<int>();
			foreach (Triangle t in result.Triangles)
			{
				indices.Add(t.GetVertexID(0));
				indices.Add(t.GetVertexID(1));
				indices.Add(t.GetVertexID(2));
			}
			return BuildMesh(vertices, indices.ToArray(), MeshTopology.Triangles);
		}

		// The points' convex hull surface; the two switches of the full library are accepted and not used.
		public UnityEngine.Mesh Triangulate3D(Vector3[] points, bool unusedOption1, bool unusedOption2)
		{
			if (!ValidateInput3D(points))
			{
				return new UnityEngine.Mesh();
			}
			IVertex[] vertices = VectorToVertex(points);
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].Id = i;
			}
			List<int> indices = new List<int>();
			foreach (ICell face in ConvexHull.Create3D(vertices).Faces)
			{
				foreach (IVertex v in face.Vertices)
				{
					indices.Add(v.Id);
				}
			}
			return BuildMesh(points, indices.ToArray(), MeshTopology.Triangles);
		}

		internal static UnityEngine.Mesh BuildMesh(Vector3[] vertices, int[] indices, MeshTopology topology)
		{
			UnityEngine.Mesh mesh = new UnityEngine.Mesh();
			mesh.vertices = vertices;
			mesh.SetIndices(indices, topology, 0);
			return mesh;
		}
	}

	// Distinct points (by x and y) turned into vertices, in the order first given.
	internal sealed class PointSet
	{
		public readonly List<double> X = new List<double>();
		public readonly List<double> Y = new List<double>();
		private readonly List<IVertex> vertices;
		private readonly Dictionary<(float, float), int> index = new Dictionary<(float, float), int>();

		public PointSet(List<IVertex> vertices)
		{
			this.vertices = vertices;
		}

		public List<int> Add(Vector3[] points)
		{
			List<int> ids = new List<int>();
			if (points == null)
			{
				return ids;
			}
			foreach (Vector3 p in points)
			{
				int id;
				if (!index.TryGetValue((p.x, p.y), out id))
				{
					id = vertices.Count;
					index.Add((p.x, p.y), id);
					vertices.Add(new TriangulationLibrary.Geometry.Vertex(p) { Id = id });
					X.Add(p.x);
					Y.Add(p.y);
				}
				ids.Add(id);
			}
			return ids;
		}

		// The points as a closed outline without repeated neighbours (nor a repeated first point at the end).
		public List<int> Ring(Vector3[] points)
		{
			List<int> ring = new List<int>();
			foreach (int id in Add(points))
			{
				if (ring.Count == 0 || ring[ring.Count - 1] != id)
				{
					ring.Add(id);
				}
			}
			while (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
			{
				ring.RemoveAt(ring.Count - 1);
			}
			return ring;
		}
	}

	public class VoronoiDiagramGenerator : GeometricalGenerator
	{
		// Lines between the circumcentres of Delaunay triangles that share an edge.
		public UnityEngine.Mesh Voronoi2D(Vector3[] points)
		{
			if (!ValidateInput2D(points))
			{
				return new UnityEngine.Mesh();
			}
			PointSet set = new PointSet(new List<IVertex>());
			set.Add(points);
			double[] x = set.X.ToArray(), y = set.Y.ToArray();
			List<int> all = new List<int>();
			for (int i = 0; i < x.Length; i++)
			{
				all.Add(i);
			}
			List<int[]> triangles = Planar.Delaunay(x, y, all);
			Vector3[] centres = new Vector3[triangles.Count];
			Dictionary<long, int> firstSide = new Dictionary<long, int>();
			List<int> lines = new List<int>();
			for (int t = 0; t < triangles.Count; t++)
			{
				double cx, cy;
				Planar.Circumcenter(x, y, triangles[t], out cx, out cy);
				centres[t] = new Vector3((float)cx, (float)cy, 0f);
				for (int k = 0; k < 3; k++)
				{
					int a = triangles[t][k], b = triangles[t][(k + 1) % 3];
					long key = ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
					int other;
					if (firstSide.TryGetValue(key, out other))
					{
						lines.Add(other);
						lines.Add(t);
					}
					else
					{
						firstSide.Add(key, t);
					}
				}
			}
			return TriangulationGenerator.BuildMesh(centres, lines.ToArray(), MeshTopology.Lines);
		}

		public UnityEngine.Mesh Voronoi3D(Vector3[] points)
		{
			return new UnityEngine.Mesh();
		}
	}

	// A convex hull as faces and vertices.
	public class HullMesh
	{
		public ICell[] Cell { get; set; }
		public IVertex[] Vertices { get; set; }
	}
}

namespace SelraFen.TriangulationForUnity.Source.Algorithms
{
	public class Vertex
	{
		public Vertex(int id, Vector3 position)
		{
			Id = id;
			X = position.x;
			Y = position.y;
			Z = position.z;
		}

		public int Id { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	public class Hull2D
	{
		// Convex hull (monotone chain) counter-clockwise, closed: the first vertex is repeated at the end.
		public Vertex[] GenerateHull(Vertex[] vertices, float maxEdgeLength)
		{
			List<Vertex> sorted = new List<Vertex>(vertices);
			sorted.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
			if (sorted.Count < 3)
			{
				if (sorted.Count > 0)
				{
					sorted.Add(sorted[0]);
				}
				return sorted.ToArray();
			}
			List<Vertex> hull = new List<Vertex>();
			for (int pass = 0; pass < 2; pass++)
			{
				int floor = hull.Count;
				for (int i = 0; i < sorted.Count; i++)
				{
					Vertex p = pass == 0 ? sorted[i] : sorted[sorted.Count - 1 - i];
					while (hull.Count >= floor + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0.0)
					{
						hull.RemoveAt(hull.Count - 1);
					}
					hull.Add(p);
				}
				hull.RemoveAt(hull.Count - 1);
			}
			hull.Add(hull[0]);
			return hull.ToArray();
		}

		private static double Cross(Vertex o, Vertex a, Vertex b)
		{
			return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
		}
	}
}

namespace SelraFen.TriangulationForUnity.Examples.Data
{
	// Sample point sets for the examples, centred on the origin in the XY plane (or in space for the 3D ones).
	public class ShapeGenerator
	{
		public Vector3[] CreateCircle(float radius, int segments)
		{
			Vector3[] points = new Vector3[segments];
			for (int i = 0; i < segments; i++)
			{
				float angle = 2f * Mathf.PI * i / segments;
				points[i] = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
			}
			return points;
		}

		// A five-pointed star outline: tips at the given size, inner corners at half of it.
		public Vector3[] CreateStar(float size)
		{
			Vector3[] points = new Vector3[10];
			for (int i = 0; i < 10; i++)
			{
				float angle = Mathf.PI * 0.5f + Mathf.PI * i / 5f;
				float r = i % 2 == 0 ? size : size * 0.5f;
				points[i] = new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, 0f);
			}
			return points;
		}

		public Vector3[] CreateGrid(int columns, int rows, int spacing)
		{
			return CreateCube(columns, rows, 1, spacing);
		}

		// A lattice of columns x rows x layers points, spacing apart.
		public Vector3[] CreateCube(int columns, int rows, int layers, int spacing)
		{
			List<Vector3> points = new List<Vector3>();
			Vector3 centre = new Vector3(columns - 1, rows - 1, layers - 1) * (spacing * 0.5f);
			for (int z = 0; z < layers; z++)
			{
				for (int y = 0; y < rows; y++)
				{
					for (int x = 0; x < columns; x++)
					{
						points.Add(new Vector3(x, y, z) * spacing - centre);
					}
				}
			}
			return points.ToArray();
		}

		public Vector3[] CreateRandomPoints2D(int count, int width, int height)
		{
			return CreateRandomPoints3D(count, width, height, 0);
		}

		public Vector3[] CreateRandomPoints3D(int count, int width, int height, int depth)
		{
			Vector3[] points = new Vector3[count];
			for (int i = 0; i < count; i++)
			{
				points[i] = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f) * width, UnityEngine.Random.Range(-0.5f, 0.5f) * height, UnityEngine.Random.Range(-0.5f, 0.5f) * depth);
			}
			return points;
		}

		// Points on a sphere: the two poles and rings of latitude.
		public Vector3[] CreateSphere(int radius, int latitudes, int longitudes)
		{
			List<Vector3> points = new List<Vector3> { new Vector3(0f, radius, 0f), new Vector3(0f, -radius, 0f) };
			for (int i = 1; i < latitudes; i++)
			{
				float polar = Mathf.PI * i / latitudes;
				for (int j = 0; j < longitudes; j++)
				{
					float azimuth = 2f * Mathf.PI * j / longitudes;
					points.Add(new Vector3(Mathf.Sin(polar) * Mathf.Cos(azimuth), Mathf.Cos(polar), Mathf.Sin(polar) * Mathf.Sin(azimuth)) * radius);
				}
			}
			return points.ToArray();
		}
	}

	// The asset's horse outline sample (13k points); its data is not shipped here.
	public static class Horse13k
	{
		public static readonly Vector3[] Data = new Vector3[0];
	}

	// The asset's owl outline sample (15k points); its data is not shipped here.
	public static class Owl15k
	{
		public static readonly Vector3[] Data = new Vector3[0];
	}
}
