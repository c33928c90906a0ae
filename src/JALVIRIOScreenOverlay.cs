using UnityEngine;

/// <summary>
/// Lays a texture over the camera's image, blended by intensity (0 shows only the camera, 1 the texture fully).
/// The game's own copy of the standard ScreenOverlay effect, taking any texture, so that a render texture (the
/// menu's second background camera) can be cross-faded over the first.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class JALVIRIOScreenOverlay : MonoBehaviour
{
	public enum OverlayBlendMode
	{
		Additive = 0,
		ScreenBlend = 1,
		Multiply = 2,
		Overlay = 3,
		AlphaBlend = 4
	}

	const string OverlayShaderName = "Hidden/BlendModesOverlay";

	public OverlayBlendMode blendMode = OverlayBlendMode.AlphaBlend;
	public float intensity = 1f;
	public Texture texture;
	public Shader overlayShader;

	private Material overlayMaterial;

	void OnDisable()
	{
		if (overlayMaterial != null)
		{
			DestroyImmediate(overlayMaterial);
		}
		overlayMaterial = null;
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		Graphics.Blit(source, destination);

		if (texture == null || intensity <= 0f)
		{
			return;
		}

		if (overlayMaterial == null)
		{
			if (overlayShader == null)
			{
				overlayShader = Shader.Find(OverlayShaderName);
			}
			if (overlayShader == null)
			{
				return;
			}
			overlayMaterial = new Material(overlayShader);
			overlayMaterial.hideFlags = HideFlags.DontSave;
		}

		overlayMaterial.SetFloat("_Intensity", intensity);
		overlayMaterial.SetTexture("_Overlay", texture);
		overlayMaterial.SetTexture("_MainTex", source);

		// Full-screen quad over the copied image, blended by the chosen mode
		RenderTexture.active = destination;
		GL.PushMatrix();
		GL.LoadOrtho();
		overlayMaterial.SetPass((int)blendMode);
		GL.Begin(GL.QUADS);
		GL.MultiTexCoord2(0, 0f, 0f);
		GL.Vertex3(0f, 0f, 0.1f);
		GL.MultiTexCoord2(0, 1f, 0f);
		GL.Vertex3(1f, 0f, 0.1f);
		GL.MultiTexCoord2(0, 1f, 1f);
		GL.Vertex3(1f, 1f, 0.1f);
		GL.MultiTexCoord2(0, 0f, 1f);
		GL.Vertex3(0f, 1f, 0.1f);
		GL.End();
		GL.PopMatrix();
	}
}
