// Stand-in for the triangulation library bundled with "Triangulation for Unity" (TriangulationLibrary, Triangle.NET and
// MIConvexHull style): vertices, triangles, the triangulated mesh with its renumbering, and a real 3D convex hull
// (incremental: each point outside the hull replaces the faces it sees with a fan to their horizon).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TriangulationLibrary
{
	public interface IVertex
	{
		int Id { get; set; }
		Vector3 Position { get; }
	}

	// A face of a hull.
	public interface ICell
	{
		IEnumerable<IVertex> Vertices { get; }
	}

	public class ConvexHull
	{
		private readonly List<IVertex> points = new List<IVertex>();
		private readonly List<ICell> faces = new List<ICell>();

		// The input vertices that lie on the hull, in input order.
		public IEnumerable<IVertex> Points
		{
			get { return points; }
		}

		// Triangles of the hull, counter-clockwise seen from outside.
		public IEnumerable<ICell> Faces
		{
			get { return faces; }
		}

		private sealed class Face : ICell
		{
			public readonly int A, B, C;
			public readonly IVertex[] Corners;

			public Face(int a, int b, int c, IVertex[] input)
			{
				A = a;
				B = b;
				C = c;
				Corners = new[] { input[a], input[b], input[c] };
			}

			public IEnumerable<IVertex> Vertices
			{
				get { return Corners; }
			}
		}

		public static ConvexHull Create3D(IVertex[] vertices)
		{
			ConvexHull hull = new ConvexHull();
			int n = vertices.Length;
			if (n < 4)
			{
				return hull;
			}
			Vector3[] p = new Vector3[n];
			for (int i = 0; i < n; i++)
			{
				p[i] = vertices[i].Position;
			}
			// Starting tetrahedron: far apart points, off a line, off a plane.
			int i0 = 0, i1 = 0, i2 = -1, i3 = -1;
			float best = 0f;
			for (int i = 1; i < n; i++)
			{
				float d = (p[i] - p[i0]).sqrMagnitude;
				if (d > best) { best = d; i1 = i; }
			}
			float scale = (float)Math.Sqrt(best);
			float eps = 1e-5f * scale;
			best = eps * scale;
			for (int i = 0; i < n; i++)
			{
				float d = Vector3.Cross(p[i1] - p[i0], p[i] - p[i0]).magnitude;
				if (d > best) { best = d; i2 = i; }
			}
			if (i2 < 0)
			{
				return hull;
			}
			Vector3 baseNormal = Normal(p, i0, i1, i2);
			best = eps;
			for (int i = 0; i < n; i++)
			{
				float d = Math.Abs(Vector3.Dot(baseNormal, p[i] - p[i0]));
				if (d > best) { best = d; i3 = i; }
			}
			if (i3 < 0 || eps <= 0f)
			{
				return hull;
			}
			Vector3 inside = (p[i0] + p[i1] + p[i2] + p[i3]) * 0.25f;
			List<Face> live = new List<Face>();
			int[][] start = { new[] { i0, i1, i2 }, new[] { i0, i1, i3 }, new[] { i0, i2, i3 }, new[] { i1, i2, i3 } };
			foreach (int[] f in start)
			{
				bool flip = Vector3.Dot(Normal(p, f[0], f[1], f[2]), p[f[0]] - inside) < 0f;
				live.Add(flip ? new Face(f[0], f[2], f[1], vertices) : new Face(f[0], f[1], f[2], vertices));
			}
			HashSet<long> visibleEdges = new HashSet<long>();
			List<Face> visible = new List<Face>();
			for (int i = 0; i < n; i++)
			{
				if (i == i0 || i == i1 || i == i2 || i == i3)
				{
					continue;
				}
				visible.Clear();
				visibleEdges.Clear();
				foreach (Face f in live)
				{
					if (Vector3.Dot(Normal(p, f.A, f.B, f.C), p[i] - p[f.A]) > eps)
					{
						visible.Add(f);
						visibleEdges.Add((long)f.A * n + f.B);
						visibleEdges.Add((long)f.B * n + f.C);
						visibleEdges.Add((long)f.C * n + f.A);
					}
				}
				if (visible.Count == 0)
				{
					continue;
				}
				live.RemoveAll(visible.Contains);
				// Horizon edges belong to one seen face only; each gets a new face to the point, keeping its direction.
				foreach (Face f in visible)
				{
					int[] c = { f.A, f.B, f.C };
					for (int k = 0; k < 3; k++)
					{
						int u = c[k], v = c[(k + 1) % 3];
						if (!visibleEdges.Contains((long)v * n + u))
						{
							live.Add(new Face(u, v, i, vertices));
						}
					}
				}
			}
			bool[] onHull = new bool[n];
			foreach (Face f in live)
			{
				onHull[f.A] = onHull[f.B] = onHull[f.C] = true;
				hull.faces.Add(f);
			}
			for (int i = 0; i < n; i++)
			{
				if (onHull[i])
				{
					hull.points.Add(vertices[i]);
				}
			}
			return hull;
		}

		// Unit normal of a triangle (zero for a degenerate one).
		private static Vector3 Normal(Vector3[] p, int a, int b, int c)
		{
			Vector3 n = Vector3.Cross(p[b] - p[a], p[c] - p[a]);
			float length = n.magnitude;
			return length > 0f ? n / length : Vector3.zero;
		}
	}
}

namespace TriangulationLibrary.Geometry
{
	public class Vertex : IVertex
	{
		private readonly Vector3 position;

		public Vertex(Vector3 position)
		{
			this.position = position;
		}

		public int Id { get; set; }

		public Vector3 Position
		{
			get { return position; }
		}
	}
}

namespace TriangulationLibrary.Geometry.Topology
{
	public class Triangle
	{
		private readonly IVertex[] corners;

		internal Triangle(IVertex a, IVertex b, IVertex c)
		{
			corners = new[] { a, b, c };
		}

		// Id of corner 0, 1 or 2 (counter-clockwise in the XY plane).
		public int GetVertexID(int index)
		{
			return corners[index].Id;
		}
	}
}

namespace TriangulationLibrary.Mesh
{
	using TriangulationLibrary.Geometry.Topology;

	public interface ITriangulatedMesh
	{
		ICollection<IVertex> Vertices { get; }
		ICollection<Triangle> Triangles { get; }
		void Renumber();
	}

	internal sealed class TriangulatedMesh : ITriangulatedMesh
	{
		private readonly List<IVertex> vertices;
		private readonly List<Triangle> triangles = new List<Triangle>();

		public TriangulatedMesh(List<IVertex> vertices)
		{
			this.vertices = vertices;
		}

		public ICollection<IVertex> Vertices
		{
			get { return vertices; }
		}

		public ICollection<Triangle> Triangles
		{
			get { return triangles; }
		}

		// Ids run 0..n-1 in the order the points were given.
		public void Renumber()
		{
			for (int i = 0; i < vertices.Count; i++)
			{
				vertices[i].Id = i;
			}
		}
	}
}
