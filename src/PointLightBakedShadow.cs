/*
 * Bakes a depth cubemap for a point light and stores it as the light's cookie. RenderShadowMap
 * runs from the context menu: it configures a disabled camera on the same GameObject with a depth
 * replacement shader and renders all six faces. It then destroys that camera and any temporary
 * render target. The floating-point path renders into a temporary float cube render texture and
 * copies each face through a Texture2D into an RGBAHalf Cubemap, while the other path renders
 * straight into an ARGB32 Cubemap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Light))]
public class PointLightBakedShadow : MonoBehaviour {

    /// <summary>
    /// Set true only around the RenderToCubemap call, so other code can tell that a shadow map
    /// render is in progress.
    /// </summary>
    public static bool CreatingShadowMaps = false;

    private const string ShadowMapLocation = "Assets/_PaintTheTownRed/ShadowMaps/";

    /// <summary>
    /// Each value equals the cubemap edge length in pixels, so casting to int gives the texture
    /// size, e.g. Map512x512 gives 512.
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

    public ShadowTextureSize bakedShadowMapSize = ShadowTextureSize.Map512x512;
    private RenderTexture staticCubemapTexture;
    public LayerMask staticRenderMask;
    private Shader depthShader;
    private Camera shadowCamera;

    public bool useFloatingPoint;

    private Light thisLight;

    public string shadowMapAssetName;

    void OnEnable() {
        thisLight = GetComponent<Light>();

        //We have to use shadows other wise point lights don't get exposed to it and the cookie won't work
        //so set to normal shadows and disable next frame
        if(thisLight.shadows == LightShadows.None) {
            thisLight.shadows = LightShadows.Hard;
            // The coroutine waits one frame with yield return null, then sets shadows back to
            // None.
            StartCoroutine(DisableShadowsAfterFrame());
        }
    }

    IEnumerator DisableShadowsAfterFrame() {
        yield return null;
        thisLight.shadows = LightShadows.None;
    }

    [ContextMenu("Render Shadowmap")]
    public void RenderShadowMap() {
        depthShader = Shader.Find("Hidden/AdvancedPointLightDepth");

        int textureSize = (int) bakedShadowMapSize;

        if(useFloatingPoint) {
            staticCubemapTexture = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.ARGBFloat) {
                dimension = UnityEngine.Rendering.TextureDimension.Cube,
                isPowerOfTwo = true,
                filterMode = FilterMode.Point,
                useMipMap = false,
                generateMips = false,
                hideFlags = HideFlags.HideAndDontSave,
            };
        }


        Cubemap constantCubemapTexture = GetComponent<Light>().cookie as Cubemap;

        // The existing cookie is kept only when it is a Cubemap of matching width and a format
        // fitting the mode. For example, a 512 ARGB32 cookie is replaced by a new RGBAHalf one
        // once useFloatingPoint is set, and any cookie whose width differs from textureSize is
        // replaced.
        if(!constantCubemapTexture || (constantCubemapTexture.format == TextureFormat.ARGB32 && useFloatingPoint) ||
            (constantCubemapTexture.format == TextureFormat.RGBAHalf && !useFloatingPoint) || constantCubemapTexture.width != textureSize) {
            if(useFloatingPoint) {
                constantCubemapTexture = new Cubemap(textureSize, TextureFormat.RGBAHalf, false);
            } else {
                constantCubemapTexture = new Cubemap(textureSize, TextureFormat.ARGB32, false);
            }

            constantCubemapTexture.filterMode = FilterMode.Point;
        }

        //Add shadow camera if we don't already have one
        shadowCamera = GetComponent<Camera>();
        if(!shadowCamera) {
            shadowCamera = gameObject.AddComponent<Camera>();
        }

        // The far plane equals the light range, so anything beyond it keeps the white clear
        // colour. The camera stays disabled so it renders only on the explicit RenderToCubemap
        // call.
        shadowCamera.farClipPlane = GetComponent<Light>().range;
        shadowCamera.nearClipPlane = 0.01f;
        shadowCamera.clearFlags = CameraClearFlags.SolidColor;
        shadowCamera.backgroundColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        shadowCamera.SetReplacementShader(depthShader, string.Empty);
        shadowCamera.hdr = true;
        shadowCamera.depthTextureMode = DepthTextureMode.Depth;
        shadowCamera.renderingPath = RenderingPath.VertexLit;
        shadowCamera.enabled = false;
        CreatingShadowMaps = true;
        shadowCamera.cullingMask = staticRenderMask;
        // The depth shader gets the light position in xyz and 1/range in w, e.g. range 10 gives w
        // = 0.1.
        Shader.SetGlobalVector("_CustomLightPositionRange", new Vector4(transform.position.x, transform.position.y, transform.position.z, 1.0f / GetComponent<Light>().range));



        if(useFloatingPoint) {
            // Face mask 63 has all six bits set, so every cube face renders in one call.
            shadowCamera.RenderToCubemap(staticCubemapTexture, 63);
        } else {
            shadowCamera.RenderToCubemap(constantCubemapTexture, 63);
        }
        CreatingShadowMaps = false;


        //Copy over rendertexture this is all to a texture2d FML
        if(useFloatingPoint) {
            Texture2D tmpTex2D = new Texture2D(textureSize, textureSize, TextureFormat.RGBAHalf, false);
            tmpTex2D.filterMode = FilterMode.Point;
            tmpTex2D.hideFlags = HideFlags.HideAndDontSave;

            // Each face becomes the active render target in turn, so ReadPixels copies that face
            // into tmpTex2D before it is written to the same Cubemap face. Apply then uploads all
            // six faces together.
            Graphics.SetRenderTarget(staticCubemapTexture, 0, CubemapFace.PositiveZ);
            tmpTex2D.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
            constantCubemapTexture.SetPixels(tmpTex2D.GetPixels(), CubemapFace.PositiveZ);

            Graphics.SetRenderTarget(staticCubemapTexture, 0, CubemapFace.NegativeZ);
            tmpTex2D.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
            constantCubemapTexture.SetPixels(tmpTex2D.GetPixels(), CubemapFace.NegativeZ);

            Graphics.SetRenderTarget(staticCubemapTexture, 0, CubemapFace.PositiveX);
            tmpTex2D.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
            constantCubemapTexture.SetPixels(tmpTex2D.GetPixels(), CubemapFace.PositiveX);

            Graphics.SetRenderTarget(staticCubemapTexture, 0, CubemapFace.NegativeX);
            tmpTex2D.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
            constantCubemapTexture.SetPixels(tmpTex2D.GetPixels(), CubemapFace.NegativeX);

            Graphics.SetRenderTarget(staticCubemapTexture, 0, CubemapFace.PositiveY);
            tmpTex2D.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
            constantCubemapTexture.SetPixels(tmpTex2D.GetPixels(), CubemapFace.PositiveY);

            Graphics.SetRenderTarget(staticCubemapTexture, 0, CubemapFace.NegativeY);
            tmpTex2D.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
            constantCubemapTexture.SetPixels(tmpTex2D.GetPixels(), CubemapFace.NegativeY);

            constantCubemapTexture.Apply();

            DestroyImmediate(tmpTex2D);

            RenderTexture.active = staticCubemapTexture;

            RenderTexture.active = null;
        }

        // Assigned on both paths; without floating point this is the Cubemap that was rendered
        // into directly.
        GetComponent<Light>().cookie = constantCubemapTexture;


        if(staticCubemapTexture) {
            DestroyImmediate(staticCubemapTexture);
        }

        // The camera is destroyed even when it was already on the GameObject before the bake.
        if(shadowCamera) {
            DestroyImmediate(shadowCamera);
        }
    }
}
