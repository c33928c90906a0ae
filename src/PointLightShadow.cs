/*
 * Renders point-light depth into two float cube render textures: a static one for staticRenderMask
 * and a dynamic one for dynamicRenderMask. OnEnable clears the texture references, finds the depth
 * shader and configures a disabled camera on the same GameObject. LateUpdate then drives the
 * rendering and needs that camera to exist. The static map can render once and stop, while the
 * dynamic map can be spread over frames a few faces at a time. The properties create the textures
 * lazily, and OnDisable destroys them.
 */
using UnityEngine;

[RequireComponent (typeof (CustomLight))]
public class PointLightShadow : MonoBehaviour {

	public RenderTexture staticCubemapTexture;
	public RenderTexture dynamicCubemapTexture;

	public bool renderStaticShadowMap = true;
	public bool renderDynamicShadowMap = true;

	public bool stopRenderingAfterFirstFrame = true;

	public int staticShadowTextureSize = 1024;
	public int dynamicShadowTextureSize = 256;

	public LayerMask staticRenderMask;
	public LayerMask dynamicRenderMask;

	public int drawNumFacesPerFrame = 2;

	/// <summary>
	/// Creates the texture on first access after the field is cleared, at staticShadowTextureSize,
	/// so a size change takes effect only after a reset such as re-enabling.
	/// </summary>
	public RenderTexture StaticCubemap {
		get {
			if(staticCubemapTexture == null) {
                staticCubemapTexture = new RenderTexture(staticShadowTextureSize, staticShadowTextureSize, 0, RenderTextureFormat.ARGBFloat) {
                    dimension = UnityEngine.Rendering.TextureDimension.Cube,
                    isPowerOfTwo = true,
                    filterMode = FilterMode.Point,
                    useMipMap = false,
                    generateMips = false,
                    hideFlags = HideFlags.HideAndDontSave,
                };
            }

			return staticCubemapTexture;
		}
	}

	public RenderTexture DynamicCubemap
	{
		get
		{
			if (dynamicCubemapTexture == null) {
                dynamicCubemapTexture = new RenderTexture(dynamicShadowTextureSize, dynamicShadowTextureSize, 0, RenderTextureFormat.ARGBFloat) {
                    dimension = UnityEngine.Rendering.TextureDimension.Cube,
                    isPowerOfTwo = true,
                    filterMode = FilterMode.Point,
                    useMipMap = false,
                    generateMips = false,
                    hideFlags = HideFlags.HideAndDontSave,
                };

            }


			return dynamicCubemapTexture;
		}
	}

	private CustomLight pointLight;
	private Shader depthShader;
	private Camera shadowCamera;
	private Camera shadowCameraFace;

	public bool drawAllFacesEveryFrame;

	private int currentDynamicFace;

	private bool staticMapStopped;

	void Awake() {
		staticCubemapTexture = null;
		dynamicCubemapTexture = null;
	} 

	void OnEnable() {
		// Dropping the references makes both properties allocate fresh textures at the current
		// sizes.
		staticCubemapTexture = null;
		dynamicCubemapTexture = null;

		// Re-enabling re-arms a static map that was stopped after its first frame, so it renders
		// again.
		if(staticMapStopped) {
			renderStaticShadowMap = true;
			staticMapStopped = false;
		}

		if(drawAllFacesEveryFrame) {
			currentDynamicFace = 63;
		}

		depthShader = Shader.Find("Hidden/AdvancedPointLightDepth");

		pointLight = GetComponent<CustomLight>();
		CreateShadowCamera();
	}

	private void CreateShadowCamera() {
		if(depthShader == null) {
			depthShader = Shader.Find("Hidden/AdvancedPointLightDepth");
		}

        shadowCamera = GetComponent<Camera>();
        if(!shadowCamera) {
            shadowCamera = gameObject.AddComponent<Camera>();
        }
        // Reads pointLight, so pointLight must be assigned first, as OnEnable does.
        shadowCamera.farClipPlane = pointLight.m_Range;
        shadowCamera.nearClipPlane = 0.01f;
        shadowCamera.clearFlags = CameraClearFlags.SolidColor;
        shadowCamera.backgroundColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        shadowCamera.SetReplacementShader(depthShader, string.Empty);
        shadowCamera.hdr = true;
        shadowCamera.depthTextureMode = DepthTextureMode.Depth;
        shadowCamera.renderingPath = RenderingPath.VertexLit;
        shadowCamera.enabled = false;
    }

