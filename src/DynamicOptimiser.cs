using UnityEngine;

/// <summary>
/// Lowers the rendering load step by step while the frame rate stays too low, when the player leaves the
/// "dynamic optimisation" option on (GraphicsManager.UseDynamicOptimiser). It averages the real frame time over a
/// window; frames spent on known heavy one-off work (IgnoreFrame, e.g. a voxel object rebuilding) do not count.
/// Each level takes away more: shorter shadow distance, no dynamic shadow map redraws, then a short shadow distance.
/// Setting OptimisationLevel back to 0 (the option switched on again) restores everything.
/// </summary>
public class DynamicOptimiser : MonoBehaviour
{
	public const int MaxOptimisationLevel = 3;

	// The current level: 0 is full quality
	public static int OptimisationLevel = 0;

	// Set by code that knows this frame is slow for a one-off reason; the frame is not measured
	public static bool IgnoreFrame = false;

	// Below this average frame rate the next level is taken
	public float targetFrameRate = 50f;

	// Seconds of frames averaged before a decision, and the wait after a level is taken
	public float measureTime = 3f;
	public float settleTime = 5f;

	private float frameTimeSum;
	private int frameCount;
	private float measuredTime;
	private float settleTimer;
	private int appliedLevel = 0;

	// The values of level 0, taken when the first level is applied
	private bool defaultsTaken;
	private float defaultShadowDistance;
	private bool defaultPointDynamicShadows;
	private bool defaultSpotDynamicShadows;

	void OnEnable()
	{
		ResetMeasure();
		settleTimer = settleTime;
	}

	void OnDisable()
	{
		Apply(0);
	}

	void Update()
	{
		if (OptimisationLevel != appliedLevel)
		{
			// Changed from outside (the option was switched on again)
			Apply(OptimisationLevel);
			ResetMeasure();
			settleTimer = settleTime;
		}

		if (!GraphicsManager.UseDynamicOptimiser)
		{
			ResetMeasure();
			IgnoreFrame = false;
			return;
		}

		float dt = Time.unscaledDeltaTime;

		if (IgnoreFrame)
		{
			IgnoreFrame = false;
			return;
		}

		if (settleTimer > 0f)
		{
			settleTimer -= dt;
			return;
		}

		frameTimeSum += dt;
		frameCount++;
		measuredTime += dt;

		if (measuredTime >= measureTime && frameCount > 0)
		{
			float averageFrameRate = frameCount / frameTimeSum;
			if (averageFrameRate < targetFrameRate && OptimisationLevel < MaxOptimisationLevel)
			{
				OptimisationLevel++;
				Apply(OptimisationLevel);
				settleTimer = settleTime;
			}
			ResetMeasure();
		}
	}

	void ResetMeasure()
	{
		frameTimeSum = 0f;
		frameCount = 0;
		measuredTime = 0f;
	}

	void Apply(int level)
	{
		if (!defaultsTaken)
		{
			if (level == 0)
			{
				appliedLevel = 0;
				return;
			}
			defaultsTaken = true;
			defaultShadowDistance = QualitySettings.shadowDistance;
			defaultPointDynamicShadows = AdvancedLight.QualityAllowDynamicShadows;
			defaultSpotDynamicShadows = AdvancedSpotlight.QualityAllowDynamicShadows;
		}

		level = Mathf.Clamp(level, 0, MaxOptimisationLevel);

		// Level 1 and up: shadows drawn less far
		QualitySettings.shadowDistance = defaultShadowDistance * (level >= 3 ? 0.3f : (level >= 1 ? 0.6f : 1f));

		// Level 2 and up: the lights stop redrawing their dynamic shadow maps
		AdvancedLight.QualityAllowDynamicShadows = level >= 2 ? false : defaultPointDynamicShadows;
		AdvancedSpotlight.QualityAllowDynamicShadows = level >= 2 ? false : defaultSpotDynamicShadows;

		appliedLevel = level;
		OptimisationLevel = level;
	}
}
