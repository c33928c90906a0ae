// Stand-in for UnityEngine.Time (Unity is not here): deterministic; every frame lasts 1/60 s of real time, scaled by
// timeScale for game time. FixedUpdate steps of fixedDeltaTime follow game time; inside them time and deltaTime
// answer the fixed values, as in Unity. realtimeSinceStartup advances with the frames too.
using System;

namespace UnityEngine
{
	public static class Time
	{
		internal const double FrameStep = 1.0 / 60.0;
		static double s_time, s_unscaledTime, s_fixedTime;
		static float s_deltaTime, s_unscaledDeltaTime;
		static int s_frameCount;
		internal static bool s_inFixedStep;

		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
		public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
		public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
		public static float unscaledTime { get { return (float)s_unscaledTime; } }
		public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }
		public static int frameCount { get { return s_frameCount; } }
		internal static double Now { get { return s_time; } }


		internal static void BeginFrame()
		{
			s_frameCount++;
			s_unscaledDeltaTime = (float)FrameStep;
			s_deltaTime = (float)(FrameStep * timeScale);
			s_unscaledTime += FrameStep;
			s_time += FrameStep * timeScale;
		}

		// Moves fixed time one step if game time has reached it; false when fixed time has caught up.
		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || s_fixedTime + fixedDeltaTime > s_time + 1e-9)
				return false;
			s_fixedTime += fixedDeltaTime;
			return true;
		}

		internal static void Reset()
		{
			s_time = s_unscaledTime = s_fixedTime = 0.0;
			s_deltaTime = s_unscaledDeltaTime = 0f;
			s_frameCount = 0;
			s_inFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