    void OnDisable() {

		// Both textures are created with HideAndDontSave, so they are destroyed explicitly here.
		if(staticCubemapTexture != null) {
			DestroyImmediate(staticCubemapTexture);
		}

		if(dynamicCubemapTexture != null) {
			DestroyImmediate(dynamicCubemapTexture);
		}
	}

	void LateUpdate() {
		if(renderStaticShadowMap) {
			RenderStaticMap();

			// With stopRenderingAfterFirstFrame set, the static map renders once; staticMapStopped
			// records this so OnEnable can turn it back on.
			if(stopRenderingAfterFirstFrame) {
				renderStaticShadowMap = false;
				staticMapStopped = true;
			}
		}

		if(renderDynamicShadowMap) {
			RenderDynamicMap();
		}
	}

	public void RenderStaticMap() {
		CustomLightRenderer.CreatingShadowMaps = true;
		shadowCamera.cullingMask = staticRenderMask;
		// The light position goes in xyz and 1/range in w, the same layout the dynamic map uses.
		Shader.SetGlobalVector("_CustomLightPositionRange", new Vector4(transform.position.x, transform.position.y, transform.position.z, 1.0f / pointLight.m_Range));
		shadowCamera.RenderToCubemap(StaticCubemap, 63);
		CustomLightRenderer.CreatingShadowMaps = false;
	}

	public void RenderDynamicMap()
	{
        CustomLightRenderer.CreatingShadowMaps = true;
        shadowCamera.cullingMask = dynamicRenderMask;

		Shader.SetGlobalVector("_CustomLightPositionRange", new Vector4(transform.position.x, transform.position.y, transform.position.z, 1.0f / pointLight.m_Range));

        if(!drawAllFacesEveryFrame) {
            for(int i = 0; i < drawNumFacesPerFrame; i++) {
                // Mask 2^face selects a single cube face. With drawNumFacesPerFrame = 2, faces 0
                // and 1 render in one frame, 2 and 3 in the next, and 4 and 5 in the third. The
                // index wraps from 6 back to 0, so the whole cube refreshes every three frames.
                shadowCamera.RenderToCubemap(DynamicCubemap, (int) Mathf.Pow(2, currentDynamicFace));
                currentDynamicFace++;

                if(currentDynamicFace == 6) {
                    currentDynamicFace = 0;
                }
            }
        } else {
            shadowCamera.RenderToCubemap(DynamicCubemap, 63);
        }

        CustomLightRenderer.CreatingShadowMaps = false;
    }

	#region All the shit I am using for testing bullshit aka throwing up in code to see how projection worked and what parts of teh screen it updates.
	public Renderer test;
	public MeshFilter testMF;

	/// <summary>
	/// Builds an OpenGL-style off-centre perspective projection. For example, left -1, right 1,
	/// bottom -1, top 1 and near 1 give x = y = 1 and a = b = 0, a symmetric 90-degree frustum.
	/// </summary>
	private static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far) {
		float x = (2.0f * near) / (right - left);
		float y = (2.0f * near) / (top - bottom);
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		float d = -(2.0f * far * near) / (far - near);
		float e = -1.0f;

		Matrix4x4 m = new Matrix4x4();
		m[0, 0] = x;
		m[0, 1] = 0;
		m[0, 2] = a;
		m[0, 3] = 0f;
		m[1, 0] = 0f;
		m[1, 1] = y;
		m[1, 2] = b;
		m[1, 3] = 0f;
		m[2, 0] = 0f;
		m[2, 1] = 0f;
		m[2, 2] = c;
		m[2, 3] = d;
		m[3, 0] = 0f;
		m[3, 1] = 0f;
		m[3, 2] = e;
		m[3, 3] = 0f;
		return m;
	}
    #endregion
}
