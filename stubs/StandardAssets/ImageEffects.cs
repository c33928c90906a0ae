// Stand-in for Unity Standard Assets' image effects (UnityStandardAssets.ImageEffects): plain components that keep
// the values the game sets; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	// Greyscale screen effect, switched on and off through enabled.
	public class Grayscale : MonoBehaviour
	{
	}

	// Texture laid over the screen (blood splats, black screen); keeps blend mode, intensity and texture.
	public class ScreenOverlay : MonoBehaviour
	{
		public enum OverlayBlendMode
		{
			AlphaBlend = 4,
		}

		public OverlayBlendMode blendMode = OverlayBlendMode.AlphaBlend;
		public float intensity = 1f;
		public Texture2D texture;
	}
}
