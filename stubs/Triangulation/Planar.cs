// Part of the triangulation stand-in: the planar algorithms behind it, on points given as x/y arrays and index lists.
// - EarClip: real ear clipping of a simple polygon, with holes joined to the outline by bridges to a visible outline
//   vertex; degenerate or self-crossing input still ends (collinear corners are dropped, then any convex corner is cut).
// - Delaunay: Bowyer-Watson triangulation of a point set (boundary edges are not forced into it).
// All triangles come out counter-clockwise.
using System;
using System.Collections.Generic;

namespace TriangulationLibrary
{
	internal static class Planar
	{
		public static List<int[]> EarClip(double[] x, double[] y, List<int> outer, List<List<int>> holes)
		{
			List<int> ring = Oriented(x, y, outer, true);
			List<List<int>> pending = new List<List<int>>();
			foreach (List<int> hole in holes)
			{
				if (hole.Count >= 3)
				{
					pending.Add(Oriented(x, y, hole, false));
				}
			}
			// Rightmost hole first, so later bridges can pass to the right of joined holes.
			pending.Sort((a, b) => MaxX(x, b).CompareTo(MaxX(x, a)));
			for (int k = 0; k < pending.Count; k++)
			{
				Bridge(x, y, ring, pending, k);
			}
			return Clip(x, y, ring);
		}

		public static double SignedArea(double[] x, double[] y, List<int> ring)
		{
			double area = 0.0;
			for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
			{
				area += x[ring[j]] * y[ring[i]] - x[ring[i]] * y[ring[j]];
			}
			return area * 0.5;
		}

		// Even-odd test of a point against a closed ring.
		public static bool Inside(double[] x, double[] y, List<int> ring, double px, double py)
		{
			bool inside = false;
			for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
			{
				double xi = x[ring[i]], yi = y[ring[i]], xj = x[ring[j]], yj = y[ring[j]];
				if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi)
				{
					inside = !inside;
				}
			}
			return inside;
		}

		private static List<int> Oriented(double[] x, double[] y, List<int> ring, bool counterClockwise)
		{
			List<int> copy = new List<int>(ring);
			if ((SignedArea(x, y, copy) > 0.0) != counterClockwise)
			{
				copy.Reverse();
			}
			return copy;
		}

		private static double MaxX(double[] x, List<int> ring)
		{
			double max = double.MinValue;
			foreach (int i in ring)
			{
				max = Math.Max(max, x[i]);
			}
			return max;
		}

		private static double Area2(double[] x, double[] y, int a, int b, int c)
		{
			return (x[b] - x[a]) * (y[c] - y[a]) - (y[b] - y[a]) * (x[c] - x[a]);
		}

		private static bool Same(double[] x, double[] y, int a, int b)
		{
			return x[a] == x[b] && y[a] == y[b];
		}

		// Joins hole k to the ring: ring ... R, M, hole from M round to M, R ... where M is the hole's rightmost point and
		// R the nearest ring vertex that M sees (the segment crosses no edge and enters R's inner angle).
		private static void Bridge(double[] x, double[] y, List<int> ring, List<List<int>> holes, int k)
		{
			List<int> hole = holes[k];
			int m = 0;
			for (int i = 1; i < hole.Count; i++)
			{
				if (x[hole[i]] > x[hole[m]])
				{
					m = i;
				}
			}
			int mv = hole[m];
			int n = ring.Count;
			int[] order = new int[n];
			double[] dist = new double[n];
			for (int i = 0; i < n; i++)
			{
				order[i] = i;
				double dx = x[ring[i]] - x[mv], dy = y[ring[i]] - y[mv];
				dist[i] = dx * dx + dy * dy;
			}
			Array.Sort(dist, order);
			int pos = order[0];
			foreach (int i in order)
			{
				int r = ring[i];
				if (Same(x, y, r, mv) || (InWedge(x, y, ring[(i + n - 1) % n], r, ring[(i + 1) % n], mv) && Visible(x, y, mv, r, ring, holes, k)))
				{
					pos = i;
					break;
				}
			}
			List<int> splice = new List<int>(hole.Count + 3);
			for (int i = 0; i <= hole.Count; i++)
			{
				splice.Add(hole[(m + i) % hole.Count]);
			}
			splice.Add(ring[pos]);
			ring.InsertRange(pos + 1, splice);
		}

