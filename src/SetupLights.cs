/*
 * Context-menu tool that sets up every Light and AdvancedLight in the open scene. For each
 * AdvancedLight it applies the chosen settings and finds colliders on the chosen layers within the
 * light's range. It marks the cube-map faces pointing towards them and hands their renderers to
 * the light for its dynamic shadow map. Lights without such renderers get no dynamic faces, and
 * their dynamic render texture is freed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetupLights : MonoBehaviour
{
    public bool setDynamicUpdateFrequency;
    public float dynamicUpdateFrequency = 0.02f;
    public bool setLightProbeContribution;
    public float lightProbeContribution = 1f;
    public bool setShadowBias;
    public float shadowBias = 0.054f;
    public LayerMask dynamicLayerMask;
    public LayerMask drawSpecificObjectLayerMask;

    /// <summary>
    /// Index i here is the face set by the bit 1 &lt;&lt; i in SetFacesForLight, so the order must
    /// not change.
    /// </summary>
    private static Vector3[] FaceDirections = new Vector3[]
    {
        Vector3.right,      // positive x
        Vector3.left,       // negative x
        Vector3.up,         // positive y
        Vector3.down,       // negative y
        Vector3.forward,    // positive z
        Vector3.back,       // negative z
    };

    void OnEnable()
    {

    }

    [ContextMenu("Do Setup")]
    void DoSetup()
    {
        Light[] lights = FindObjectsOfType<Light>();
        foreach (var light in lights)
        {
            // XOR toggles layer 4 in each culling mask, so each run of Do Setup flips it again.
            light.cullingMask ^= (1 << 4);
        }

        AdvancedLight[] advancedLights = FindObjectsOfType<AdvancedLight>();

        foreach(AdvancedLight advLight in advancedLights)
        {
            if(setDynamicUpdateFrequency)
            {
                advLight.dynamicShadowUpdateFrequency = dynamicUpdateFrequency;
            }

            if(setShadowBias)
            {
                advLight.shadowBias = shadowBias;
            }

            advLight.dynamicRenderMask = dynamicLayerMask;

            if(setLightProbeContribution)
            {
                advLight.lightProbeContribution = lightProbeContribution;
                advLight.SetupProbeLight(true);
            }

            SetFacesForLight(advLight);

            if(advLight.ShouldRenderStaticMap())
            {
                advLight.RenderShadowMap(false);
            }
        }
    }

    void SetFacesForLight(AdvancedLight advLight)
    {
        advLight.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;
        Collider[] colliders = Physics.OverlapSphere(advLight.transform.position, advLight.m_Range, drawSpecificObjectLayerMask);
        int numColliders = colliders.Length;

        if (numColliders == 0)
        {
            // Without nearby colliders the dynamic map stays on only if the light has an
            // AdvancedLightDynamicRenderer component.
            advLight.useDynamicShadowMap = advLight.GetComponent<AdvancedLightDynamicRenderer>() != null;
            advLight.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;

            if (advLight.dynamicShadowRT)
            {
                DestroyImmediate(advLight.dynamicShadowRT);
            }
            advLight.dynamicShadowRT = null;
        }
        else
        {
            List<Renderer> renderers = new List<Renderer>(24);

            // Get Faces
            // 6 Faces of Cubemap
            for (int i = 0; i < 6; i++)
            {
                Vector3 faceDirection;
                faceDirection = new Vector3();

                // Check all colliders with layer mask...
                for (int j = 0; j < numColliders; j++)
                {
                    Bounds bounds;
                    bounds = colliders[j].bounds;

                    // A face is marked when the collider's bounds centre lies strictly in its
                    // half-space; e.g. a centre straight above the light gives dot 1 with up and 0
                    // with right, so only bit 1 << 2 is set, while a diagonal centre sets several
                    // faces. A centre exactly at the light normalises to zero and marks none.
                    if (Vector3.Dot((bounds.center - advLight.transform.position).normalized, FaceDirections[i]) > 0f)
                    {
                        advLight.dynamicMapFaces |= (AdvancedLight.ShadowCubemapFace)(1 << i);

                        Renderer[] childRenderers = colliders[j].GetComponentsInChildren<Renderer>();
                        for(int k = 0, kC = childRenderers.Length; k < kC; k ++)
                        {
                            // Renderers shared by several colliders or faces are added only once.
                            if(!renderers.Contains(childRenderers[k]))
                            {
                                renderers.Add(childRenderers[k]);
                            }
                        }
                    }
                }
            }

            // Colliders with no renderers in their hierarchy end up the same as having no
            // colliders.
            if (renderers.Count == 0)
            {
                advLight.useDynamicShadowMap = advLight.GetComponent<AdvancedLightDynamicRenderer>() != null;
                advLight.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;

                if (advLight.dynamicShadowRT)
                {
                    DestroyImmediate(advLight.dynamicShadowRT);
                }
                advLight.dynamicShadowRT = null;
            }
            else
            {
                advLight.useDynamicShadowMap = true;
                advLight.drawSpecificRenderers = renderers.ToArray();
                advLight.ConfigureSpecificRenderers();
            }
        }
    }
}
