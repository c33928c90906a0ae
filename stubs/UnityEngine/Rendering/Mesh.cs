// Stand-in for UnityEngine's Mesh (Unity is not here): keeps its vertex channels and per-submesh indices as Unity does
// (getters hand out copies), computes bounds for real. Nothing is uploaded to a GPU.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity also has Quads and LineStrip.
	/// </summary>
	public enum MeshTopology
	{
		Triangles = 0,
		Lines = 3,
		Points = 5
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		List<int[]> m_Indices = new List<int[]>();
		List<MeshTopology> m_Topologies = new List<MeshTopology>();

		public Bounds bounds;

		public Mesh()
		{
			name = string.Empty;
		}

		static T[] Copy<T>(T[] values) { return values == null ? new T[0] : (T[])values.Clone(); }

		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
		public int vertexCount { get { return m_Vertices.Length; } }

		// All triangle indices of every submesh; setting makes it one submesh and recalculates the bounds, as Unity does.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				for (int i = 0; i < m_Indices.Count; i++)
				{
					if (m_Topologies[i] == MeshTopology.Triangles)
					{
						all.AddRange(m_Indices[i]);
					}
				}
				return all.ToArray();
			}
			set
			{
				subMeshCount = 1;
				SetIndices(value, MeshTopology.Triangles, 0);
			}
		}

		public int subMeshCount
		{
			get { return m_Indices.Count; }
			set
			{
				while (m_Indices.Count > value)
				{
					m_Indices.RemoveAt(m_Indices.Count - 1);
					m_Topologies.RemoveAt(m_Topologies.Count - 1);
				}
				while (m_Indices.Count < value)
				{
					m_Indices.Add(new int[0]);
					m_Topologies.Add(MeshTopology.Triangles);
				}
			}
		}

		/// <summary>
		/// Unity reports an error and sets nothing when submesh is not below subMeshCount or an
		/// index points past the vertices; this stub adds empty submeshes up to the one named and
		/// checks no index.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh >= m_Indices.Count)
			{
				subMeshCount = submesh + 1;
			}
			m_Indices[submesh] = Copy(indices);
			m_Topologies[submesh] = topology;
			RecalculateBounds();
		}

		public int[] GetIndices(int submesh) { return Copy(m_Indices[submesh]); }

		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
		public void SetTriangles(List<int> triangles, int submesh) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh); }

		public int[] GetTriangles(int submesh)
		{
			return m_Topologies[submesh] == MeshTopology.Triangles ? Copy(m_Indices[submesh]) : new int[0];
		}

		public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }

		public void SetColors(List<Color32> inColors)
		{
			m_Colors = new Color[inColors.Count];
			for (int i = 0; i < m_Colors.Length; i++)
			{
				m_Colors[i] = inColors[i];
			}
		}

		// The box around all the vertices.
		public void RecalculateBounds()
		{
			Bounds b = new Bounds();
			if (m_Vertices.Length > 0)
			{
				Vector3 min = m_Vertices[0];
				Vector3 max = m_Vertices[0];
				foreach (Vector3 v in m_Vertices)
				{
					min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
					max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
				}
				b = new Bounds((min + max) * 0.5f, max - min);
			}
			bounds = b;
		}

		// Removes all vertex data and indices (the vertex layout is not modelled, so the flag changes nothing).
		public void Clear(bool keepVertexLayout = true)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Indices.Clear();
			m_Topologies.Clear();
			bounds = new Bounds();
		}

		public void MarkDynamic() { }

		/// <summary>
		/// Unity with markNoLongerReadable true makes the data unreadable from script; here every
		/// getter keeps working.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }

		// A deep copy (MeshFilter.mesh hands one out).
		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy.m_Vertices = m_Vertices;
			copy.m_Normals = m_Normals;
			copy.m_Tangents = m_Tangents;
			copy.m_Uv = m_Uv;
			copy.m_Uv2 = m_Uv2;
			copy.m_Colors = m_Colors;
			copy.m_Indices = new List<int[]>(m_Indices);
			copy.m_Topologies = new List<MeshTopology>(m_Topologies);
			copy.bounds = bounds;
			return copy;
		}
	}
}
