/*
 * Runs three independent tweens: the base swings about its local Z axis, the child tilts about its
 * local X axis, and the light fades between random colours. Each tween advances a 0..1 factor by
 * deltaTime times its speed. On reaching 1, it starts a new segment from the reached value toward
 * a new random target at a new random speed.
 */
using UnityEngine;

public class DiscoSpotlight : MonoBehaviour
{
	const string EmissionColourString = "_EmissionColor";

	public Transform baseTransform;
	public Transform childTransform;

	[Header ("Movement")]
	public float horizontalRotationMin = -45.0f;
	public float horizontalRotationMax = 45.0f;

	public float verticalRotationMin = -30.0f;
	public float verticalRotationMax = 45.0f;

	public float minHorizontalChangeSpeed = 1.0f; // *speed 
	public float maxHorizontalChangeSpeed = 0.1f;

	public float minVerticalChangeSpeed = 1.0f; // *speed 
	public float maxVerticalChangeSpeed = 0.1f;

	public float bulbIntensity = 20.0f;
	public float minLightChangeSpeed = 1.0f; // *speed 
	public float maxLightChangeSpeed = 0.16f;

	[Header ("Lighting")]
	public Light spotlight;
	public Renderer bulbRenderer;

	Quaternion baseDefaultLocalRotatation;
	Quaternion childDefaultLocalRotatation;

	Quaternion previousHorizontalRotation;
	Quaternion newHorizontalRotation;
	/// <summary>
	/// Starting at 1 makes the first Update pick a target at once; previous and new are equal then,
	/// so the pose holds for that frame.
	/// </summary>
	float horizontalChangeT = 1.0f;
	float horizontalChangeSpeed = 1.0f;

	Quaternion previousVerticalRotation;
	Quaternion newVerticalRotation;
	float verticalChangeT = 1.0f;
	float verticalChangeSpeed = 1.0f;

	Color previousLightColour;
	Color newLightColour;
	float lightChangeT = 1.0f;
	float lightChangeSpeed = 1.0f;

	Material bulbMaterial;
	Material originalBulbMaterial;
	void OnEnable ()
	{
		baseDefaultLocalRotatation = baseTransform.localRotation;
		childDefaultLocalRotatation = childTransform.localRotation;

		previousHorizontalRotation = baseTransform.localRotation;
		newHorizontalRotation = baseTransform.localRotation;

		previousVerticalRotation = childTransform.localRotation;
		newVerticalRotation = childTransform.localRotation;

		previousLightColour = RandomLightColour ();
		newLightColour = previousLightColour;
		spotlight.color = previousLightColour;

		originalBulbMaterial = bulbRenderer.sharedMaterial;
		// A per-spotlight copy, so emission changes do not affect other renderers sharing the
		// original; OnDisable restores the original and destroys the copy.
		bulbMaterial = new Material (originalBulbMaterial);
		bulbRenderer.sharedMaterial = bulbMaterial;
		bulbMaterial.EnableKeyword ("_EMISSION");
	}

	void OnDisable ()
	{
		if (bulbMaterial) {
			if (bulbRenderer) {
				bulbRenderer.sharedMaterial = originalBulbMaterial;
			}
			DestroyImmediate (bulbMaterial);
		}
	}

	void Update ()
	{
		horizontalChangeT += Time.deltaTime * horizontalChangeSpeed;
		if (horizontalChangeT > 1) {
			horizontalChangeT = 1;
		}

		verticalChangeT += Time.deltaTime * verticalChangeSpeed;
		if (verticalChangeT > 1) {
			verticalChangeT = 1;
		}

		lightChangeT += Time.deltaTime * lightChangeSpeed;
		if (lightChangeT > 1) {
			lightChangeT = 1;
		}

		// Applied before retargeting, so the frame a segment ends shows its exact target, which
		// becomes the next segment's start.
		baseTransform.localRotation = Quaternion.Slerp (previousHorizontalRotation, newHorizontalRotation, horizontalChangeT);
		childTransform.localRotation = Quaternion.Slerp (previousVerticalRotation, newVerticalRotation, verticalChangeT);
		var t = Color.LerpUnclamped (previousLightColour, newLightColour, lightChangeT);
		spotlight.color = t;
		bulbMaterial.SetColor (EmissionColourString, t * bulbIntensity);

		if (horizontalChangeT == 1) {
			// With the defaults, speed falls between 0.1 and 1, so a swing lasts 1 to 10 seconds.
			horizontalChangeSpeed = Mathf.Lerp (minHorizontalChangeSpeed, maxHorizontalChangeSpeed, Random.value);
			horizontalChangeT = 0;
			previousHorizontalRotation = newHorizontalRotation;
			newHorizontalRotation = baseDefaultLocalRotatation * Quaternion.Euler (0, 0, Mathf.Lerp (horizontalRotationMin, horizontalRotationMax, Random.value));
		}

		if (verticalChangeT == 1) {
			verticalChangeSpeed = Mathf.Lerp (minVerticalChangeSpeed, maxVerticalChangeSpeed, Random.value);
			verticalChangeT = 0;
			previousVerticalRotation = newVerticalRotation;
			newVerticalRotation = childDefaultLocalRotatation * Quaternion.Euler (Mathf.Lerp (verticalRotationMin, verticalRotationMax, Random.value), 0, 0);
		}

		if (lightChangeT == 1){
			lightChangeSpeed = Mathf.Lerp(minLightChangeSpeed, maxLightChangeSpeed, Random.value);
			lightChangeT = 0;
			previousLightColour = newLightColour;
			newLightColour = RandomLightColour();
		}
	}

	static Vector3 vector3Cache = new Vector3 ();
	static Color colorCache = new Color ();
	/// <summary>
	/// Draws each channel from 0..1 and scales the result to unit length when it is shorter: (0.3,
	/// 0.4, 0) becomes (0.6, 0.8, 0), while (0.9, 0.9, 0.9) is kept. The static Color is returned
	/// by value.
	/// </summary>
	static Color RandomLightColour ()
	{
		vector3Cache.x = Random.value;
		vector3Cache.y = Random.value;
		vector3Cache.z = Random.value;
		var sqrMagnitude = vector3Cache.sqrMagnitude;
		if (sqrMagnitude < 1.0f) {
			vector3Cache /= Mathf.Sqrt (sqrMagnitude);
		}

		colorCache.r = vector3Cache.x;
		colorCache.g = vector3Cache.y;
		colorCache.b = vector3Cache.z;
		return colorCache;
	}
}
