// Stand-in for UnityEngine's Renderer, MeshRenderer and MeshFilter (Unity is not here): they keep their materials, mesh and
// settings; `material` hands out the renderer's own copy of its shared material as Unity does; `bounds` is the world box of the
// MeshFilter's mesh. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_OwnFirst;

		public bool enabled = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				SetFirst(value);
				m_OwnFirst = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				m_OwnFirst = false;
			}
		}

		// The first material as this renderer's own instance (copied from the shared one on first use).
		public Material material
		{
			get
			{
				if (!m_OwnFirst && m_Materials.Length > 0 && m_Materials[0] != null)
				{
					Material copy = new Material(m_Materials[0]);
					copy.name = m_Materials[0].name + " (Instance)";
					SetFirst(copy);
					m_OwnFirst = true;
				}
				return sharedMaterial;
			}
			set
			{
				SetFirst(value);
				m_OwnFirst = true;
			}
		}

		// The array is replaced, never changed in place (a cloned renderer shares it).
		void SetFirst(Material value)
		{
			Material[] materials = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
			materials[0] = value;
			m_Materials = materials;
		}

		// World-space box around the mesh of the MeshFilter beside this renderer; empty when there is none.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Bounds local = mesh.bounds;
				Vector3 min = Vector3.zero;
				Vector3 max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 e = local.extents;
					Vector3 corner = local.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
					Vector3 p = transform.TransformPoint(corner);
					min = i == 0 ? p : new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = i == 0 ? p : new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				Bounds world = new Bounds((min + max) * 0.5f, max - min);
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Own;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; m_Own = false; }
		}

		// This filter's own mesh: a copy of the shared mesh on first use, as Unity does.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
					m_Own = true;
				}
				else if (!m_Own)
				{
					Mesh copy = m_Mesh.Copy();
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					m_Own = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_Own = true; }
		}
	}
}
