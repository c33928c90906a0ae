/*
 * Lights join and leave the registry through the Add and Remove methods, and each change sets the
 * static Modified flag. Each LateUpdate drops destroyed lights, updates each light's Culled flag
 * against the main camera, and rebuilds the command buffer only when Modified is set.
 * OnRenderObject replays that buffer on every camera render except shadow map renders. Each light
 * has its own hidden material, cached by light object and destroyed when the light is removed or
 * the renderer is disabled.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

/// <summary>
/// Draws the custom point lights (AdvancedLight) and spot lights (AdvancedSpotlight) of a scene: each light is a
/// sphere volume drawn with the light's colour, range and shadow maps through one command buffer, rebuilt when a
/// light changes (Modified). It holds the registry of lights, culls the lights outside the main camera's view, and
/// owns the shadow settings the graphics options set (no shadows, shadow map downscale).
/// </summary>
[ExecuteInEditMode]
public class AdvancedLightRenderer : MonoBehaviour
{
	const string PointLightShaderName = "Hidden/AdvancedPointLight";
	const string SpotlightShaderName = "Hidden/AdvancedSpotlight";
	const string ShaderParam_LightColor = "_LightColor";
	const string ShaderParam_LightPositionRange = "_LightPositionRange";
	const string ShaderParam_LightParams = "_LightParams";
	const string ShaderParam_LightDirection = "_LightDirection";
	const string ShaderParam_ShadowMap = "_ShadowMap";
	const string ShaderParam_DynamicShadowMap = "_DynamicShadowMap";
	const string ShaderParam_WorldToShadow = "_WorldToShadow";

	/// <summary>
	/// The most recently enabled renderer wins; OnDisable clears this only if it still points at
	/// itself.
	/// </summary>
	public static AdvancedLightRenderer Instance;

	// No shadow maps are rendered (lowest shadow quality)
	public static bool NoShadows = false;

	// Lights without shadow maps are left to Unity lights instead of being drawn here
	public static bool UnityLightsNonShadows = false;

	// A light changed: the draw list is rebuilt
	public static bool Modified = true;

	// Shadow map sizes are divided by this
	public static int DownscaleShadows = 1;

	// The sphere (diameter 1) every light volume is drawn with
	public static Mesh GlobalSphereMesh;

	public Mesh sphereMesh;
	public Shader pointLightShader;
	public Shader spotlightShader;
	public bool cullLights = true;

	private List<AdvancedLight> lights = new List<AdvancedLight>();
	private List<AdvancedSpotlight> spotlights = new List<AdvancedSpotlight>();
	private Dictionary<Object, Material> lightMaterials = new Dictionary<Object, Material>();
	private CommandBuffer lightsCBuffer;
	private Plane[] frustumPlanes;

	void OnEnable()
	{
		Instance = this;

		if (sphereMesh == null)
		{
			// 16 segments by 12 rings gives 17 * 13 = 221 vertices and 16 * 12 * 6 = 1152 triangle
			// indices.
			sphereMesh = CreateSphereMesh(16, 12);
		}
		GlobalSphereMesh = sphereMesh;

		if (pointLightShader == null)
		{
			pointLightShader = Shader.Find(PointLightShaderName);
		}
		if (spotlightShader == null)
		{
			spotlightShader = Shader.Find(SpotlightShaderName);
		}

		lightsCBuffer = new CommandBuffer();
		lightsCBuffer.name = "AdvancedLights";

		// Lights enabled before the renderer could not register
		AdvancedLight[] sceneLights = FindObjectsOfType<AdvancedLight>();
		for (int i = 0; i < sceneLights.Length; i++)
		{
			if (sceneLights[i].isActiveAndEnabled)
			{
				AddLight(sceneLights[i]);
			}
		}
		AdvancedSpotlight[] sceneSpotlights = FindObjectsOfType<AdvancedSpotlight>();
		for (int i = 0; i < sceneSpotlights.Length; i++)
		{
			if (sceneSpotlights[i].isActiveAndEnabled)
			{
				AddSpotlight(sceneSpotlights[i]);
			}
		}
		// Set even when no light was added, so that the first LateUpdate always rebuilds, or
		// clears, the buffer.
		Modified = true;
	}

	void OnDisable()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (lightsCBuffer != null)
		{
			lightsCBuffer.Clear();
		}
		foreach (Material material in lightMaterials.Values)
		{
			if (material != null)
			{
				DestroyImmediate(material);
			}
		}
		lightMaterials.Clear();
		lights.Clear();
		spotlights.Clear();
	}

	public void AddLight(AdvancedLight light)
	{
		// Null and duplicate registrations are ignored, so a light may call this more than once.
		if (light != null && !lights.Contains(light))
		{
			lights.Add(light);
			Modified = true;
		}
	}

	public void RemoveLight(AdvancedLight light)
	{
		// A material is freed only for a light that was registered.
		if (lights.Remove(light))
		{
			RemoveMaterial(light);
			Modified = true;
		}
	}

	public void AddSpotlight(AdvancedSpotlight spotlight)
	{
		if (spotlight != null && !spotlights.Contains(spotlight))
		{
			spotlights.Add(spotlight);
			Modified = true;
		}
	}

	public void RemoveSpotlight(AdvancedSpotlight spotlight)
	{
		if (spotlights.Remove(spotlight))
		{
			RemoveMaterial(spotlight);
			Modified = true;
		}
	}

	/// <summary>
	/// Renders every light's shadow maps again (after the shadow quality changed).
	/// </summary>
	public void ReInitialiseShadows()
	{
		for (int i = 0; i < lights.Count; i++)
		{
			if (lights[i] != null)
			{
				lights[i].SetupLightForShadowType();
				lights[i].ReInitialise();
			}
		}
		for (int i = 0; i < spotlights.Count; i++)
		{
			if (spotlights[i] != null)
			{
				spotlights[i].ReInitialise();
			}
		}
		Modified = true;
	}

	/// <summary>
	/// Frees every light's shadow maps (shadows switched off).
	/// </summary>
	public void DeleteShadows()
	{
		for (int i = 0; i < lights.Count; i++)
		{
			if (lights[i] != null)
			{
				lights[i].SetupLightForShadowType();
				lights[i].DeleteShadowMaps();
			}
		}
		for (int i = 0; i < spotlights.Count; i++)
		{
			AdvancedSpotlight spotlight = spotlights[i];
			if (spotlight != null)
			{
				if (spotlight.shadowRT != null)
				{
					DestroyImmediate(spotlight.shadowRT);
				}
				spotlight.shadowRT = null;
				if (spotlight.dynamicShadowRT != null)
				{
					DestroyImmediate(spotlight.dynamicShadowRT);
				}
				spotlight.dynamicShadowRT = null;
			}
		}
		Modified = true;
	}

	void LateUpdate()
	{
		// Destroyed lights must go first: CullLights and BuildCommandBuffer dereference every
		// entry without a null check.
		lights.RemoveAll(l => l == null);
		spotlights.RemoveAll(s => s == null);

		if (cullLights)
		{
			// Culling runs before the rebuild, so a light that enters or leaves the view is drawn
			// or dropped in the same frame.
			CullLights();
		}

		if (Modified)
		{
			// The flag is cleared before the rebuild.
			Modified = false;
			BuildCommandBuffer();
		}
	}

	// Drawn after the camera has rendered the scene, into the camera's target
	void OnRenderObject()
	{
		// OnRenderObject is also called while a light renders its shadow map; the lights are kept
		// out of those maps.
		if (AdvancedLight.IsRenderingShadowMap || AdvancedSpotlight.IsRenderingShadowMap)
		{
			return;
		}
		Graphics.ExecuteCommandBuffer(lightsCBuffer);
	}

	// Lights whose volume lies outside the main camera's view are culled (they stop updating their shadows)
	void CullLights()
	{
		Camera cam = Camera.main;
		if (cam == null)
		{
			return;
		}
		// The six planes of the main camera's view frustum, in world space.
		frustumPlanes = GeometryUtility.CalculateFrustumPlanes(cam.projectionMatrix * cam.worldToCameraMatrix);

		for (int i = 0; i < lights.Count; i++)
		{
			AdvancedLight light = lights[i];
			// The test box is centred on the light with every side rangeDouble long, the same size
			// the sphere volume is scaled to.
			bool culled = !GeometryUtility.TestPlanesAABB(frustumPlanes, new Bounds(light.transform.position, Vector3.one * light.rangeDouble));
			// Modified is set only when the culled state flips, so a still view does not rebuild
			// the buffer every frame.
			if (culled != light.Culled)
			{
				light.Culled = culled;
				Modified = true;
			}
		}
		for (int i = 0; i < spotlights.Count; i++)
		{
			AdvancedSpotlight spotlight = spotlights[i];
			bool culled = !GeometryUtility.TestPlanesAABB(frustumPlanes, new Bounds(spotlight.transform.position, Vector3.one * spotlight.rangeDouble));
			if (culled != spotlight.Culled)
			{
				spotlight.Culled = culled;
				Modified = true;
			}
		}
	}

	void BuildCommandBuffer()
	{
		lightsCBuffer.Clear();
		// Without a sphere mesh the buffer stays empty and no light is drawn.
		if (GlobalSphereMesh == null)
		{
			return;
		}

		for (int i = 0; i < lights.Count; i++)
		{
			AdvancedLight light = lights[i];
			// Registered lights can be disabled; they stay in the list but are not drawn.
			if (light.Culled || !light.isActiveAndEnabled)
			{
				continue;
			}
			Vector3 pos = light.transform.position;
			Material material = GetMaterial(light, pointLightShader);
			material.SetColor(ShaderParam_LightColor, light.colorLinear);
			material.SetVector(ShaderParam_LightPositionRange, new Vector4(pos.x, pos.y, pos.z, light.rangeInv));
			// With NoShadows the shadow strength is 0 and both shadow textures are unbound.
			material.SetVector(ShaderParam_LightParams, new Vector4(light.m_Size, NoShadows ? 0f : light.m_ShadowStrength, light.shadowBias, light.specularStrength));
			material.SetTexture(ShaderParam_ShadowMap, NoShadows ? null : light.StaticShadowMap);
			material.SetTexture(ShaderParam_DynamicShadowMap, NoShadows ? null : light.dynamicShadowRT);
			// The light's transform matrix is captured when the buffer is recorded, so moving a
			// light shows only after Modified triggers a rebuild.
			lightsCBuffer.DrawMesh(GlobalSphereMesh, light.trs, material);
		}

		for (int i = 0; i < spotlights.Count; i++)
		{
			AdvancedSpotlight spotlight = spotlights[i];
			if (spotlight.Culled || !spotlight.isActiveAndEnabled)
			{
				continue;
			}
			Transform t = spotlight.transform;
			Vector3 pos = t.position;
			Vector3 dir = t.forward;
			Material material = GetMaterial(spotlight, spotlightShader);
			material.SetColor(ShaderParam_LightColor, spotlight.colorLinear);
			material.SetVector(ShaderParam_LightPositionRange, new Vector4(pos.x, pos.y, pos.z, spotlight.rangeInv));
			// w holds the cosine of half the cone angle; for m_Angle 60 this is cos 30° ≈ 0.866.
			material.SetVector(ShaderParam_LightDirection, new Vector4(dir.x, dir.y, dir.z, Mathf.Cos(spotlight.m_Angle * 0.5f * Mathf.Deg2Rad)));
			material.SetVector(ShaderParam_LightParams, new Vector4(0f, NoShadows ? 0f : spotlight.m_ShadowStrength, spotlight.shadowBias, spotlight.specularStrength));
			material.SetTexture(ShaderParam_ShadowMap, NoShadows ? null : spotlight.shadowRT);
			material.SetTexture(ShaderParam_DynamicShadowMap, NoShadows ? null : spotlight.dynamicShadowRT);
			Matrix4x4 m = spotlight.worldToShadowMatrix;
			for (int row = 0; row < 4; row++)
			{
				// The matrix goes in as four row vectors named _WorldToShadow0 to _WorldToShadow3.
				material.SetVector(ShaderParam_WorldToShadow + row, new Vector4(m[row, 0], m[row, 1], m[row, 2], m[row, 3]));
			}
			float diameter = spotlight.rangeDouble;
			// The unit-diameter sphere scaled by rangeDouble.
			lightsCBuffer.DrawMesh(GlobalSphereMesh, Matrix4x4.TRS(pos, t.rotation, new Vector3(diameter, diameter, diameter)), material);
		}
	}

	Material GetMaterial(Object light, Shader shader)
	{
		Material material;
		// A cached material that has since been destroyed compares equal to null and is rebuilt.
		if (!lightMaterials.TryGetValue(light, out material) || material == null)
		{
			material = new Material(shader);
			// Hidden materials are not saved or unloaded with the scene, so RemoveMaterial and
			// OnDisable destroy them.
			material.hideFlags = HideFlags.HideAndDontSave;
			lightMaterials[light] = material;
		}
		return material;
	}

	void RemoveMaterial(Object light)
	{
		Material material;
		if (lightMaterials.TryGetValue(light, out material))
		{
			lightMaterials.Remove(light);
			if (material != null)
			{
				DestroyImmediate(material);
			}
		}
	}

	// A UV sphere of diameter 1 around the origin
	static Mesh CreateSphereMesh(int segments, int rings)
	{
		// Each ring repeats its first vertex at the end, so the seam at azimuth 0 and 2π has two
		// vertex indices.
		Vector3[] vertices = new Vector3[(segments + 1) * (rings + 1)];
		Vector3[] normals = new Vector3[vertices.Length];
		int[] triangles = new int[segments * rings * 6];
		int v = 0;
		for (int r = 0; r <= rings; r++)
		{
			// The polar angle runs from 0 at the top (y = 0.5) to π at the bottom (y = -0.5).
			float polar = Mathf.PI * r / rings;
			float y = Mathf.Cos(polar) * 0.5f;
			float ringRadius = Mathf.Sin(polar) * 0.5f;
			for (int s = 0; s <= segments; s++)
			{
				float azimuth = 2f * Mathf.PI * s / segments;
				vertices[v] = new Vector3(Mathf.Cos(azimuth) * ringRadius, y, Mathf.Sin(azimuth) * ringRadius);
				// The radius is 0.5, so doubling the position gives a unit normal pointing
				// outward.
				normals[v] = vertices[v] * 2f;
				v++;
			}
		}
		int t = 0;
		for (int r = 0; r < rings; r++)
		{
			for (int s = 0; s < segments; s++)
			{
				// a is segment s on ring r and b is the same segment on the next ring down; the
				// two triangles cover the quad between them.
				int a = r * (segments + 1) + s;
				int b = a + segments + 1;
				triangles[t++] = a;
				triangles[t++] = a + 1;
				triangles[t++] = b;
				triangles[t++] = b;
				triangles[t++] = a + 1;
				triangles[t++] = b + 1;
			}
		}
		Mesh mesh = new Mesh();
		mesh.name = "AdvancedLightSphere";
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		mesh.hideFlags = HideFlags.HideAndDontSave;
		return mesh;
	}
}