		// Whether direction r->m points into the polygon's inner angle at r (ring counter-clockwise).
		private static bool InWedge(double[] x, double[] y, int prev, int r, int next, int m)
		{
			double e1x = x[next] - x[r], e1y = y[next] - y[r];
			double e2x = x[prev] - x[r], e2y = y[prev] - y[r];
			double dx = x[m] - x[r], dy = y[m] - y[r];
			bool convex = (x[r] - x[prev]) * e1y - (y[r] - y[prev]) * e1x >= 0.0;
			if (convex)
			{
				return e1x * dy - e1y * dx > 0.0 && dx * e2y - dy * e2x > 0.0;
			}
			return !(e2x * dy - e2y * dx >= 0.0 && dx * e1y - dy * e1x >= 0.0);
		}

		private static bool Visible(double[] x, double[] y, int a, int b, List<int> ring, List<List<int>> holes, int k)
		{
			if (Blocks(x, y, a, b, ring))
			{
				return false;
			}
			for (int i = k; i < holes.Count; i++)
			{
				if (Blocks(x, y, a, b, holes[i]))
				{
					return false;
				}
			}
			return true;
		}

		// Whether segment a-b touches an edge of the ring that does not end at a or b.
		private static bool Blocks(double[] x, double[] y, int a, int b, List<int> ring)
		{
			for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
			{
				int c = ring[j], d = ring[i];
				if (Same(x, y, c, a) || Same(x, y, c, b) || Same(x, y, d, a) || Same(x, y, d, b))
				{
					continue;
				}
				if (Touch(x, y, a, b, c, d))
				{
					return true;
				}
			}
			return false;
		}

		private static bool Touch(double[] x, double[] y, int a, int b, int c, int d)
		{
			double o1 = Math.Sign(Area2(x, y, a, b, c)), o2 = Math.Sign(Area2(x, y, a, b, d));
			double o3 = Math.Sign(Area2(x, y, c, d, a)), o4 = Math.Sign(Area2(x, y, c, d, b));
			if (o1 * o2 < 0 && o3 * o4 < 0)
			{
				return true;
			}
			return (o1 == 0 && OnSegment(x, y, a, b, c)) || (o2 == 0 && OnSegment(x, y, a, b, d))
				|| (o3 == 0 && OnSegment(x, y, c, d, a)) || (o4 == 0 && OnSegment(x, y, c, d, b));
		}

		private static bool OnSegment(double[] x, double[] y, int a, int b, int p)
		{
			return x[p] >= Math.Min(x[a], x[b]) && x[p] <= Math.Max(x[a], x[b]) && y[p] >= Math.Min(y[a], y[b]) && y[p] <= Math.Max(y[a], y[b]);
		}

		private static List<int[]> Clip(double[] x, double[] y, List<int> ring)
		{
			List<int[]> triangles = new List<int[]>();
			int i = 0, misses = 0;
			while (ring.Count > 3)
			{
				int n = ring.Count;
				if (misses >= n)
				{
					// No ear in a whole round: the outline is degenerate or crosses itself.
					if (!CutAnyway(x, y, ring, triangles))
					{
						return triangles;
					}
					misses = 0;
					continue;
				}
				i %= n;
				if (IsEar(x, y, ring, i))
				{
					triangles.Add(new[] { ring[(i + n - 1) % n], ring[i], ring[(i + 1) % n] });
					ring.RemoveAt(i);
					misses = 0;
				}
				else
				{
					i++;
					misses++;
				}
			}
			if (ring.Count == 3 && Area2(x, y, ring[0], ring[1], ring[2]) > 0.0)
			{
				triangles.Add(new[] { ring[0], ring[1], ring[2] });
			}
			return triangles;
		}

		private static bool IsEar(double[] x, double[] y, List<int> ring, int i)
		{
			int n = ring.Count;
			int a = ring[(i + n - 1) % n], b = ring[i], c = ring[(i + 1) % n];
			if (Area2(x, y, a, b, c) <= 0.0)
			{
				return false;
			}
			double minX = Math.Min(x[a], Math.Min(x[b], x[c])), maxX = Math.Max(x[a], Math.Max(x[b], x[c]));
			double minY = Math.Min(y[a], Math.Min(y[b], y[c])), maxY = Math.Max(y[a], Math.Max(y[b], y[c]));
			for (int j = 0; j < n; j++)
			{
				int p = ring[j];
				if (x[p] < minX || x[p] > maxX || y[p] < minY || y[p] > maxY || Same(x, y, p, a) || Same(x, y, p, b) || Same(x, y, p, c))
				{
					continue;
				}
				// Only a corner that is not strictly convex can lie in an ear of a simple polygon.
				if (Area2(x, y, ring[(j + n - 1) % n], p, ring[(j + 1) % n]) <= 0.0
					&& Area2(x, y, a, b, p) >= 0.0 && Area2(x, y, b, c, p) >= 0.0 && Area2(x, y, c, a, p) >= 0.0)
				{
					return false;
				}
			}
			return true;
		}

