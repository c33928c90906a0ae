using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// The effects of the player's camera: shakes, the snaps of the view when the player is hit, the vignette blur
/// pulse, and the amounts of the power and hit effects (berserk, smite, enemy killed, shock, shockwave) that
/// drive the post-processing values. The motions are laid on top of whatever else moves the camera.
/// </summary>
public class CameraEffects : MonoBehaviour
{
	public static CameraEffects Instance;

	// Post-processing values with no effect running, and at the full amount of each effect
	public const float VignetteNormal = 0.1f;
	public const float VignetteRage = 1f;
	public const float VignetteSmite = 1f;
	public const float WhitePointNormal = 7f;
	public const float WhitePointShock = 1f;
	public const float ColourGradingEnemyKilledBlendMax = 0.2f;
	public const float ColourGradingShockBlendMax = 5f;
	public const float ChromaticAberrationShockwaveMax = 1f;

	// How far a hit throws the view (degrees) and how fast it springs back (per second)
	public float snapAngle = 4f;
	public float snapRecoverSpeed = 10f;

	[Header("Effect amounts (0-1)")]
	public float berserkAmount;
	public float smiteAmount;
	public float enemyKillAmount;
	public float shockAmount;
	public float shockwaveAmount;

	[Header("Resulting post-processing values")]
	public float vignetteIntensity = VignetteNormal;
	public float vignetteBlur;
	public float whitePoint = WhitePointNormal;
	public float colourGradingBlend;
	public float chromaticAberration;

	[Header("Global fog")]
	public bool globalFog;
	public bool globalFogHeight;
	public bool globalFogRadialDistance;
	public float globalFogHeightValue;

	// The profile the camera falls back to when the effects are reset
	public PostProcessingProfile defaultProfile;

	private PostProcessingBehaviour postProcessing;

	// Vignette blur pulse: starts at its values and fades out over its duration
	private float pulseVignette;
	private float pulseBlur;
	private float pulseDuration;
	private float pulseTime;

	// Shake: random offsets of the given size, fading out over the duration
	private float shakeX;
	private float shakeY;
	private float shakeDuration;
	private float shakeTime;

	// Snap: pitch (x) and yaw (y) in degrees, springing back to zero
	private Vector2 snap;

	// What was laid on the transform last frame, so that it can be taken off again
	private Vector3 appliedPositionOffset;
	private Quaternion appliedRotationOffset = Quaternion.identity;
	private Vector3 positionAfterApply;
	private Quaternion rotationAfterApply;
	private bool applied;

	private void Awake()
	{
		Instance = this;
		postProcessing = GetComponent<PostProcessingBehaviour>();
		if (postProcessing != null && defaultProfile == null)
		{
			defaultProfile = postProcessing.profile;
		}
	}

	private void OnEnable()
	{
		Instance = this;
	}

