// Stand-in for the A* Pathfinding Project 3.x core (AstarPath, graphs, nodes): plain. Nothing is scanned: graphs hold
// only what the scene gives them (none unless one is added), a RecastGraph has no tiles or nodes, graph updates and flood
// fills do nothing, and no path is ever found. Components (TileHandlerHelper, NavmeshCut, NodeLink2) only keep values.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public Pathfinding.NavGraph[] graphs = new Pathfinding.NavGraph[0];
	public Pathfinding.GraphDebugMode debugMode;
	public float debugFloor;
	public float debugRoof = 20000f;
	public Pathfinding.PathHandler debugPathData;

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this) active = null;
	}

	public void Scan()
	{
	}

	public void UpdateGraphs(Pathfinding.GraphUpdateObject ob)
	{
	}

	public void FlushGraphUpdates()
	{
	}

	public void FloodFill()
	{
	}
}

namespace Pathfinding
{
	public enum GraphDebugMode
	{
		Areas,
		G,
		H,
		F,
		Penalty,
		Connections,
		Tags
	}

	public delegate bool GraphNodeDelegateCancelable(GraphNode node);

	public class PathHandler
	{
	}

	// A* stores positions as integers in millimetres.
	public struct Int3
	{
		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Int3 operator -(Int3 a, Int3 b)
		{
			return new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static explicit operator Vector3(Int3 ob)
		{
			return new Vector3(ob.x * 0.001f, ob.y * 0.001f, ob.z * 0.001f);
		}

		public override int GetHashCode()
		{
			return x * 73856093 ^ y * 19349663 ^ z * 83492791;
		}
	}

	public abstract class GraphNode
	{
		public Int3 position;
		public GraphNode[] connections;

		public bool Walkable { get; set; }
		public uint Penalty { get; set; }
		public uint Tag { get; set; }
		public uint Area { get; set; }
		public uint GraphIndex { get; set; }
	}

	public class TriangleMeshNode : GraphNode
	{
		public int v0;
		public int v1;
		public int v2;
		internal Int3[] vertices = new Int3[0];

		public int GetVertexIndex(int i)
		{
			return i == 0 ? v0 : (i == 1 ? v1 : v2);
		}

		public int GetVertexArrayIndex(int i)
		{
			return GetVertexIndex(i);
		}

		public Int3 GetVertex(int i)
		{
			int index = GetVertexIndex(i);
			return (index >= 0 && index < vertices.Length) ? vertices[index] : position;
		}
	}

	public abstract class NavGraph
	{
	}

	public class RecastGraph : NavGraph
	{
		public class NavmeshTile
		{
			public Int3[] verts = new Int3[0];
			public int[] tris = new int[0];
			public TriangleMeshNode[] nodes = new TriangleMeshNode[0];
		}

		public Vector3 forcedBoundsCenter;
		public Vector3 forcedBoundsSize = new Vector3(100f, 40f, 100f);

		public Bounds forcedBounds
		{
			get { return new Bounds(forcedBoundsCenter, forcedBoundsSize); }
		}

		// Scene geometry is not measured here: the bounds stay as set.
		public void SnapForceBoundsToScene()
		{
		}

		public void GetNodes(GraphNodeDelegateCancelable del)
		{
		}

		public NavmeshTile[] GetTiles()
		{
			return new NavmeshTile[0];
		}

		public Color NodeColor(GraphNode node, PathHandler data)
		{
			return AstarColor.GetAreaColor(node.Area);
		}
	}

	public class GraphUpdateObject
	{
		public Bounds bounds;
		public bool updatePhysics = true;

		public GraphUpdateObject(Bounds b)
		{
			bounds = b;
		}
	}

	public static class AstarColor
	{
		// A distinct colour per area, as A* draws them.
		public static Color GetAreaColor(uint area)
		{
			if (area == 0) return new Color(1f, 1f, 1f, 1f);
			uint h = area * 2654435761u;
			return new Color(((h >> 8) & 255) / 255f, ((h >> 16) & 255) / 255f, ((h >> 24) & 255) / 255f, 1f);
		}
	}

	public class TileHandlerHelper : MonoBehaviour
	{
	}

	public class NavmeshCut : MonoBehaviour
	{
	}

	public class NodeLink2 : MonoBehaviour
	{
		public Transform end;
		public bool oneWay;
	}
}

namespace Pathfinding
{
	// A*'s Pathfinding.Util helpers. A class here (not a namespace) so that `Util.ListPool<T>` resolves in files that
	// only say `using Pathfinding;`, as the game's files do.
	public static class Util
	{
		// Reuses lists to spare allocations.
		public static class ListPool<T>
		{
			static readonly Stack<List<T>> mPool = new Stack<List<T>>();

			public static List<T> Claim()
			{
				lock (mPool)
				{
					return mPool.Count > 0 ? mPool.Pop() : new List<T>();
				}
			}

			public static List<T> Claim(int capacity)
			{
				List<T> list = Claim();
				if (list.Capacity < capacity) list.Capacity = capacity;
				return list;
			}

			public static void Release(List<T> list)
			{
				if (list == null) return;
				list.Clear();
				lock (mPool)
				{
					if (!mPool.Contains(list)) mPool.Push(list);
				}
			}
		}
	}
}