		private static bool CutAnyway(double[] x, double[] y, List<int> ring, List<int[]> triangles)
		{
			int n = ring.Count;
			double scale = 0.0;
			foreach (int p in ring)
			{
				scale = Math.Max(scale, Math.Max(Math.Abs(x[p]), Math.Abs(y[p])));
			}
			double flat = 1e-12 * Math.Max(scale * scale, 1e-30);
			for (int i = 0; i < n; i++)
			{
				if (Math.Abs(Area2(x, y, ring[(i + n - 1) % n], ring[i], ring[(i + 1) % n])) <= flat)
				{
					ring.RemoveAt(i);
					return true;
				}
			}
			for (int i = 0; i < n; i++)
			{
				if (Area2(x, y, ring[(i + n - 1) % n], ring[i], ring[(i + 1) % n]) > 0.0)
				{
					triangles.Add(new[] { ring[(i + n - 1) % n], ring[i], ring[(i + 1) % n] });
					ring.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		// Bowyer-Watson: each point removes the triangles whose circumcircle holds it and fans the hole to it.
		public static List<int[]> Delaunay(double[] px, double[] py, List<int> ids)
		{
			int n = px.Length;
			double[] x = new double[n + 3], y = new double[n + 3];
			Array.Copy(px, x, n);
			Array.Copy(py, y, n);
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			foreach (int i in ids)
			{
				minX = Math.Min(minX, x[i]);
				maxX = Math.Max(maxX, x[i]);
				minY = Math.Min(minY, y[i]);
				maxY = Math.Max(maxY, y[i]);
			}
			double size = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-6), midX = (minX + maxX) * 0.5, midY = (minY + maxY) * 0.5;
			x[n] = midX - 50.0 * size;
			y[n] = midY - 30.0 * size;
			x[n + 1] = midX + 50.0 * size;
			y[n + 1] = midY - 30.0 * size;
			x[n + 2] = midX;
			y[n + 2] = midY + 50.0 * size;
			List<int[]> triangles = new List<int[]> { new[] { n, n + 1, n + 2 } };
			HashSet<long> edges = new HashSet<long>();
			List<int[]> cavity = new List<int[]>();
			foreach (int p in ids)
			{
				cavity.Clear();
				edges.Clear();
				for (int t = triangles.Count - 1; t >= 0; t--)
				{
					int[] tri = triangles[t];
					if (InCircle(x, y, tri, x[p], y[p]))
					{
						cavity.Add(tri);
						triangles.RemoveAt(t);
						for (int k = 0; k < 3; k++)
						{
							edges.Add(Key(tri[k], tri[(k + 1) % 3]));
						}
					}
				}
				foreach (int[] tri in cavity)
				{
					for (int k = 0; k < 3; k++)
					{
						int u = tri[k], v = tri[(k + 1) % 3];
						if (!edges.Contains(Key(v, u)))
						{
							triangles.Add(new[] { u, v, p });
						}
					}
				}
			}
			triangles.RemoveAll(t => t[0] >= n || t[1] >= n || t[2] >= n || Area2(x, y, t[0], t[1], t[2]) <= 0.0);
			return triangles;
		}

		private static long Key(int a, int b)
		{
			return ((long)a << 32) | (uint)b;
		}

		public static void Circumcenter(double[] x, double[] y, int[] t, out double cx, out double cy)
		{
			double ax = x[t[0]], ay = y[t[0]], bx = x[t[1]] - ax, by = y[t[1]] - ay, qx = x[t[2]] - ax, qy = y[t[2]] - ay;
			double d = 2.0 * (bx * qy - by * qx);
			double b2 = bx * bx + by * by, q2 = qx * qx + qy * qy;
			cx = ax + (qy * b2 - by * q2) / d;
			cy = ay + (bx * q2 - qx * b2) / d;
		}

		private static bool InCircle(double[] x, double[] y, int[] t, double px, double py)
		{
			double cx, cy;
			Circumcenter(x, y, t, out cx, out cy);
			double rx = x[t[0]] - cx, ry = y[t[0]] - cy, dx = px - cx, dy = py - cy;
			return dx * dx + dy * dy < (rx * rx + ry * ry) * (1.0 - 1e-12);
		}
	}
}