	private void OnDisable()
	{
		RemoveMotion();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	// STATIC API (the camera of the local player)

	public static void VignetteBlur(float vignette, float blur, float duration)
	{
		if (Instance != null)
		{
			Instance.pulseVignette = vignette;
			Instance.pulseBlur = blur;
			Instance.pulseDuration = Mathf.Max(duration, 0.0001f);
			Instance.pulseTime = Instance.pulseDuration;
			Instance.UpdateValues();
		}
	}

	public static void Shake(float amountX, float amountY, float duration)
	{
		if (Instance != null)
		{
			Instance.shakeX = Mathf.Max(Instance.shakeTime > 0f ? Instance.shakeX : 0f, amountX);
			Instance.shakeY = Mathf.Max(Instance.shakeTime > 0f ? Instance.shakeY : 0f, amountY);
			Instance.shakeDuration = Mathf.Max(duration, 0.0001f);
			Instance.shakeTime = Instance.shakeDuration;
		}
	}

	// Hit from the front: the view is thrown up and back
	public static void SnapBack()
	{
		if (Instance != null)
		{
			Instance.snap.x = -Instance.snapAngle;
		}
	}

	// Hit from the right: the view is thrown to the left
	public static void SnapLeft()
	{
		if (Instance != null)
		{
			Instance.snap.y = -Instance.snapAngle;
		}
	}

	// Hit from the left: the view is thrown to the right
	public static void SnapRight()
	{
		if (Instance != null)
		{
			Instance.snap.y = Instance.snapAngle;
		}
	}

	// Hit from behind: the view is thrown down and forward
	public static void SnapForward()
	{
		if (Instance != null)
		{
			Instance.snap.x = Instance.snapAngle;
		}
	}

	// INSTANCE API

	public void SetupGlobalFog(bool enable, bool heightFog, bool useRadialDistance, float height)
	{
		globalFog = enable;
		globalFogHeight = heightFog;
		globalFogRadialDistance = useRadialDistance;
		globalFogHeightValue = height;
	}

	public void SetDefaultProfile(PostProcessingProfile profile)
	{
		defaultProfile = profile;
	}

	public void SetEffectsToDefault()
	{
		berserkAmount = 0f;
		smiteAmount = 0f;
		enemyKillAmount = 0f;
		shockAmount = 0f;
		shockwaveAmount = 0f;
		if (postProcessing != null && defaultProfile != null)
		{
			postProcessing.profile = defaultProfile;
		}
		UpdateValues();
	}

	public void SetBerserkEffectAmount(float amount)
	{
		berserkAmount = Mathf.Clamp01(amount);
		UpdateValues();
	}

	public void SetSmiteEffectAmount(float amount)
	{
		smiteAmount = Mathf.Clamp01(amount);
		UpdateValues();
	}

	public void SetEnemyKillEffectAmount(float amount)
	{
		enemyKillAmount = Mathf.Clamp01(amount);
		UpdateValues();
	}

	public void SetShockEffectAmount(float amount)
	{
		shockAmount = Mathf.Clamp01(amount);
		UpdateValues();
	}

	public void SetShockwaveEffectAmount(float amount)
	{
		shockwaveAmount = Mathf.Clamp01(amount);
		UpdateValues();
	}

	private void UpdateValues()
	{
		float pulse = pulseTime > 0f ? pulseTime / pulseDuration : 0f;

		vignetteIntensity = Mathf.Max(
			Mathf.Lerp(VignetteNormal, VignetteRage, berserkAmount),
			Mathf.Lerp(VignetteNormal, VignetteSmite, smiteAmount),
			Mathf.Lerp(VignetteNormal, pulseVignette, pulse));
		vignetteBlur = pulseBlur * pulse;
		whitePoint = Mathf.Lerp(WhitePointNormal, WhitePointShock, shockAmount);
		colourGradingBlend = Mathf.Max(enemyKillAmount * ColourGradingEnemyKilledBlendMax, shockAmount * ColourGradingShockBlendMax);
		chromaticAberration = shockwaveAmount * ChromaticAberrationShockwaveMax;
	}

	private void LateUpdate()
	{
		// Effects run in real time, so that slow motion does not stretch them
		float dt = Time.unscaledDeltaTime;

		if (pulseTime > 0f)
		{
			pulseTime = Mathf.Max(0f, pulseTime - dt);
			UpdateValues();
		}

		Vector3 positionOffset = Vector3.zero;
		if (shakeTime > 0f)
		{
			shakeTime = Mathf.Max(0f, shakeTime - dt);
			float fade = shakeTime / shakeDuration;
			positionOffset = new Vector3(Random.Range(-shakeX, shakeX) * fade, Random.Range(-shakeY, shakeY) * fade, 0f);
		}

		snap = Vector2.Lerp(snap, Vector2.zero, Mathf.Clamp01(snapRecoverSpeed * dt));
		if (snap.sqrMagnitude < 0.0001f)
		{
			snap = Vector2.zero;
		}

		RemoveMotion();

		Quaternion rotationOffset = Quaternion.Euler(snap.x, snap.y, 0f);
		if (positionOffset != Vector3.zero || snap != Vector2.zero)
		{
			transform.localPosition = transform.localPosition + positionOffset;
			transform.localRotation = transform.localRotation * rotationOffset;
			appliedPositionOffset = positionOffset;
			appliedRotationOffset = rotationOffset;
			positionAfterApply = transform.localPosition;
			rotationAfterApply = transform.localRotation;
			applied = true;
		}
	}

	// Takes last frame's shake and snap off the camera, unless something else has placed the camera since
	private void RemoveMotion()
	{
		if (!applied)
		{
			return;
		}
		applied = false;
		if (transform.localPosition == positionAfterApply)
		{
			transform.localPosition = transform.localPosition - appliedPositionOffset;
		}
		if (transform.localRotation == rotationAfterApply)
		{
			transform.localRotation = transform.localRotation * Quaternion.Inverse(appliedRotationOffset);
		}
	}
}
