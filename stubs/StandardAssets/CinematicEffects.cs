// Stand-in for Unity's Cinematic Effects (UnityStandardAssets.CinematicEffects): plain components that keep their
// settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
	public interface IAntiAliasing
	{
	}

	// Subpixel morphological anti-aliasing settings.
	public class SMAA : IAntiAliasing
	{
		public struct TemporalSettings
		{
			public bool enabled;
		}

		public TemporalSettings temporal;
	}

	// Anti-aliasing component; its current method is SMAA.
	public class AntiAliasing : MonoBehaviour
	{
		private readonly SMAA smaa = new SMAA();

		public IAntiAliasing current
		{
			get { return smaa; }
		}
	}

	public class MotionBlur : MonoBehaviour
	{
		public struct Settings
		{
			public float shutterAngle;
			public int sampleCount;
		}

		public Settings settings = new Settings { shutterAngle = 270f, sampleCount = 10 };
	}

	public class ScreenSpaceReflection : MonoBehaviour
	{
	}
}
