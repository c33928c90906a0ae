/*
 * Animates a disco mixing desk. A coroutine keeps toggling random buttons in the green, red and
 * blue rows between their lit and normal materials. Update moves sliders 0 to 3 from the first
 * four AudioEqualizer bands, and sliders 7, 6, 5 and 4 copy those heights in mirror order.
 */
using UnityEngine;
using System.Collections;

public class DiscoMixer : MonoBehaviour
{
	int numButtonsInRow;

	public Renderer[] greenButtons;
	public Renderer[] redButtons;
	public Renderer[] blueButtons;

	public Material greenButton;
	public Material redButton;
	public Material blueButton;
	public Material normalButton;

	public Transform[] sliders;
	public float sliderMin;
	public float sliderMax;
	
	AudioEqualizer equalizer;

	void OnEnable ()
	{
		equalizer = FindObjectOfType<AudioEqualizer> ();
		// The red and blue rows are indexed with the green row's length, so they need at least as
		// many renderers.
		numButtonsInRow = greenButtons.Length;
	}

	IEnumerator Start ()
	{
		while (this.enabled) {
			var rand = Random.Range (0, 3);
			if (rand == 0) {
				Renderer r = greenButtons [Random.Range (0, numButtonsInRow)];
				if (r.sharedMaterial == normalButton) {
					r.sharedMaterial = greenButton;
				} else {
					r.sharedMaterial = normalButton;
				}
			} else if (rand == 1) {
				Renderer r = redButtons [Random.Range (0, numButtonsInRow)];
				if (r.sharedMaterial == normalButton) {
					r.sharedMaterial = redButton;
				} else {
					r.sharedMaterial = normalButton;
				}
			} else {
				Renderer r = blueButtons [Random.Range (0, numButtonsInRow)];
				if (r.sharedMaterial == normalButton) {
					r.sharedMaterial = blueButton;
				} else {
					r.sharedMaterial = normalButton;
				}
			}

			// Waits a random 0 to 0.2 seconds plus one more frame before the next toggle.
			float t = Random.Range (0.0f, 0.2f);
			while (t > 0) {
				t -= Time.deltaTime;
				yield return null;
			}
			yield return null;
		}
	}

	void Update ()
	{
		Vector3 eulers = sliders [0].localPosition;
		// The envelope, clamped to 0..envClipping, is the Lerp factor, which Unity clamps to 1, so
		// any envelope of 1 or more gives sliderMax. The slider then closes 10 * deltaTime of the
		// remaining gap each frame, about a sixth at 60 frames per second.
		eulers.y = Mathf.Lerp (eulers.y, Mathf.Lerp (sliderMin, sliderMax, Mathf.Clamp (AudioEqualizer.bands [0].env, 0, equalizer.envClipping)), 10 * Time.deltaTime);
		sliders [0].localPosition = eulers;
		// Slider 7 takes slider 0's new height but keeps its own x and z.
		eulers.x = sliders [7].localPosition.x;
		eulers.z = sliders [7].localPosition.z;
		sliders [7].localPosition = eulers;

		eulers = sliders [1].localPosition;
		eulers.y = Mathf.Lerp (eulers.y, Mathf.Lerp (sliderMin, sliderMax, Mathf.Clamp (AudioEqualizer.bands [1].env, 0, equalizer.envClipping)), 10 * Time.deltaTime);
		sliders [1].localPosition = eulers;
		eulers.x = sliders [6].localPosition.x;
		eulers.z = sliders [6].localPosition.z;
		sliders [6].localPosition = eulers;

		eulers = sliders [2].localPosition;
		eulers.y = Mathf.Lerp (eulers.y, Mathf.Lerp (sliderMin, sliderMax, Mathf.Clamp (AudioEqualizer.bands [2].env, 0, equalizer.envClipping)), 10 * Time.deltaTime);
		sliders [2].localPosition = eulers;
		eulers.x = sliders [5].localPosition.x;
		eulers.z = sliders [5].localPosition.z;
		sliders [5].localPosition = eulers;

		eulers = sliders [3].localPosition;
		eulers.y = Mathf.Lerp (eulers.y, Mathf.Lerp (sliderMin, sliderMax, Mathf.Clamp (AudioEqualizer.bands [3].env, 0, equalizer.envClipping)), 10 * Time.deltaTime);
		sliders [3].localPosition = eulers;
		eulers.x = sliders [4].localPosition.x;
		eulers.z = sliders [4].localPosition.z;
		sliders [4].localPosition = eulers;
	}
}
