using UnityEngine;

/**
	This component should be attached to an inactive gameobject that is a child of a 
	GUICamera gameobject.  It must have a camera attached.  This camera will be rendered after the main camera, and before
	the GUICamera (the camera that renders the menu)
*/
public class PausedMenuScene : MonoBehaviour 
{
	public Camera sceneCamera;
	public Color sceneSkyColour = new Color();
	public Color sceneEquatorColour = new Color();
	public Color sceneGroundColour = new Color();
	
	public GameObject sceneObjects;
	
	public Camera SceneCamera 
	{ 
		get {return sceneCamera; }
	}
	
	/// <summary>
	/// Falls back to a child named "StaticScene" when sceneObjects is not assigned.
	/// </summary>
	void OnEnable()
	{
		if (!sceneObjects)
		{
			Transform objs = transform.Find("StaticScene");
			if (objs)
			{
				sceneObjects = objs.gameObject;
			}
		}
	}
	
	/// <summary>
	/// Builds a new Mesh from copied vertex, UV, normal, tangent and colour arrays plus per-submesh
	/// triangles. Arrays that are empty on the source stay empty on the copy.
	/// </summary>
	public static Mesh CopyMesh(Mesh original)
	{
		Mesh copy = new Mesh();
		Vector3[] vertices = new Vector3[original.vertices.Length];
		original.vertices.CopyTo(vertices, 0);
		copy.vertices = vertices;
		
		Vector2[] uv = new Vector2[original.uv.Length];
		original.uv.CopyTo(uv, 0);
		copy.uv = uv;

		Vector2[] uv2 = new Vector2[original.uv2.Length];
		original.uv2.CopyTo(uv2, 0);
		copy.uv2 = uv2;

		Vector2[] uv3 = new Vector2[original.uv2.Length];
		original.uv2.CopyTo(uv3, 0);
		copy.uv2 = uv3;


		Vector3[] normals = new Vector3[original.normals.Length];
		original.normals.CopyTo(normals, 0);
		copy.normals = normals;
		
		Vector4[] tangents = new Vector4[original.tangents.Length];
		original.tangents.CopyTo(tangents, 0);
		copy.tangents = tangents;
		
		Color[] colors = new Color[original.colors.Length];
		original.colors.CopyTo(colors, 0);
		copy.colors = colors;

		// Set before SetTriangles, which needs each submesh index to be below subMeshCount.
		copy.subMeshCount = original.subMeshCount;
		for(int i = 0; i < original.subMeshCount; i++)
		{
			int[] triangles = original.GetTriangles(i);
			int[] trianglesCopy = new int[triangles.Length];
			triangles.CopyTo(trianglesCopy, 0);
			copy.SetTriangles(triangles, i);
		}

		// Bounds are recomputed from the copied vertices after all submeshes are set.
		copy.RecalculateBounds();
		
		return copy;
	}
}
