/*
 * Renders the meshes of drawRenderers each frame into all six faces of a 512 float cube render
 * texture, using immediate-mode GL calls. A depth-combine material's pass is set before any
 * drawing. Each face's view comes from this object's position and a fixed per-face rotation. The
 * projection is a square 90-degree frustum, so each face covers exactly its sixth of the
 * surroundings.
 */
using UnityEngine;

public class TestDrawMesh : MonoBehaviour {

    /// <summary>
    /// Indexed in CubemapFace order: +X, -X, +Y, -Y, +Z, -Z.
    /// </summary>
    private static Quaternion[] FaceRotations = {
        Quaternion.LookRotation(Vector3.right, Vector3.up),
        Quaternion.LookRotation(Vector3.left, Vector3.down),
        Quaternion.LookRotation(Vector3.up, Vector3.back),
        Quaternion.LookRotation(Vector3.down, Vector3.forward),
        Quaternion.LookRotation(Vector3.forward, Vector3.up),
        Quaternion.LookRotation(Vector3.back, Vector3.down)
    };

    public Renderer[] drawRenderers;

    public RenderTexture dynamicShadowRT;

	void LateUpdate() {

        // Recreated when missing or not 512 wide, so a texture assigned with another size is
        // replaced.
        if(dynamicShadowRT == null || dynamicShadowRT.width != 512) {
            dynamicShadowRT = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGBFloat) {
                dimension = UnityEngine.Rendering.TextureDimension.Cube,
                isPowerOfTwo = true,
                filterMode = FilterMode.Bilinear,
                useMipMap = false,
                generateMips = false,
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp
            };
            dynamicShadowRT.Create();
        }

        Shader depthCombineShader = Shader.Find("Hidden/AdvancedPointLightDepthCombine");
        // A new material is made every frame and destroyed at the end of the same call.
        Material depthCombineMaterial = new Material(depthCombineShader);
        depthCombineMaterial.SetVector("_CustomLightPositionRange", new Vector4(transform.position.x, transform.position.y, transform.position.z, 1.0f / GetComponent<Camera>().farClipPlane));
        depthCombineMaterial.SetPass(0);

        Vector3 relativePos = transform.position;
        relativePos.x = -relativePos.x;
        relativePos.y = -relativePos.y;

        RenderTexture prevActive = RenderTexture.active;

        GL.PushMatrix();

        Matrix4x4 projMatrix = Matrix4x4.Perspective(90f, 1f, 0.01f, 100f);
        // Passing true for renderIntoTexture lets Unity adjust the matrix for rendering into a
        // texture on the current graphics API.
        Matrix4x4 gpuProjMatrix = GL.GetGPUProjectionMatrix(projMatrix, true);
        GL.LoadProjectionMatrix(gpuProjMatrix);

        for(int i = 0; i < 6; i++) {
            Graphics.SetRenderTarget(dynamicShadowRT, 0, (CubemapFace) i);

            GL.Clear(true, true, Color.black);

            Matrix4x4 worldToLight = Matrix4x4.TRS(transform.position, FaceRotations[i], Vector3.one);
            Matrix4x4 lightToWorld = worldToLight.inverse;

            Matrix4x4 worldToLight2 = Matrix4x4.TRS(relativePos, FaceRotations[i], Vector3.one);
            worldToLight2[0, 2] *= -1;
            worldToLight2[1, 2] *= -1;
            worldToLight2[2, 2] *= -1;
            // The inverse of the per-face TRS maps world space into face space. Scaling z by -1
            // matches GL view space, where the view looks down negative z.
            worldToLight2 = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * lightToWorld;

            GL.modelview = worldToLight2;

            for(int l = 0; l < drawRenderers.Length; l++) {
                Graphics.DrawMeshNow(drawRenderers[l].GetComponent<MeshFilter>().sharedMesh, drawRenderers[l].transform.localToWorldMatrix);
            }

        }

        if(depthCombineMaterial) {
            DestroyImmediate(depthCombineMaterial);
        }

        // Restores the previous render target and then the matrices pushed above.
        RenderTexture.active = prevActive;

        GL.PopMatrix();
    }
}
