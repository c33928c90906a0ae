using System;
using System.Globalization;
using UnityEngine;

// The one place that sets Time.timeScale. SetTimeScale(target) sets it at once; SetTimeScale(target, blendSeconds) blends to
// it over unscaled time; DesiredTimeScale is a target that the scale eases toward. Blends and easing stand still while the
// game is paused. TimeSlowCallbacks fire when the scale drops below 1, TimeNormalCallbacks when it is back to 1 or more.
// Also keeps a smoothed frame rate for the FPS display. Update() is called once a frame by GameManager.
public static class TimeScaleManager
{
	// Easing speed toward DesiredTimeScale, in time scale per unscaled second.
	const float DesiredTimeScaleSpeed = 4f;
	const float FPSSmoothing = 0.05f;

	public static event Action TimeSlowCallbacks;
	public static event Action TimeNormalCallbacks;

	public static bool ShowFPS = false;

	static float desiredTimeScale = 1f;
	static float appliedTimeScale = 1f;
	static bool timeIsSlow = false;

	static bool blending = false;
	static float blendFrom = 1f;
	static float blendDuration = 0f;
	static float blendElapsed = 0f;

	static float smoothDeltaTime = 1f / 60f;
	static int shownFPS = -1;
	static string fpsString = string.Empty;

	public static float DesiredTimeScale
	{
		get { return desiredTimeScale; }
		set
		{
			SyncWithTime();
			if (blending && value == desiredTimeScale)
			{
				return;
			}
			blending = false;
			desiredTimeScale = Mathf.Max(0f, value);
		}
	}

	// Real time since the last frame, 0 while the game is paused.
	public static float UnscaledUnPausedDeltaTime
	{
		get { return GameManager.Paused ? 0f : Time.unscaledDeltaTime; }
	}

	public static string CurrentSmoothFPSString
	{
		get
		{
			int fps = smoothDeltaTime > 0f ? Mathf.RoundToInt(1f / smoothDeltaTime) : 0;
			if (fps != shownFPS)
			{
				shownFPS = fps;
				fpsString = fps.ToString(CultureInfo.InvariantCulture) + " FPS";
			}
			return fpsString;
		}
	}

	public static void SetTimeScale(float target)
	{
		blending = false;
		desiredTimeScale = Mathf.Max(0f, target);
		Apply(desiredTimeScale);
	}

	public static void SetTimeScale(float target, float blendSeconds)
	{
		if (blendSeconds <= 0f)
		{
			SetTimeScale(target);
			return;
		}
		SyncWithTime();
		desiredTimeScale = Mathf.Max(0f, target);
		blendFrom = appliedTimeScale;
		blendDuration = blendSeconds;
		blendElapsed = 0f;
		blending = true;
	}

	// Once a frame.
	public static void Update()
	{
		float unscaledDeltaTime = Time.unscaledDeltaTime;
		if (unscaledDeltaTime > 0f)
		{
			smoothDeltaTime += (unscaledDeltaTime - smoothDeltaTime) * FPSSmoothing;
		}

		SyncWithTime();

		float deltaTime = UnscaledUnPausedDeltaTime;
		if (blending)
		{
			blendElapsed += deltaTime;
			float t = Mathf.Clamp01(blendElapsed / blendDuration);
			Apply(Mathf.Lerp(blendFrom, desiredTimeScale, t));
			if (t >= 1f)
			{
				blending = false;
			}
		}
		else if (appliedTimeScale != desiredTimeScale)
		{
			Apply(Mathf.MoveTowards(appliedTimeScale, desiredTimeScale, deltaTime * DesiredTimeScaleSpeed));
		}
	}

	// "yyyy-MM-dd_HH-mm-ss_fff" of the local time for file names, else "yyyy-MM-dd HH:mm:ss".
	public static string GetTimeString(bool forFileName)
	{
		DateTime now = DateTime.Now;
		return now.ToString(forFileName ? "yyyy-MM-dd_HH-mm-ss_fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	// If the scale was changed from elsewhere (or the clock was reset), that scale is the one to start from.
	static void SyncWithTime()
	{
		if (Time.timeScale != appliedTimeScale)
		{
			blending = false;
			desiredTimeScale = Time.timeScale;
			Apply(Time.timeScale);
		}
	}

	static void Apply(float scale)
	{
		appliedTimeScale = scale;
		Time.timeScale = scale;

		bool slow = scale < 1f;
		if (slow != timeIsSlow)
		{
			timeIsSlow = slow;
			Action callbacks = slow ? TimeSlowCallbacks : TimeNormalCallbacks;
			if (callbacks != null)
			{
				callbacks();
			}
		}
	}
}
