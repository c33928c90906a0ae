/*
 * Gives a custom point light its own cube shadow maps and a Unity probe light. Enabling or
 * starting the light computes cached range and colour values, registers it with
 * AdvancedLightRenderer, bakes a static depth cubemap through a temporary camera and fills a
 * dynamic depth cubemap through per-face command buffers. LateUpdate polls for queued re-renders
 * and, when wontChange is false, for property or transform changes, which lead to SetVariables and
 * a re-render. A coroutine redraws the dynamic map on a timer, either whole or one face at a time.
 * Static IsRendering flags are raised only while a map is being drawn.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class AdvancedLight : MonoBehaviour
{
    const string ShaderParam_CustomLightPositionRange = "_CustomLightPositionRange";
    const string ShaderParam_CustomLightShadowBias = "_CustomLightShadowBias";
    const string ShaderParam_AdvLightBakedShadowMap = "_AdvLightBakedShadowMap";
    /// <summary>
    /// Global quality switches shared by every light. RenderDynamicShadowMap reads all four, and
    /// SetVariables reads QualityAllowDynamicRenderersShadows when the range changes.
    /// </summary>
    public static bool QualityAllowDynamicShadows = true;
    public static bool QualityAllowDynamicSpecificShadows = true;
    public static bool QualityAllowDynamicRenderersShadows = false;
    public static bool QualityPerformChangeChecksOnSpecifics = true;

    /// <summary>
    /// Bit i marks cubemap face i, in the same order as FaceRotations and Unity's CubemapFace. All
    /// six bits together make 63, which is the value passed for a full dynamic render.
    /// </summary>
    [Flags]
    public enum ShadowCubemapFace
    {
        None = 0,
        /// <summary>
        /// Positive X face only.
        /// </summary>
        PositiveX = 1,//1 << 0,
        /// <summary>
        /// Negative X face only.
        /// </summary>
        NegativeX = 2,//1 << 1,
        /// <summary>
        /// Positive Y face only.
        /// </summary>
        PositiveY = 4,//1 << 2,
        /// <summary>
        /// Negative Y face only.
        /// </summary>
        NegativeY = 8,//1 << 3,
        /// <summary>
        /// Positive Z face only.
        /// </summary>
        PositiveZ = 16,//1 << 4,
        /// <summary>
        /// Negative Z face only.
        /// </summary>
        NegativeZ = 32,//1 << 5
    }
    
	/// <summary>
	/// Each value is the edge length in pixels and is cast straight to int for the render texture
	/// size. It is then divided by AdvancedLightRenderer.DownscaleShadows when that is above 1.
	/// </summary>
	public enum ShadowTextureSize {
        Map16x16 = 16,
		Map32x32 = 32,
		Map64x64 = 64,
		Map128x128 = 128,
		Map256x256 = 256,
		Map512x512 = 512,
		Map1024x1024 = 1024,
		Map2048x2048 = 2048,
        Map4096x4096 = 4096
	}
	
	/// <summary>
	/// When false, LateUpdate compares the current settings and transform against the Prev copies
	/// every frame and calls SetVariables on any difference.
	/// </summary>
	public bool wontChange = true;

	public bool wontMove = true;
    
	/// <summary>
	/// Copied to the probe light's bounceIntensity by SetupProbeLight. A value of 0 or less removes
	/// that light.
	/// </summary>
	[Range(0, 50)]
	public float lightProbeContribution;


	/// <summary>
	/// Translation and rotation of the light, scaled uniformly to rangeDouble. It is rebuilt in
	/// OnEnable, and in SetVariables when the position, rotation or range changed.
	/// </summary>
	[System.NonSerialized]
    public Matrix4x4 trs = new Matrix4x4();

    public Color m_Color = Color.white;
    public float m_Intensity = 1;
    public float m_Range = 10;
    public float m_Size = 0.5f;
    public bool renderLightObject = true;
    
    [Range(-1, 2)]
    public float specularStrength = 1f;

    /// <summary>
    /// Derived values cached for other code, recomputed in OnEnable and SetVariables. The defaults
    /// match a range of 10: 1/10, 10², 1/100 and 2×10.
    /// </summary>
    [System.NonSerialized] public Color colorLinear;
    [System.NonSerialized] public float rangeInv = 0.1f;
    [System.NonSerialized] public float rangeSqr = 100;
    [System.NonSerialized] public float rangeSqrInv = 0.01f;
    [System.NonSerialized] public float rangeDouble = 20;
    
    public bool useBakedShadowMap = true;
    /// <summary>
    /// When set, this light bakes no map of its own and StaticShadowMap returns the other light's
    /// shadowRT.
    /// </summary>
    public AdvancedLight copyShadowMap;
    public bool useBakedShadowMapLODs;
    public ShadowTextureSize bakedShadowMapSize = ShadowTextureSize.Map512x512;
    public ShadowTextureSize[] bakedShadowMapSizeLODs;
    [BitMask(typeof(ShadowCubemapFace))]
    public ShadowCubemapFace bakedMapFaces = ShadowCubemapFace.PositiveX | ShadowCubemapFace.NegativeX | ShadowCubemapFace.PositiveY | ShadowCubemapFace.NegativeY | ShadowCubemapFace.PositiveZ | ShadowCubemapFace.NegativeZ;
    public LayerMask staticRenderMask;
    public RenderTexture shadowRT;
    /// <summary>
    /// Target of a bake queued with toReplacement. Update swaps it into shadowRT only after the
    /// render has finished, so the old map stays in use until the new one exists.
    /// </summary>
    private RenderTexture shadowRTReplace;
    
    public bool useDynamicShadowMap;
    public LayerMask dynamicRenderMask;
    public ShadowTextureSize dynamicShadowMapSize = ShadowTextureSize.Map512x512;
    [BitMask(typeof(ShadowCubemapFace))]
    public ShadowCubemapFace dynamicMapFaces = ShadowCubemapFace.PositiveX | ShadowCubemapFace.NegativeX | ShadowCubemapFace.PositiveY | ShadowCubemapFace.NegativeY | ShadowCubemapFace.PositiveZ | ShadowCubemapFace.NegativeZ;
    public bool autoRenderDynamicShadows = true;
    public bool renderShadowsOnStartup = true;
    public RenderTexture dynamicShadowRT;
    /// <summary>
    /// Seconds between coroutine redraws of the dynamic map. A change is picked up after the
    /// current wait ends.
    /// </summary>
    public float dynamicShadowUpdateFrequency;
    /// <summary>
    /// When true, the coroutine draws one selected face per tick instead of every selected face at
    /// once.
    /// </summary>
    public bool cycleDynamicFaceRendering;
    public Renderer[] drawSpecificRenderers;
    /// <summary>
    /// Seven floats per entry of drawSpecificRenderers: position x, y, z, then rotation x, y, z, w.
    /// RenderDynamicShadowMap compares them against the live transforms to decide whether a redraw
    /// is needed.
    /// </summary>
    private float[] drawSpecificRenderersPosRot;


    public float m_ShadowStrength = 1;
    public float shadowBias = 0.05f;
    
	/// <summary>
	/// Copies of the settings as of the last SetVariables call. LateUpdate compares each component
	/// against the live value to detect edits.
	/// </summary>
	private Vector3 positionPrev = new Vector3();
    private Quaternion rotationPrev = new Quaternion();
    private Color m_ColorPrev = Color.white;
    private float m_IntensityPrev = 1;
    private float m_RangePrev = 10;
    private float m_SizePrev = 0.5f;
    private float m_ShadowStrengthPrev = 1;
    private float specularStrengthPrev = 1f;
    private bool renderLightObjectPrev = true;
    /// <summary>
    /// Set by QueueRenderShadowMap and read in LateUpdate. The bake goes to shadowRTReplace only
    /// when a shadowRT already exists.
    /// </summary>
    private bool queuedBakeRenderToReplacement = false;
    private bool forceStaticRenderNextFrame = false;
    private bool forceDynamicRenderNextFrame = false;

    /// <summary>
    /// Optional per-direction renderer lists. When it is null, every path that depends on it is
    /// skipped.
    /// </summary>
    [System.NonSerialized] public AdvancedLightDynamicRenderer dynamicShadowRenderer;

    /// <summary>
    /// Raised just before a map render and lowered just after, so other code running during the
    /// render can tell which kind of pass is in progress.
    /// </summary>
    public static bool IsRenderingShadowMap = false;
    public static bool IsRenderingDynamicShadowMap = false;
    public static bool IsRenderingBakedShadowMap = false;
    /// <summary>
    /// View rotations for the six cube faces, in the order +X, −X, +Y, −Y, +Z, −Z. Face i pairs
    /// with bit 1 &lt;&lt; i.
    /// </summary>
    private static Quaternion[] FaceRotations = new Quaternion[] {
        Quaternion.LookRotation(Vector3.right, Vector3.up),
        Quaternion.LookRotation(Vector3.left, Vector3.up),
        Quaternion.LookRotation(Vector3.up, Vector3.back),
        Quaternion.LookRotation(Vector3.down, Vector3.forward),
        Quaternion.LookRotation(Vector3.forward, Vector3.up),
        Quaternion.LookRotation(Vector3.back, Vector3.up),
    };
    /// <summary>
    /// For each face index, the four adjacent faces, leaving out the face itself and its opposite.
    /// For example, face 0 (+X) lists 2, 3, 4 and 5 but not 1 (−X).
    /// </summary>
    public static int[][] NeighbouringFaces = new int[][]
    {
        new int[] { 2, 3, 4, 5 },
        new int[] { 2, 3, 4, 5 },
        new int[] { 0, 1, 4, 5 },
        new int[] { 0, 1, 4, 5 },
        new int[] { 0, 1, 2, 3 },
        new int[] { 0, 1, 2, 3 }
    };
    public const float ShadowNearClip = 0.01f;
    
    /// <summary>
    /// The getter also reports forceCull, but the setter only writes culled. LateUpdate and the
    /// dynamic coroutine read the culled field directly, so forceCull alone does not pause them.
    /// </summary>
    public bool Culled {
        get {
            return culled || forceCull;
        }
        set {
            culled = value;
        }
    }

    public RenderTexture StaticShadowMap {
        get {
            return copyShadowMap == null ? shadowRT : copyShadowMap.shadowRT;
        }
    }

    /// <summary>
    /// False when the baked map is borrowed from copyShadowMap or baking is turned off.
    /// RenderShadowMap and RenderBothShadowMaps both check it.
    /// </summary>
    public bool ShouldRenderStaticMap () {
        return copyShadowMap == null && useBakedShadowMap;
    }

    const string ShadowMapLocation = "Resources/AdvancedLighting/ShadowMaps/";
    private Vector3 vec3Cache = new Vector3();
    private Vector4 vec43Cache = new Vector4();
    private bool forceCull;
    private bool culled;
    /// <summary>
    /// Square 90° perspective covering exactly one cube face. The far plane of 30 is replaced with
    /// m_Range in OnEnable and SetVariables.
    /// </summary>
    private Matrix4x4 projectionMatrix = Matrix4x4.Perspective(90, 1, ShadowNearClip, 30f);
    private static Quaternion QuaternionIdentity = Quaternion.identity;
    private Material dynDepthMat;
    private Material copyStaticDepthMat;
    CommandBuffer dynamicShadowsCBuffer;
    /// <summary>
    /// Negates z, so the inverted face transform turns into a view matrix that looks along the
    /// face's forward direction, matching camera space looking down −z.
    /// </summary>
    private static Matrix4x4 ViewCorrectionMatrix = Matrix4x4.TRS(new Vector3(), Quaternion.identity, new Vector3(1, 1, -1));
    private static Vector3 Vec3One = new Vector3(1,1,1);


    /// <summary>
    /// Builds everything the light needs at runtime without rendering any map. The first bake is
    /// left to Start or LateUpdate.
    /// </summary>
    public void OnEnable() {
        SetupLightForShadowType();

        // Registers only if the renderer singleton already exists.
        if (AdvancedLightRenderer.Instance) {
            AdvancedLightRenderer.Instance.AddLight(this);
        }
        ConfigureSpecificRenderers ();
        colorLinear = GetLinearColor();
        // Same derived values as SetVariables. With m_Range 0 these divisions give infinity rather
        // than throwing.
        rangeInv = 1 / m_Range;
        rangeSqr = m_Range * m_Range;
        rangeSqrInv = 1 / rangeSqr;
        rangeDouble = m_Range * 2.0f;
        projectionMatrix = Matrix4x4.Perspective(90, 1, ShadowNearClip, m_Range);
        dynamicShadowsCBuffer = new CommandBuffer ();
        dynamicShadowsCBuffer.name = "ALightdynamicShadowsCBuffer";
        // After Cleanup has called DestroyImmediate, Unity's null comparison reports these
        // materials as null, so re-enabling the component creates fresh ones.
        if (dynDepthMat == null || copyStaticDepthMat == null) {
            dynDepthMat = new Material (Shader.Find ("Hidden/AdvancedPointLightDepthCombine"));
            copyStaticDepthMat =  new Material (Shader.Find ("Hidden/AdvancedPointLightCopyStaticDepth"));
            dynDepthMat.hideFlags = copyStaticDepthMat.hideFlags = HideFlags.HideAndDontSave;
        }
        vec3Cache.x = rangeDouble;
        vec3Cache.y = rangeDouble;
        vec3Cache.z = rangeDouble;
        // The scale is the full range doubled. For m_Range 10 it is 20.
        trs.SetTRS(this.transform.position, this.transform.rotation, vec3Cache);
    }

    /// <summary>
    /// Decides whether this light is force-culled and makes the probe light match. Force-culling
    /// happens only when shadows are off globally or this light has neither its own bake nor a copy
    /// source, and in addition UnityLightsNonShadows is set and the game is playing.
    /// </summary>
    public void SetupLightForShadowType ()
    {
        if (AdvancedLightRenderer.NoShadows || (!useBakedShadowMap && copyShadowMap == null)) {
            if (AdvancedLightRenderer.UnityLightsNonShadows && Application.isPlaying) {
                // Ensures SetupProbeLight takes its create branch, so a probe light exists even
                // when no contribution was configured.
                if (lightProbeContribution <= 0) {
                    lightProbeContribution = 0.001f;
                }
                Light probeLight = SetupProbeLight (true);
                if (probeLight) {
                    // SetupProbeLight sets the mask to 0, so the probe light affects nothing
                    // directly. Here it is widened to every layer, so the Unity light takes over
                    // while this light is force-culled.
                    probeLight.cullingMask = -1;
                }
                forceCull = true;
            } else {
                SetupProbeLight (true);
                forceCull = false;
            }
        } else {
            SetupProbeLight (true);
            forceCull = false;
        }
    }

    /// <summary>
    /// Runs as a coroutine. Rendering waits one frame after SetVariables, then does a full static
    /// bake and a dynamic render of all six faces (63) before the periodic update loop starts.
    /// </summary>
    IEnumerator Start () {
        SetVariables(true);
        yield return null;
        if (renderShadowsOnStartup) {
            RenderShadowMap ();
            RenderDynamicShadowMap (63, true);
        }
        if (autoRenderDynamicShadows) {
            StartCoroutine (UpdateDynamicShadowMap ());
        }
    }

    public void OnDisable()
    {
        Cleanup ();
    }

    public void OnDestroy() {
        Cleanup ();
    }

    /// <summary>
    /// Shared by OnDisable and OnDestroy, so it can run twice. The null checks skip objects that
    /// the first call already destroyed.
    /// </summary>
    void Cleanup () {
        if (AdvancedLightRenderer.Instance) {
            AdvancedLightRenderer.Instance.RemoveLight(this);
        }
        if (dynDepthMat != null) {
            DestroyImmediate (dynDepthMat);
        }
        if (copyStaticDepthMat != null) {
            DestroyImmediate (copyStaticDepthMat);
        }
        if (shadowRT != null) {
            DestroyImmediate (shadowRT);
        }
        shadowRT = null;
        if (dynamicShadowRT != null) {
            DestroyImmediate (dynamicShadowRT);
        }
        dynamicShadowRT = null;
        StopCoroutine (UpdateDynamicShadowMap ());
    }

	/// <summary>
	/// Resizes the pose cache to seven floats per renderer, or clears it when the list is empty.
	/// Each slot is filled with fixed values. RenderDynamicShadowMap compares them with the real
	/// transforms, and any mismatch counts as a change and overwrites the slot.
	/// </summary>
	public void ConfigureSpecificRenderers () {
		if (drawSpecificRenderers == null || drawSpecificRenderers.Length == 0) {
			drawSpecificRenderersPosRot = null;
		} else {
			int len = drawSpecificRenderers.Length;
			int totalLen = 7 * len;
			if (drawSpecificRenderersPosRot == null || drawSpecificRenderersPosRot.Length != totalLen) {
				drawSpecificRenderersPosRot = new float[totalLen];
			}
			for (int i = 0; i < len; i++) {
				int index = i * 7;
				drawSpecificRenderersPosRot [index + 0] =	-10000.012345f;
				drawSpecificRenderersPosRot [index + 1] =	-10500.012345f;
				drawSpecificRenderersPosRot [index + 2] =	-10600.012345f;
				drawSpecificRenderersPosRot [index + 3] =	-10500.012345f;
				drawSpecificRenderersPosRot [index + 4] =	-10400.012345f;
				drawSpecificRenderersPosRot [index + 5] =	-10300.012345f;
				drawSpecificRenderersPosRot [index + 6] =	-10200.012345f;
			}
		}
	}
	
	/// <summary>
	/// Finds, creates or removes the companion Unity Light. Its own light is recognised by
	/// intensity 1 and colour alpha 0, which is how SetupProbeLight itself configures it. It
	/// returns null when lightProbeContribution is 0 or less.
	/// </summary>
	public Light SetupProbeLight( bool canDestroy )
	{
        Light[] lights = GetComponents<Light>();
        int length = lights.Length;

        Light setLight = null;
        if (lightProbeContribution > 0)
        {
            setLight = null;
            for (int i = 0; i < length; i++)
            {
                if (lights[i].intensity == 1 && lights[i].color.a == 0)
                {
                    setLight = lights[i];
                    break;
                }
            }
            if (setLight == null)
            {
                setLight = gameObject.AddComponent<Light>();
            }
            // Alpha 0 marks the light as this component's own for later lookups. ForceVertex and
            // bounceIntensity then confine it to probe and bounce lighting.
            Color half = new Color(m_Color.r, m_Color.g, m_Color.b, 0);
            setLight.enabled = true;
            setLight.renderMode = LightRenderMode.ForceVertex;
            setLight.color = half;
            setLight.intensity = 1;
            setLight.bounceIntensity = lightProbeContribution;
            setLight.range = m_Range;
            setLight.cullingMask = 0;
            setLight.type = LightType.Point;
        }
        else
        {
            // Clamps a negative contribution to 0. Only the first matching light, which must also
            // be ForceVertex, is destroyed, or disabled when canDestroy is false.
            lightProbeContribution = 0;
            for (int i = 0; i < length; i++)
            {
                if (lights[i].intensity == 1 && lights[i].color.a == 0 && lights[i].renderMode == LightRenderMode.ForceVertex)
                {
                    if (canDestroy)
                    {
                        DestroyImmediate(lights[i]);
                    } else
                    {
                        lights[i].enabled = false;
                    }
                    break;
                }

            }
        }

        return setLight;
    }



	/// <summary>
	/// Frees both maps. LateUpdate then rebakes the static map because shadowRT is null, and it
	/// also renders all dynamic faces because of the flag set here.
	/// </summary>
	public void DeleteShadowMaps() {
		if (shadowRT != null) {
			DestroyImmediate(shadowRT);
		}
		shadowRT = null;

		if (dynamicShadowRT != null) {
			DestroyImmediate(dynamicShadowRT);
		}
        dynamicShadowRT = null;

        forceDynamicRenderNextFrame = true;
	}

    public void UpdateLightSettings()
    {
        AdvancedLightRenderer.Modified = true;
    }

    /// <summary>
    /// Runs before LateUpdate in the same frame, so a replacement baked in one LateUpdate is
    /// swapped in at the start of the next frame, once it is complete.
    /// </summary>
    void Update()
    {
        if (shadowRTReplace)
        {
            DestroyImmediate(shadowRT);
            shadowRT = null;
            shadowRT = shadowRTReplace;
            shadowRTReplace = null;
            UpdateLightSettings();
        }
    }

	void LateUpdate() {
        if (!culled)
        {
            if (useBakedShadowMap && copyShadowMap == null)
            {
                // A missing map is always baked. A queued bake targets the replacement texture
                // only when there is already a map to keep showing meanwhile.
                if (shadowRT == null || forceStaticRenderNextFrame)
                {
                    RenderShadowMap(shadowRT != null && queuedBakeRenderToReplacement);
                }
            }
            // The flag is cleared only inside this branch, so it stays set while useBakedShadowMap
            // is false.
            if (useBakedShadowMap && forceDynamicRenderNextFrame)
            {
                RenderDynamicShadowMap(63, true);
                forceDynamicRenderNextFrame = false;
            }
            if (!wontChange)
            {
                Vector3 currentPosition = this.transform.position;
                Quaternion currentRotation = this.transform.rotation;
                // Colour is compared per channel, alpha included. A hit passes false because the
                // transform is unchanged.
                if (
                    m_IntensityPrev != m_Intensity ||
                    m_RangePrev != m_Range ||
                    m_SizePrev != m_Size ||
                    m_ShadowStrengthPrev != m_ShadowStrength ||
                    renderLightObjectPrev != renderLightObject ||
                    specularStrengthPrev != specularStrength ||
                    m_ColorPrev.r != m_Color.r ||
                    m_ColorPrev.g != m_Color.g ||
                    m_ColorPrev.b != m_Color.b ||
                    m_ColorPrev.a != m_Color.a
                )
                {
                    SetVariables(false);
                }
                if (
                    positionPrev.x != currentPosition.x ||
                    positionPrev.y != currentPosition.y ||
                    positionPrev.z != currentPosition.z ||
                    rotationPrev.x != currentRotation.x ||
                    rotationPrev.y != currentRotation.y ||
                    rotationPrev.z != currentRotation.z ||
                    rotationPrev.w != currentRotation.w
                )
                {
                    SetVariables(true);
                }
            }
        }
	}

    /// <summary>
    /// Periodic dynamic map refresh. It exits once the component is inactive or disabled, and
    /// stalls one frame at a time while culled is set.
    /// </summary>
    IEnumerator UpdateDynamicShadowMap () {
        if (dynamicShadowUpdateFrequency != 0) {
            // A random 0–2 s start delay staggers lights that share the same frequency, so their
            // redraws do not fall on the same frame.
            yield return new WaitForSeconds (UnityEngine.Random.Range(0f, 2f));
        }
        float previousDynamicShadowUpdateFrequency = dynamicShadowUpdateFrequency;
        WaitForSeconds wfs = new WaitForSeconds (dynamicShadowUpdateFrequency);
        // Holds a face bitmask. When cycling it starts at bit 1 (+X), otherwise it is all selected
        // faces.
        int drawFace = cycleDynamicFaceRendering ? 1 : (int)dynamicMapFaces;
        while (isActiveAndEnabled)
        {
            // A zero mask can still draw when the dynamic renderer reports pending work.
            if (useDynamicShadowMap && (drawFace != 0 || (dynamicShadowRenderer && dynamicShadowRenderer.RequiresRender())))
            {
                RenderDynamicShadowMap(drawFace);
            }
            yield return wfs;
            while (culled) {
                yield return null;
            }
			if (previousDynamicShadowUpdateFrequency != dynamicShadowUpdateFrequency) {
				wfs = new WaitForSeconds (dynamicShadowUpdateFrequency);
			}
			previousDynamicShadowUpdateFrequency = dynamicShadowUpdateFrequency;
            if (cycleDynamicFaceRendering) {
                int dynamicMapFacesI = (int)dynamicMapFaces;
				if (dynamicMapFacesI == 0) {
					drawFace = 0;
				} else {
					do {
						// Steps to the next selected bit and wraps past 64. For example, with mask
						// 5 (+X and +Y), starting from 1 it visits 2 (not selected) and stops at
						// 4. From 4 it goes 8, 16, 32, 64, then 128, wraps to 1 and stops there,
						// so the draws alternate between 1 and 4.
						drawFace = drawFace << 1;
						if (drawFace > 64) {
							drawFace = 1;
						}
					} while ((dynamicMapFacesI & drawFace) == 0);
				}
            } else {
                drawFace = (int)dynamicMapFaces;
            }

        }
    }

    /// <summary>
    /// Intensity is applied before the gamma-to-linear conversion. For example, red 0.5 at
    /// intensity 2 converts 1.0, which stays 1.0. Alpha is always 1.
    /// </summary>
    Color GetLinearColor () {
        return new Color(
            Mathf.GammaToLinearSpace(m_Color.r * m_Intensity),
            Mathf.GammaToLinearSpace(m_Color.g * m_Intensity),
            Mathf.GammaToLinearSpace(m_Color.b * m_Intensity),
            1
        );
    }

	/// <summary>
	/// Records the current settings and transform as the new baseline, recomputes the derived
	/// values, and then re-renders both maps on every call. posRotChanged only controls whether trs
	/// is rebuilt.
	/// </summary>
	public void SetVariables( bool posRotChanged )
	{
        Vector3 currentPosition = transform.position;
        Quaternion currentRotation = transform.rotation;
        // Captured before m_RangePrev is overwritten, because trs needs it further down.
        bool rangeChanged = m_RangePrev != m_Range;
        m_IntensityPrev = m_Intensity;
        if (m_RangePrev != m_Range) {
            m_RangePrev = m_Range;
            // The dynamic renderer's frustum mesh depends on the range, so it is rebuilt only when
            // the range changed and renderer shadows are allowed.
            if (QualityAllowDynamicRenderersShadows) {
                AdvancedLightDynamicRenderer dyn = GetComponent<AdvancedLightDynamicRenderer> ();
                if (dyn != null && dyn.enabled) {
                    dyn.CreateFrustumMesh ();
                }
            }
        }

        m_SizePrev = m_Size;
        m_ShadowStrengthPrev = m_ShadowStrength;
        renderLightObjectPrev = renderLightObject;
        specularStrengthPrev = specularStrength;

        positionPrev.Set(currentPosition.x, currentPosition.y, currentPosition.z);
        rotationPrev.Set(currentRotation.x, currentRotation.y, currentRotation.z, currentRotation.w);
        m_ColorPrev = m_Color;
        colorLinear = GetLinearColor();
        rangeInv = 1 / m_Range;
        rangeSqr = m_Range * m_Range;
        rangeSqrInv = 1 / rangeSqr;
        rangeDouble = m_Range * 2.0f;
        projectionMatrix = Matrix4x4.Perspective(90, 1, ShadowNearClip, m_Range);
        if (posRotChanged || rangeChanged) {
            vec3Cache.x = rangeDouble;
            vec3Cache.y = rangeDouble;
            vec3Cache.z = rangeDouble;
            trs.SetTRS(this.transform.position, this.transform.rotation, vec3Cache);
        }
        RenderBothShadowMaps();

		AdvancedLightRenderer.Modified = true;
	}

    public void ReInitialise () {
        Debug.Log ("ALight.ReInitialise A");

        SetVariables (true);
        RenderBothShadowMaps ();

        Debug.Log ("ALight.ReInitialise B");
    }

    int ReInitialiseCount = 0;
    /// <summary>
    /// Each call takes a ticket from ReInitialiseCount. After one frame only the latest call
    /// renders, so several calls made in the same frame cause a single re-render.
    /// </summary>
    IEnumerator ReInitialiseRoutine () {
        ReInitialiseCount++;
        int rCount = ReInitialiseCount;

        SetVariables (true);
        if (shadowRT != null) {
            DestroyImmediate(shadowRT);
        }
        if (dynamicShadowRT != null) {
            DestroyImmediate (dynamicShadowRT);
        }
        shadowRT = null;
        dynamicShadowRT = null;

        yield return null;
        if (ReInitialiseCount == rCount) {
            RenderBothShadowMaps ();
        }
    }

    [ContextMenu("Render Shadowmaps")]
    public void RenderBothShadowMaps () {
        if (ShouldRenderStaticMap ()) {
            RenderShadowMap ();
        }
        if (useDynamicShadowMap) {
            RenderDynamicShadowMap (63, true);
        }
    }

    /// <summary>
    /// Defers the bake to the next LateUpdate instead of rendering immediately.
    /// </summary>
    public void QueueRenderShadowMap(bool toReplacement)
    {
        queuedBakeRenderToReplacement = toReplacement;
        forceStaticRenderNextFrame = true;
    }

    [ContextMenu ("Render Baked Shadowmap")]
    public void RenderShadowMap(bool toReplacement = false) {
        forceStaticRenderNextFrame = false;
        if (AdvancedLightRenderer.NoShadows || !ShouldRenderStaticMap()) {
            return;
        }

        Shader depthCubeRenderShader = Shader.Find ("Hidden/AdvancedPointLightDepth");
        // When toReplacement is true this is normally null, so a new texture is allocated and
        // shadowRT stays untouched.
        RenderTexture cubeRT = toReplacement ? shadowRTReplace : shadowRT;
  		// Integer division: a 512 map with DownscaleShadows 2 gives 256, and with 3 gives 170.
  		int targetRes = (int)bakedShadowMapSize;
		if (AdvancedLightRenderer.DownscaleShadows > 1) {
			targetRes /= AdvancedLightRenderer.DownscaleShadows;
		}
		// The texture is recreated only when the size changed. Its 16-bit depth buffer lets the
		// camera depth-test while writing half-float values.
		if (cubeRT == null || cubeRT.width != targetRes) {
			if (cubeRT != null) {
				DestroyImmediate(cubeRT);
			}
			cubeRT = new RenderTexture(targetRes, targetRes, 0, RenderTextureFormat.RHalf);
            cubeRT.dimension = TextureDimension.Cube;
            cubeRT.isPowerOfTwo = true;
            cubeRT.filterMode = FilterMode.Point;
			cubeRT.useMipMap = false;
			cubeRT.generateMips = false;
			cubeRT.hideFlags = HideFlags.HideAndDontSave;
			cubeRT.depth = 16;
            cubeRT.wrapMode = TextureWrapMode.Clamp;
            cubeRT.Create ();
		}

		// Uses an existing Camera or adds one. Either way it is destroyed at the end of this
		// method.
		Camera depthCamera = GetComponent<Camera> ();
		if (!depthCamera) {
			depthCamera = gameObject.AddComponent<Camera>();
		}

		depthCamera.farClipPlane = m_Range;
		depthCamera.nearClipPlane = ShadowNearClip;
        depthCamera.clearFlags = CameraClearFlags.SolidColor;
        // White clear colour, so texels that nothing covers keep red at 1.
        depthCamera.backgroundColor = new Color (1, 1, 1, 1);
		// An empty tag means every object in the mask is drawn with the depth shader.
		depthCamera.SetReplacementShader (depthCubeRenderShader, string.Empty);

		depthCamera.hdr = true;
		depthCamera.renderingPath = RenderingPath.VertexLit;
		depthCamera.useOcclusionCulling = false;

        // Disabled so the camera renders only through the explicit RenderToCubemap calls below.
        depthCamera.enabled = false;
        depthCamera.cullingMask = (int)staticRenderMask;

		Vector3 pos = transform.position;
        vec43Cache.x = pos.x;
        vec43Cache.y = pos.y;
        vec43Cache.z = pos.z;
        // Range 10 gives w 0.1. The shaders read position and inverse range from this global.
        vec43Cache.w = 1.0f / m_Range;
        Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);

        Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);

        IsRenderingShadowMap = true;
        IsRenderingBakedShadowMap = true;
        // When some faces are left out of the bake, those faces (~bakedMapFaces) are first drawn
        // with the fake far-clip shader on every layer. The mask and shader are then restored for
        // the selected faces.
        if (bakedMapFaces != (ShadowCubemapFace.PositiveX | ShadowCubemapFace.NegativeX | ShadowCubemapFace.PositiveY | ShadowCubemapFace.NegativeY | ShadowCubemapFace.PositiveZ | ShadowCubemapFace.NegativeZ)) {
            depthCamera.cullingMask = -1;
            depthCamera.SetReplacementShader(Shader.Find("Hidden/AdvancedPointLightFakeFarClip"), string.Empty);
            depthCamera.RenderToCubemap(cubeRT, ~(int)bakedMapFaces);
            depthCamera.cullingMask = (int)staticRenderMask;
            depthCamera.SetReplacementShader(depthCubeRenderShader, string.Empty);
        }
        depthCamera.RenderToCubemap(cubeRT, (int)bakedMapFaces);
        IsRenderingBakedShadowMap = false;
        IsRenderingShadowMap = false;

        if (toReplacement) {
            shadowRTReplace = cubeRT;
        } else {
            shadowRT = cubeRT;
        }

		if (depthCamera) {
			DestroyImmediate (depthCamera);
		}
        depthCamera = null;
        UpdateLightSettings();
    }

    [ContextMenu ("Render Dynamic Shadowmap")]
    public void RenderDynamicShadowMap (int renderFaces, bool forceFullRender = false) {
        // Returns when shadows or dynamic maps are off, or both dynamic sources are disallowed. It
        // also returns when renderer shadows are disallowed and the specific list is an empty
        // array, but not when that list is null.
        if (AdvancedLightRenderer.NoShadows || !useDynamicShadowMap || !QualityAllowDynamicShadows || (!QualityAllowDynamicSpecificShadows && !QualityAllowDynamicRenderersShadows) || (!QualityAllowDynamicRenderersShadows && drawSpecificRenderers != null && drawSpecificRenderers.Length == 0)) {
            return;
        }
        
        int dynShadowMapSize = (int)dynamicShadowMapSize;
		if (AdvancedLightRenderer.DownscaleShadows > 1) {
			dynShadowMapSize /= AdvancedLightRenderer.DownscaleShadows;
		}

		if (dynamicShadowRT == null || dynamicShadowRT.width != dynShadowMapSize) {
			if (dynamicShadowRT != null) {
				DestroyImmediate(dynamicShadowRT);
			}
			dynamicShadowRT = new RenderTexture(dynShadowMapSize, dynShadowMapSize, 0, RenderTextureFormat.RHalf);
			dynamicShadowRT.dimension = TextureDimension.Cube;
			dynamicShadowRT.isPowerOfTwo = true;
			dynamicShadowRT.filterMode = FilterMode.Point;
			dynamicShadowRT.useMipMap = false;
			dynamicShadowRT.generateMips = false;
			dynamicShadowRT.hideFlags = HideFlags.HideAndDontSave;
			dynamicShadowRT.wrapMode = TextureWrapMode.Clamp;
			dynamicShadowRT.depth = 16;
			dynamicShadowRT.Create();
		}

		Vector3 pos = transform.position;
        vec43Cache.x = pos.x;
        vec43Cache.y = pos.y;
        vec43Cache.z = pos.z;
        // The range is padded by 0.45: range 10 gives 1/10.45, about 0.0957, slightly smaller than
        // the baked map's 0.1.
        vec43Cache.w = 1.0f / (m_Range + 0.45f);

		Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
		Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);
		// The baked map is bound globally so the copy material drawn on the sphere can read it.
		Shader.SetGlobalTexture(ShaderParam_AdvLightBakedShadowMap, shadowRT);

		IsRenderingShadowMap = true;
		IsRenderingDynamicShadowMap = true;
        bool dynamicAnyForce = QualityAllowDynamicRenderersShadows && dynamicShadowRenderer && dynamicShadowRenderer.RequiresRender ();
        bool hasDrawSpecificRenderers = drawSpecificRenderers != null && drawSpecificRenderers.Length > 0;
        if (forceFullRender || dynamicAnyForce || hasDrawSpecificRenderers) {
            int specialRenderersLen = drawSpecificRenderers == null ? 0 : drawSpecificRenderers.Length;
            // A forced call or pending renderer work counts as a change without checking the
            // specific renderers' poses.
            bool changeFound = forceFullRender || dynamicAnyForce;
            if (!forceFullRender) {
                if (QualityPerformChangeChecksOnSpecifics)
                {
                    // The pose scan runs only when nothing has already forced a change, so in that
                    // case the stored poses are not refreshed.
                    if (!changeFound)
                    {
                        for (int i = 0; i < specialRenderersLen; i++)
                        {
                            if (drawSpecificRenderers[i])
                            {
                                Transform renderersTransform = drawSpecificRenderers[i].transform;
                                Vector3 renderersPos = renderersTransform.position;
                                Quaternion renderersRot = renderersTransform.rotation;
                                int index = i * 7;
                                if (
                                    drawSpecificRenderersPosRot[index + 0] != renderersPos.x ||
                                    drawSpecificRenderersPosRot[index + 1] != renderersPos.y ||
                                    drawSpecificRenderersPosRot[index + 2] != renderersPos.z ||
                                    drawSpecificRenderersPosRot[index + 3] != renderersRot.x ||
                                    drawSpecificRenderersPosRot[index + 4] != renderersRot.y ||
                                    drawSpecificRenderersPosRot[index + 5] != renderersRot.z ||
                                    drawSpecificRenderersPosRot[index + 6] != renderersRot.w
                                )
                                {
                                    changeFound = true;
                                    drawSpecificRenderersPosRot[index + 0] = renderersPos.x;
                                    drawSpecificRenderersPosRot[index + 1] = renderersPos.y;
                                    drawSpecificRenderersPosRot[index + 2] = renderersPos.z;
                                    drawSpecificRenderersPosRot[index + 3] = renderersRot.x;
                                    drawSpecificRenderersPosRot[index + 4] = renderersRot.y;
                                    drawSpecificRenderersPosRot[index + 5] = renderersRot.z;
                                    drawSpecificRenderersPosRot[index + 6] = renderersRot.w;
                                }
                            }
                        }
                    }
                } else
                {
                    // With change checks disabled, every call with specific renderers redraws.
                    changeFound = true;
                }
            } else {
                changeFound = true;
            }

            if (changeFound)
            {
                if (dynamicShadowsCBuffer == null) {
                    dynamicShadowsCBuffer = new CommandBuffer();
                }
                Mesh cubeMesh = AdvancedLightRenderer.GlobalSphereMesh;
                RenderTexture previousRT = RenderTexture.active;

                GL.Begin(GL.TRIANGLES);
                GL.PushMatrix();
                // The true argument adjusts the projection for rendering into a render texture.
                Matrix4x4 projection_matrix = GL.GetGPUProjectionMatrix(projectionMatrix, true);
                GL.LoadProjectionMatrix(projection_matrix);

                for (int i = 0; i < 6; i++)
                {
                    int renderFace = 1 << i;
                    // A face is drawn when it is requested, or when the dynamic renderer overrides
                    // the face list and flags this face.
                    bool willRenderPositionChangeFace = ((renderFaces & renderFace) == renderFace);
                    if (willRenderPositionChangeFace || (dynamicAnyForce && dynamicShadowRenderer.overrideLightsDynamicFaceList && dynamicShadowRenderer.FaceRequiresRender(i)))
                    {
                        dynamicShadowsCBuffer.Clear();

                        Graphics.SetRenderTarget(dynamicShadowRT, 0, (CubemapFace)i);
                        // Clears depth only, leaving the colour to be overwritten by the draws
                        // below.
                        GL.Clear(true, false, Color.black);
                        Matrix4x4 faceViewMatrix = Matrix4x4.TRS(pos, FaceRotations[i], Vec3One).inverse;
                        Matrix4x4 faceViewMatrix2 = ViewCorrectionMatrix * faceViewMatrix;

                        GL.modelview = faceViewMatrix2;
                        if (cubeMesh)
                        {
                            vec3Cache.x = m_Range * 1.9f;
                            vec3Cache.y = vec3Cache.x;
                            vec3Cache.z = vec3Cache.x;
                            // The sphere is scaled to 1.9 × range (19 for range 10). It is queued
                            // first, so it runs first on the face before the meshes added after
                            // it.
                            dynamicShadowsCBuffer.DrawMesh(cubeMesh, Matrix4x4.TRS(pos, QuaternionIdentity, vec3Cache), copyStaticDepthMat);
                        }
                        // Faces chosen only through the renderer's override skip the specific
                        // renderers. Renderers without a MeshFilter are skipped as well.
                        if (forceFullRender || (QualityAllowDynamicSpecificShadows && willRenderPositionChangeFace))
                        {
                            for (int i2 = 0; i2 < specialRenderersLen; i2++)
                            {
                                if (drawSpecificRenderers[i2])
                                {
                                    MeshFilter meshFilter = drawSpecificRenderers[i2].GetComponent<MeshFilter>();
                                    if (meshFilter)
                                    {
                                        Mesh mesh = meshFilter.sharedMesh;
                                        if (mesh)
                                        {
                                            dynamicShadowsCBuffer.DrawMesh(mesh, drawSpecificRenderers[i2].transform.localToWorldMatrix, dynDepthMat);
                                        }
                                    }
                                }
                            }
                        }
                        if (!forceFullRender && dynamicAnyForce)
                        {
                            if (willRenderPositionChangeFace || dynamicShadowRenderer.overrideLightsDynamicFaceList)
                            {
                                List<MeshFilter> rendersInThisDirection = dynamicShadowRenderer.renderersInDirections[i];
                                int rendererInThisDirectionLen = rendersInThisDirection.Count;
                                for (int i2 = 0; i2 < rendererInThisDirectionLen; i2++)
                                {
                                    MeshFilter meshFilter = rendersInThisDirection[i2];
                                    // Destroyed entries are removed in place. The index and length
                                    // are stepped back so the next entry is not skipped.
                                    if (meshFilter == null)
                                    {
                                        rendersInThisDirection.RemoveAt(i2);
                                        i2--;
                                        rendererInThisDirectionLen--;
                                        continue;
                                    }
                                    Mesh mesh = meshFilter.sharedMesh;
                                    if (mesh)
                                    {
                                        dynamicShadowsCBuffer.DrawMesh(mesh, meshFilter.transform.localToWorldMatrix, dynDepthMat);
                                    }
                                }
                                // Also draws the meshes listed for the four adjacent faces into
                                // this face, using the NeighbouringFaces table.
                                if (dynamicShadowRenderer.drawRendersInNeighbouringFaces)
                                {
                                    for (int i3 = 0; i3 < 4; i3++)
                                    {
                                        rendersInThisDirection = dynamicShadowRenderer.renderersInDirections[NeighbouringFaces[i][i3]];
                                        rendererInThisDirectionLen = rendersInThisDirection.Count;
                                        for (int i2 = 0; i2 < rendererInThisDirectionLen; i2++)
                                        {
                                            MeshFilter meshFilter = rendersInThisDirection[i2];
                                            if (meshFilter == null)
                                            {
                                                rendersInThisDirection.RemoveAt(i2);
                                                i2--;
                                                rendererInThisDirectionLen--;
                                                continue;
                                            }
                                            Mesh mesh = meshFilter.sharedMesh;
                                            if (mesh)
                                            {
                                                dynamicShadowsCBuffer.DrawMesh(mesh, meshFilter.transform.localToWorldMatrix, dynDepthMat);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        Graphics.ExecuteCommandBuffer(dynamicShadowsCBuffer);
                    }
                }

                // Restores the render target and GL state saved before the face loop.
                RenderTexture.active = previousRT;
                GL.PopMatrix();
                GL.End();
                UpdateLightSettings();
            }
            // Lets the dynamic renderer clear its pending state after it has been drawn.
            if (dynamicAnyForce)
            {
                dynamicShadowRenderer.PostShadowRender();
            }

        }
        IsRenderingDynamicShadowMap = false;
        IsRenderingShadowMap = false;
    }

    /// <summary>
    /// Configures a camera for the dynamic map on this object. Its mask is dynamicRenderMask plus
    /// layer 4 (1 &lt;&lt; 4 = 16), with the depth-combine shader replacing every object's shader.
    /// </summary>
    private Camera SetupDynamicShadowCamera () {
        Shader dynDepthShader = Shader.Find ("Hidden/AdvancedPointLightDepthCombine");
        Camera dynDepthCamera = GetComponent<Camera> ();
        if (!dynDepthCamera) {
            dynDepthCamera = gameObject.AddComponent<Camera> ();
        }
        dynDepthCamera.farClipPlane = m_Range;
        dynDepthCamera.nearClipPlane = ShadowNearClip;
        dynDepthCamera.clearFlags = CameraClearFlags.Skybox;
        dynDepthCamera.backgroundColor = new Color (1, 1, 1, 1);
        dynDepthCamera.SetReplacementShader (dynDepthShader, string.Empty);

        dynDepthCamera.hdr = true;
        dynDepthCamera.renderingPath = RenderingPath.VertexLit;
        dynDepthCamera.useOcclusionCulling = false;
        dynDepthCamera.enabled = false;
        dynDepthCamera.cullingMask = (int)dynamicRenderMask | (1<<4);
        return dynDepthCamera;
    }


    /// <summary>
    /// Draws the light's visible size and its full range as wire spheres in world space.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = m_Color;
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.DrawWireSphere(transform.position, m_Size);
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.DrawWireSphere(transform.position, m_Range);
    }
}
