/*
 * Renders shadow depth maps for a spotlight and keeps its derived lighting values current for
 * AdvancedLightRenderer. A baked map is drawn once through a temporary camera with a replacement
 * shader over staticRenderMask. A dynamic map is drawn through a command buffer: a sphere using
 * the copy-static-depth material, then the listed and tracked meshes using the depth-combine
 * material. The dynamic pass binds shadowRT, so the baked map must be rendered first, as
 * RenderBothShadowMaps and OnEnable do. LateUpdate compares settings and transform with stored
 * snapshots, and only on a difference recomputes values and sets AdvancedLightRenderer.Modified. A
 * coroutine repeats the dynamic render, and static flags tell other code when a shadow render is
 * in progress.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class AdvancedSpotlight : MonoBehaviour
{
    /// <summary>
    /// Global shader property names, set just before each shadow render so the replacement and
    /// depth shaders read this light's position, range and bias.
    /// </summary>
    private const string ShaderParam_CustomLightPositionRange = "_CustomLightPositionRange";
    private const string ShaderParam_CustomLightShadowBias = "_CustomLightShadowBias";
    private const string ShaderParam_AdvLightBakedShadowMap = "_AdvLightBakedShadowMap";

    private const string ShadowMapLocation = "Resources/AdvancedLighting/ShadowMaps/";
    /// <summary>
    /// Near plane shared by the baked camera and by projectionMatrix, so both maps use the same
    /// depth range start.
    /// </summary>
    public const float ShadowNearClip = 0.01f;

    /// <summary>
    /// When above zero, SetupProbeLight keeps an extra point Light on this object whose
    /// bounceIntensity equals this value; at zero or below that light is removed or disabled.
    /// </summary>
    [Range(0.0f, 50.0f)]
    public float lightProbeContribution = 0;

    /// <summary>
    /// m_Color times m_Intensity per channel, converted from gamma to linear with alpha 1, e.g. r 1
    /// and intensity 0.5 give about 0.214. Recomputed in OnEnable and SetVariables.
    /// </summary>
    [System.NonSerialized]
    public Color colorLinear;

    /// <summary>
    /// Culling mask of the temporary camera in RenderShadowMap; only these layers reach the baked
    /// map.
    /// </summary>
    public LayerMask staticRenderMask;

    /// <summary>
    /// Baked single-channel float depth target, created lazily at bakedShadowMapSize and destroyed
    /// on disable or destroy.
    /// </summary>
    public RenderTexture shadowRT;

    public bool useDynamicShadowMap = false;
    public LayerMask dynamicRenderMask;
    public RenderTexture dynamicShadowRT;

    /// <summary>
    /// Seconds between coroutine renders of the dynamic map; zero or less renders every frame. Any
    /// nonzero value also adds a random 0–2 second start delay.
    /// </summary>
    public float dynamicShadowUpdateFrequency = 0.0f;

    public bool cycleDynamicFaceRendering = false;

    /// <summary>
    /// Meshes drawn into the dynamic map on each dynamic render; their transforms are snapshotted
    /// so unchanged ones can skip the redraw.
    /// </summary>
    public Renderer[] drawSpecificRenderers;
    /// <summary>
    /// Seven floats per renderer: position x, y, z then rotation x, y, z, w, so renderer 2 uses
    /// indices 14 to 20.
    /// </summary>
    private float[] drawSpecificRenderersPosRot;

    /// <summary>
    /// World-to-camera matrix of the baked camera, captured right after it renders.
    /// </summary>
    public Matrix4x4 worldToShadowMatrix = new Matrix4x4();

    /// <summary>
    /// Set by other code; its first direction list supplies extra meshes for the dynamic map when
    /// renderer-based shadows are allowed.
    /// </summary>
    [System.NonSerialized]
    public AdvancedLightDynamicRenderer dynamicShadowRenderer = null;
    Coroutine dynamicShadowRoutine;

    /// <summary>
    /// Quality gates shared by all spotlights and read in RenderDynamicShadowMap.
    /// </summary>
    public static bool QualityAllowDynamicShadows = true;
    public static bool QualityAllowDynamicSpecificShadows = true;
    public static bool QualityAllowDynamicRenderersShadows = false;
    public static bool QualityPerformChangeChecksOnSpecifics = true;

    /// <summary>
    /// Set to true only for the duration of a shadow render, so code running inside that render can
    /// tell which map is being drawn.
    /// </summary>
    public static bool IsRenderingShadowMap = false;
    public static bool IsRenderingDynamicShadowMap = false;
    public static bool IsRenderingBakedShadowMap = false;

    public Color m_Color = Color.white;
    public float m_Intensity = 1.0f;
    public float m_Range = 10.0f;
    public float m_Angle = 30.0f;

    public bool renderLightObject = true;

    /// <summary>
    /// Snapshots of the last values applied by SetVariables; LateUpdate compares against them to
    /// detect changes.
    /// </summary>
    private Vector3 positionPrev = new Vector3();
    private Quaternion rotationPrev = new Quaternion();

    Color m_ColorPrev = Color.white;
    float m_IntensityPrev = 1.0f;
    float m_RangePrev = 10.0f;
    float m_AnglePrev = 0.5f;
    float m_ShadowStrengthPrev = 1.0f;

    [Range(-1.0f, 2.0f)]
    public float specularStrength = 1.0f;
    float specularStrengthPrev = 1.0f;

    bool renderLightObjectPrev = true;

    /// <summary>
    /// Cached from m_Range in OnEnable and SetVariables, e.g. range 10 gives 0.1, 100, 0.01 and 20.
    /// A zero range makes the inverses infinite.
    /// </summary>
    [System.NonSerialized]
    public float rangeInv = 1f / 10f;
    [System.NonSerialized]
    public float rangeSqr = 10f * 10f;
    [System.NonSerialized]
    public float rangeSqrInv = 1f / (10f * 10f);

    [System.NonSerialized]
    public float rangeDouble = 10f * 2f;

    public bool useBakedShadowMap = true;

    /// <summary>
    /// Each value is the pixel width and height of a square shadow texture; the code casts it to
    /// int for allocation.
    /// </summary>
    public enum ShadowTextureSize
    {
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

    public ShadowTextureSize bakedShadowMapSize = ShadowTextureSize.Map512x512;

    public ShadowTextureSize dynamicShadowMapSize = ShadowTextureSize.Map512x512;

    /// <summary>
    /// When set, OnEnable starts the UpdateDynamicShadowMap coroutine.
    /// </summary>
    public bool autoRenderDynamicShadows = true;

    /// <summary>
    /// When set, OnEnable renders the maps straight away, but only if useBakedShadowMap is also
    /// set.
    /// </summary>
    public bool renderShadowsOnStartup = true;

    public float m_ShadowStrength = 1.0f;

    public float shadowBias = 0.05f;

    private Vector3 vec3Cache = new Vector3();
    private Vector4 vec43Cache = new Vector4();

    /// <summary>
    /// While true, LateUpdate skips change detection, so edits do not reach the cached values until
    /// it is cleared.
    /// </summary>
    public bool Culled
    {
        get { return culled; }
        set
        {
            culled = value;
        }
    }

    private bool culled = false;

    /// <summary>
    /// Created only in OnEnable, and only if useDynamicShadowMap is set at that moment.
    /// </summary>
    private Material dynDepthMat;
    private Material copyStaticDepthMat;
    /// <summary>
    /// Reused for each dynamic render; cleared before new draws are recorded.
    /// </summary>
    private UnityEngine.Rendering.CommandBuffer dynamicShadowsCBuffer;

    /// <summary>
    /// Starting value only; OnEnable and SetVariables rebuild it from m_Angle and m_Range. The
    /// dynamic pass loads it through GL.
    /// </summary>
    Matrix4x4 projectionMatrix = Matrix4x4.Perspective(90.0f, 1.0f, ShadowNearClip, 30.0f);

    /// <summary>
    /// Negates Z so the light's transform, which looks down +Z, maps into a view space looking down
    /// -Z as camera matrices expect.
    /// </summary>
    private static Matrix4x4 ViewCorrectionMatrix = Matrix4x4.TRS(default(Vector3), Quaternion.identity, new Vector3(1f, 1f, -1f));
    private static Vector3 Vec3One = new Vector3(1, 1, 1);
    private static Quaternion QuaternionIdentity = Quaternion.identity;

    /// <summary>
    /// Registers the light, computes cached values and the projection, creates GPU resources,
    /// optionally renders the maps, then sets up the probe light and the update coroutine.
    /// </summary>
    public void OnEnable()
    {
        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.AddSpotlight(this);
        }

        // Resets the transform snapshots, so the first dynamic render treats every listed renderer
        // as moved.
        ConfigureSpecificRenderers();

        colorLinear = GetLinearColor();

        rangeInv = 1f / m_Range;
        rangeSqr = m_Range * m_Range;
        rangeSqrInv = 1f / rangeSqr;
        rangeDouble = m_Range * 2f;

        projectionMatrix = Matrix4x4.Perspective(m_Angle, 1.0f, ShadowNearClip, m_Range);

        dynamicShadowsCBuffer = new UnityEngine.Rendering.CommandBuffer();

        if (useDynamicShadowMap)
        {
            dynDepthMat = new Material(Shader.Find("Hidden/AdvancedSpotlightDepthCombine"));
            copyStaticDepthMat = new Material(Shader.Find("Hidden/AdvancedSpotlightCopyStaticDepth"));
            copyStaticDepthMat.hideFlags = HideFlags.HideAndDontSave;
        }

        // Baked before dynamic, since the dynamic pass binds shadowRT; RenderDynamicShadowMap
        // returns early on its own if dynamic maps are off.
        if (renderShadowsOnStartup)
        {
            if(useBakedShadowMap)
            {
                RenderShadowMap();
                RenderDynamicShadowMap();
            }
        }

        // Passing true allows an unused probe light to be destroyed rather than just disabled.
        SetupProbeLight(true);

        if (autoRenderDynamicShadows)
        {
            dynamicShadowRoutine = StartCoroutine(UpdateDynamicShadowMap());
        }
    }

    /// <summary>
    /// Unregisters, then releases the materials and render textures; the textures are rebuilt
    /// lazily on the next render. Stopping the coroutine ends periodic dynamic renders.
    /// </summary>
    public void OnDisable()
    {
        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.RemoveSpotlight(this);
        }

        if (dynDepthMat != null)
        {
            DestroyImmediate(dynDepthMat);
        }

        if (copyStaticDepthMat != null)
        {
            DestroyImmediate(copyStaticDepthMat);
        }

        if (shadowRT != null)
        {
            DestroyImmediate(shadowRT);
        }
        shadowRT = null;

        if (dynamicShadowRT != null)
        {
            DestroyImmediate(dynamicShadowRT);
        }
        dynamicShadowRT = null;

        if (dynamicShadowRoutine != null) StopCoroutine(dynamicShadowRoutine);
    }

    /// <summary>
    /// Repeats the releases of OnDisable; the null checks let it run after OnDisable has already
    /// freed them.
    /// </summary>
    public void OnDestroy()
    {
        if (dynDepthMat != null)
        {
            DestroyImmediate(dynDepthMat);
        }

        if (copyStaticDepthMat != null)
        {
            DestroyImmediate(copyStaticDepthMat);
        }

        if (shadowRT != null)
        {
            DestroyImmediate(shadowRT);
        }
        shadowRT = null;

        if (dynamicShadowRT != null)
        {
            DestroyImmediate(dynamicShadowRT);
        }
        dynamicShadowRT = null;
    }

    /// <summary>
    /// Runs on inspector edits: registers the light, flags the renderer as modified and updates the
    /// probe light. Passing false means a probe light no longer needed is only disabled.
    /// </summary>
    void OnValidate()
    {
        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.AddSpotlight(this);
        }

        UpdateLightSettings();

        SetupProbeLight(false);
    }

    /// <summary>
    /// A null or empty list clears the snapshot array. Otherwise it is reallocated only when its
    /// length is not 7 per renderer, and every slot is filled with fixed values. A renderer then
    /// reads as changed unless its transform matches those values exactly.
    /// </summary>
    public void ConfigureSpecificRenderers()
    {
        if (drawSpecificRenderers == null || drawSpecificRenderers.Length == 0)
        {
            drawSpecificRenderersPosRot = null;
        }
        else
        {
            int length = drawSpecificRenderers.Length;

            int value = 7 * length;

            if (drawSpecificRenderersPosRot == null || drawSpecificRenderersPosRot.Length != value)
            {
                drawSpecificRenderersPosRot = new float[value];
            }

            for (int i = 0; i < length; i++)
            {
                int index = i * 7;

                drawSpecificRenderersPosRot[index] = -10000.012f;
                drawSpecificRenderersPosRot[index + 1] = -10500.012f;
                drawSpecificRenderersPosRot[index + 2] = -10600.012f;

                drawSpecificRenderersPosRot[index + 3] = -10500.012f;
                drawSpecificRenderersPosRot[index + 4] = -10400.012f;
                drawSpecificRenderersPosRot[index + 5] = -10300.012f;
                drawSpecificRenderersPosRot[index + 6] = -10200.012f;
            }
        }
    }

    /// <summary>
    /// Finds this light's probe Light among the object's Light components by intensity exactly 1
    /// and colour alpha 0. When contribution is positive it reuses or adds one and configures it.
    /// Otherwise it removes or disables the first match that is also ForceVertex.
    /// </summary>
    public void SetupProbeLight(bool canDestroy)
    {
        Light[] lights = GetComponents<Light>();

        int count = lights.Length;

        if (lightProbeContribution > 0)
        {
            Light probeLight = null;

            for (int i = 0; i < count; i++)
            {
                if (lights[i].intensity == 1.0f)
                {
                    if (lights[i].color.a == 0f)
                    {
                        probeLight = lights[i];
                        // Only the first matching light is reused; a match that is not ForceVertex
                        // is still taken and switched to ForceVertex below.
                        break;
                    }
                }
            }

            if (probeLight == null)
            {
                // No match found, so a new Light is added; the settings below give it the alpha-0,
                // intensity-1 signature this search looks for next time.
                probeLight = gameObject.AddComponent<Light>();
            }

            var spotlightColour = new Color(m_Color.r, m_Color.g, m_Color.b, 0f);

            probeLight.enabled = true;
            probeLight.renderMode = LightRenderMode.ForceVertex;
            probeLight.color = spotlightColour;
            probeLight.intensity = 1f;
            probeLight.bounceIntensity = lightProbeContribution;
            probeLight.range = m_Range;
            // A culling mask of 0 means the light affects no layer directly; its effect comes
            // through bounceIntensity.
            probeLight.cullingMask = 0;
            probeLight.type = LightType.Point;
        }
        else
        {
            // Negative values from code land here and are clamped to zero.
            lightProbeContribution = 0;

            for (int i = 0; i < count; i++)
            {
                if (lights[i].intensity == 1.0f)
                {
                    if (lights[i].color.a == 0f && lights[i].renderMode == LightRenderMode.ForceVertex)
                    {
                        if (canDestroy)
                        {
                            DestroyImmediate(lights[i]);
                        }
                        else
                        {
                            lights[i].enabled = false;
                        }
                        // Only the first matching light is handled, even if several match.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets a static flag shared by all lights.
    /// </summary>
    public void UpdateLightSettings()
    {
        AdvancedLightRenderer.Modified = true;
    }

    /// <summary>
    /// Exact float comparisons of each setting and transform component; any difference triggers
    /// SetVariables, which refreshes every snapshot at once.
    /// </summary>
    void LateUpdate()
    {
        if (!culled)
        {
            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;

            if (m_IntensityPrev != m_Intensity
                || m_RangePrev != m_Range
                || m_AnglePrev != m_Angle
                || m_ShadowStrengthPrev != m_ShadowStrength
                || renderLightObjectPrev != renderLightObject
                || specularStrengthPrev != specularStrength
                || positionPrev.x != pos.x
                || positionPrev.y != pos.y
                || positionPrev.z != pos.z
                || rotationPrev.x != rot.x
                || rotationPrev.y != rot.y
                || rotationPrev.z != rot.z
                || rotationPrev.w != rot.w
                || m_ColorPrev != m_Color)
            {
                SetVariables();
            }
        }
    }

    /// <summary>
    /// Loops while the component is active and enabled; OnDisable also stops it. Yielding null
    /// waits one frame.
    /// </summary>
    IEnumerator UpdateDynamicShadowMap()
    {
        if (dynamicShadowUpdateFrequency != 0.0f)
        {
            // Random delay so lights enabled together do not all render their dynamic maps on the
            // same frame.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 2.0f));
        }

        while (isActiveAndEnabled)
        {
            RenderDynamicShadowMap();
            yield return dynamicShadowUpdateFrequency > 0.0f ? new WaitForSeconds(dynamicShadowUpdateFrequency) : null;
        }
    }

    private Color GetLinearColor()
    {
        return new Color(Mathf.GammaToLinearSpace(m_Color.r * m_Intensity), Mathf.GammaToLinearSpace(m_Color.g * m_Intensity), Mathf.GammaToLinearSpace(m_Color.b * m_Intensity), 1.0f);
    }

    /// <summary>
    /// Copies the current values into the snapshots, recomputes colour, range-derived values and
    /// the projection, and flags the renderer as modified.
    /// </summary>
    private void SetVariables()
    {
        Vector3 pos = transform.position;
        Quaternion rot = transform.rotation;

        m_IntensityPrev = m_Intensity;
        // The frustum mesh is rebuilt only when the range changes, and only if AdvancedLight's
        // renderer-shadow quality flag and an enabled AdvancedLightDynamicRenderer are present.
        if(m_RangePrev != m_Range)
        {
            m_RangePrev = m_Range;
            if (AdvancedLight.QualityAllowDynamicRenderersShadows)
            {
                var dynamicRenderer = GetComponent<AdvancedLightDynamicRenderer>();
                if (dynamicRenderer != null && dynamicRenderer.enabled)
                {
                    dynamicRenderer.CreateFrustumMesh();
                }
            }
        }
        m_AnglePrev = m_Angle;
        m_ShadowStrengthPrev = m_ShadowStrength;
        renderLightObjectPrev = renderLightObject;
        specularStrengthPrev = specularStrength;
        positionPrev.Set(pos.x, pos.y, pos.z);
        rotationPrev.Set(rot.x, rot.y, rot.z, rot.w);
        m_ColorPrev = m_Color;

        colorLinear = GetLinearColor();

        rangeInv = 1f / m_Range;
        rangeSqr = m_Range * m_Range;
        rangeSqrInv = 1f / rangeSqr;
        rangeDouble = m_Range * 2f;

        projectionMatrix = Matrix4x4.Perspective(m_Angle, 1.0f, ShadowNearClip, m_Range);

        AdvancedLightRenderer.Modified = true;
    }

    /// <summary>
    /// Refreshes cached values, then destroys both textures so the renders below recreate them at
    /// the current sizes.
    /// </summary>
    public void ReInitialise()
    {
        SetVariables();

        if (shadowRT != null)
        {
            DestroyImmediate(shadowRT);
        }

        if (dynamicShadowRT != null)
        {
            DestroyImmediate(dynamicShadowRT);
        }

        shadowRT = null;
        dynamicShadowRT = null;
        RenderBothShadowMaps();
    }

    [ContextMenu("Render Shadowmaps")]
    public void RenderBothShadowMaps()
    {
        if (useBakedShadowMap)
        {
            RenderShadowMap();
        }

        if (useDynamicShadowMap)
        {
            RenderDynamicShadowMap();
        }
    }

    [ContextMenu("Render Baked Shadowmap")]
    public void RenderShadowMap()
    {
        Shader shadowShader = Shader.Find("Hidden/AdvancedPointLightDepth");

        int textureSize = (int)bakedShadowMapSize;

        if (shadowRT == null || shadowRT.width != textureSize)
        {
            if (shadowRT != null)
            {
                DestroyImmediate(shadowRT);
            }

            shadowRT = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.RFloat);
            shadowRT.isPowerOfTwo = true;
            shadowRT.filterMode = FilterMode.Point;
            shadowRT.useMipMap = false;
            shadowRT.generateMips = false;
            shadowRT.hideFlags = HideFlags.HideAndDontSave;
            shadowRT.depth = 16;
            shadowRT.wrapMode = TextureWrapMode.Clamp;
            shadowRT.Create();
        }

        Camera camera = this.GetComponent<Camera>();
        if(!camera)
        {
            camera = gameObject.AddComponent<Camera>();
        }


        camera.farClipPlane = m_Range;
        camera.nearClipPlane = ShadowNearClip;
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = new Color(0, 0, 0, 0);
        camera.SetReplacementShader(shadowShader, string.Empty);
        camera.hdr = true;
        camera.renderingPath = RenderingPath.VertexLit;
        camera.useOcclusionCulling = false;
        // Disabled so it renders only through the explicit Render call.
        camera.enabled = false;

        camera.cullingMask = staticRenderMask;
        camera.targetTexture = shadowRT;
        // Setup perspective camera for spotlight shadow
        camera.fieldOfView = m_Angle;
        camera.aspect = 1.0f;
        vec43Cache.x = transform.position.x;
        vec43Cache.y = transform.position.y;
        vec43Cache.z = transform.position.z;
        // W holds the inverse range for the shader, e.g. range 10 gives 0.1.
        vec43Cache.w = 1 / m_Range;
        Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
        Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);

        IsRenderingShadowMap = true;
        IsRenderingBakedShadowMap = true;
        camera.Render();
        worldToShadowMatrix = camera.worldToCameraMatrix;
        IsRenderingBakedShadowMap = false;
        IsRenderingShadowMap = false;

        if(camera)
        {
            DestroyImmediate(camera);
        }
        camera = null;

        UpdateLightSettings();
    }

    [ContextMenu("Render Dynamic Shadowmap")]
    public void RenderDynamicShadowMap()
    {
        if (!useDynamicShadowMap || !AdvancedSpotlight.QualityAllowDynamicShadows
            || (!AdvancedSpotlight.QualityAllowDynamicSpecificShadows && !AdvancedSpotlight.QualityAllowDynamicRenderersShadows))
        {
            return;
        }

        // With renderer-based shadows off, a non-null empty list leaves nothing to draw.
        if(!AdvancedSpotlight.QualityAllowDynamicRenderersShadows && drawSpecificRenderers != null && drawSpecificRenderers.Length == 0)
        {
            return;
        }

        int textureSize = (int)dynamicShadowMapSize;

        if (dynamicShadowRT == null || dynamicShadowRT.width != textureSize)
        {
            if (dynamicShadowRT != null)
            {
                DestroyImmediate(dynamicShadowRT);
            }

            dynamicShadowRT = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.RFloat);
            dynamicShadowRT.isPowerOfTwo = true;
            dynamicShadowRT.filterMode = FilterMode.Point;
            dynamicShadowRT.useMipMap = false;
            dynamicShadowRT.generateMips = false;
            dynamicShadowRT.hideFlags = HideFlags.HideAndDontSave;
            dynamicShadowRT.wrapMode = TextureWrapMode.Clamp;
            dynamicShadowRT.depth = 16;
            dynamicShadowRT.Create();
        }

        vec43Cache.x = transform.position.x;
        vec43Cache.y = transform.position.y;
        vec43Cache.z = transform.position.z;
        // Uses range plus 0.45, unlike the baked pass, e.g. range 10 gives 1/10.45, about 0.0957.
        vec43Cache.w = 1 / (m_Range + 0.45f);
        Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
        Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);
        // Binds the baked map for the dynamic shaders; it is null if the baked map was never
        // rendered.
        Shader.SetGlobalTexture(ShaderParam_AdvLightBakedShadowMap, shadowRT);

        IsRenderingShadowMap = true;
        IsRenderingDynamicShadowMap = true;

        bool hasRenderer = AdvancedSpotlight.QualityAllowDynamicRenderersShadows && dynamicShadowRenderer && dynamicShadowRenderer.enabled && dynamicShadowRenderer.RequiresRender();
        bool hasSpecifics = drawSpecificRenderers != null && drawSpecificRenderers.Length > 0;

        if (hasRenderer || hasSpecifics)
        {
            int specificLength = drawSpecificRenderers == null ? 0 : drawSpecificRenderers.Length;

            // A renderer that needs a render forces a redraw. Otherwise, with change checks on,
            // only a moved listed renderer triggers one, and with checks off every call redraws.
            bool doRender = hasRenderer;

            if (AdvancedSpotlight.QualityPerformChangeChecksOnSpecifics)
            {
                if (!doRender)
                {
                    // Resized and reset when the list length changed since the snapshot was built.
                    if (drawSpecificRenderersPosRot == null || drawSpecificRenderersPosRot.Length != specificLength * 7)
                    {
                        ConfigureSpecificRenderers();
                    }

                    for (int i = 0; i < specificLength; i++)
                    {
                        if (drawSpecificRenderers[i])
                        {
                            // Check position and rotation to see if it has changed
                            Transform trans = drawSpecificRenderers[i].transform;
                            Vector3 pos = trans.position;
                            Quaternion rot = trans.rotation;

                            int index = i * 7;

                            // Exact comparison with the stored snapshot. On a change the new
                            // transform is stored; null entries are skipped and keep their old
                            // snapshot.
                            if (drawSpecificRenderersPosRot[index] != pos.x
                            || drawSpecificRenderersPosRot[index + 1] != pos.y
                            || drawSpecificRenderersPosRot[index + 2] != pos.z
                            || drawSpecificRenderersPosRot[index + 3] != rot.x
                            || drawSpecificRenderersPosRot[index + 4] != rot.y
                            || drawSpecificRenderersPosRot[index + 5] != rot.z
                            || drawSpecificRenderersPosRot[index + 6] != rot.w)
                            {
                                doRender = true;

                                drawSpecificRenderersPosRot[index] = pos.x;
                                drawSpecificRenderersPosRot[index + 1] = pos.y;
                                drawSpecificRenderersPosRot[index + 2] = pos.z;
                                drawSpecificRenderersPosRot[index + 3] = rot.x;
                                drawSpecificRenderersPosRot[index + 4] = rot.y;
                                drawSpecificRenderersPosRot[index + 5] = rot.z;
                                drawSpecificRenderersPosRot[index + 6] = rot.w;
                            }
                        }
                    }
                }
                else
                {
                    doRender = true;
                }
            }
            else
            {
                doRender = true;
            }

            if (doRender)
            {
                if (dynamicShadowsCBuffer == null)
                {
                    dynamicShadowsCBuffer = new UnityEngine.Rendering.CommandBuffer();
                }

                Mesh lightMesh = AdvancedLightRenderer.GlobalSphereMesh;

                // The active render target is saved here and restored after the command buffer
                // runs.
                RenderTexture prevRT = RenderTexture.active;

                GL.PushMatrix();

                // Adjusts the projection to the graphics API's conventions for rendering into a
                // texture.
                Matrix4x4 proj = GL.GetGPUProjectionMatrix(projectionMatrix, true);
                GL.LoadProjectionMatrix(proj);

                if (hasRenderer || hasSpecifics)
                {
                    dynamicShadowsCBuffer.Clear();

                    Graphics.SetRenderTarget(dynamicShadowRT);

                    // Clears depth only; the colour contents are left for the draws that follow.
                    GL.Clear(true, false, Color.black);

                    // Inverse of the light's position and rotation at unit scale, a world-to-light
                    // matrix, then Z-flipped by ViewCorrectionMatrix.
                    Matrix4x4 camMat = Matrix4x4.TRS(transform.position, transform.rotation, Vec3One).inverse;

                    Matrix4x4 final = ViewCorrectionMatrix * camMat;

                    GL.modelview = final;

                    if (lightMesh)
                    {
                        // The sphere is centred on the light and scaled to 1.9 times the range on
                        // each axis, e.g. range 10 gives 19 units. It is recorded before any mesh
                        // draw.
                        vec3Cache.x = m_Range * 1.9f;
                        vec3Cache.y = vec3Cache.x;
                        vec3Cache.z = vec3Cache.x;
                        dynamicShadowsCBuffer.DrawMesh(lightMesh, Matrix4x4.TRS(transform.position, QuaternionIdentity, vec3Cache), copyStaticDepthMat);
                    }
                    
                    // Listed meshes are drawn only if this quality flag is on, even when
                    // hasSpecifics caused the redraw.
                    if (AdvancedSpotlight.QualityAllowDynamicSpecificShadows)
                    {
                        for (int i = 0; i < specificLength; i++)
                        {
                            if (drawSpecificRenderers[i])
                            {
                                MeshFilter meshFilter = drawSpecificRenderers[i].GetComponent<MeshFilter>();

                                if (meshFilter)
                                {
                                    Mesh renderMesh = meshFilter.sharedMesh;

                                    if (renderMesh)
                                    {
                                        dynamicShadowsCBuffer.DrawMesh(renderMesh, drawSpecificRenderers[i].transform.localToWorldMatrix, dynDepthMat);
                                    }
                                }
                            }
                        }
                    }

                    if (hasRenderer)
                    {
                        // Null entries are removed from the shared list in place; i and size are
                        // stepped back so no entry is skipped.
                        List<MeshFilter> renderersInSpotLight = dynamicShadowRenderer.renderersInDirections[0];

                        for (int i = 0, size = renderersInSpotLight.Count; i < size; i++)
                        {
                            MeshFilter renderer = renderersInSpotLight[i];

                            if (renderer == null)
                            {
                                renderersInSpotLight.RemoveAt(i);
                                i--;
                                size--;
                                continue;
                            }

                            Mesh renderMesh = renderer.sharedMesh;

                            if (renderMesh)
                            {
                                dynamicShadowsCBuffer.DrawMesh(renderMesh, renderer.transform.localToWorldMatrix, dynDepthMat);
                            }
                        }
                    }
                    Graphics.ExecuteCommandBuffer(dynamicShadowsCBuffer);
                }

                RenderTexture.active = prevRT;

                GL.PopMatrix();

                UpdateLightSettings();
            }
            // Called after every redraw that included renderer-based meshes, since hasRenderer
            // always forces doRender.
            if (hasRenderer)
            {
                dynamicShadowRenderer.PostShadowRender();
            }
        }

        // Reset here, on both the drawn and the skipped path; the early returns above never set
        // them.
        IsRenderingDynamicShadowMap = false;
        IsRenderingShadowMap = false;
    }

    /// <summary>
    /// Takes over or adds a Camera configured for the dynamic map: depth-combine replacement
    /// shader, dynamicRenderMask ORed with 16, and dynamicShadowRT as target. It returns the camera
    /// without rendering it.
    /// </summary>
    private Camera SetupDynamicShadowCamera()
    {
        Shader sdwShader = Shader.Find("Hidden/AdvancedSpotlightDepthCombine");

        Camera camera = this.GetComponent<Camera>();
        if (!camera)
        {
            camera = gameObject.AddComponent<Camera>();
        }

        camera.farClipPlane = m_Range;
        camera.nearClipPlane = ShadowNearClip;
        camera.clearFlags = CameraClearFlags.Skybox;
        camera.backgroundColor = new Color(1, 1, 1, 1);
        camera.SetReplacementShader(sdwShader, string.Empty);
        camera.hdr = true;
        camera.renderingPath = RenderingPath.VertexLit;
        camera.useOcclusionCulling = false;
        camera.enabled = false;

        camera.cullingMask = dynamicRenderMask | 16;
        camera.targetTexture = dynamicShadowRT;

        return camera;
    }
}
