// Stand-in for Unity's Post-processing Stack v1 (UnityEngine.PostProcessing) and its Utilities controller
// (UnityEngine.PostProcessing.Utilities): plain components and settings that keep the values the game sets; nothing is drawn.
using UnityEngine;

namespace UnityEngine.PostProcessing
{
	// A set of post-processing settings (an asset); only its name is used.
	public class PostProcessingProfile : ScriptableObject
	{
	}

	// The camera component that renders a profile.
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	/// <summary>
	/// The stack's models also hold an enabled flag and settings; here only the nested types exist.
	/// </summary>
	public class AntialiasingModel
	{
		public enum Method
		{
			Fxaa,
			Taa,
		}

		public struct Settings
		{
			public Method method;
		}
	}

	public class MotionBlurModel
	{
		public struct Settings
		{
			public float shutterAngle;
			public int sampleCount;
		}
	}
}

namespace UnityEngine.PostProcessing.Utilities
{
	// Switches single effects of the camera's profile on and off from script; keeps the flags and settings.
	public class PostProcessingController : MonoBehaviour
	{
		public bool controlAntialiasing;
		public bool enableAntialiasing;
		public AntialiasingModel.Settings antialiasing;

		public bool controlMotionBlur;
		public bool enableMotionBlur;
		public MotionBlurModel.Settings motionBlur;

		public bool controlVignette;
		public bool enableVignette;

		public bool controlChromaticAberration;
		public bool enableChromaticAberration;

		public bool controlBloom;
		public bool enableBloom;

		public bool controlGrain;
		public bool enableGrain;

		public bool enableScreenSpaceReflection;
	}
}
