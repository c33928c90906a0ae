/*
 * Pulses an Image's alpha between minAlpha and maxAlpha using real time, so it keeps pulsing at a
 * time scale of zero; square eases the curve toward minAlpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulseImage : MonoBehaviour {
	Image image;
	Color imageColour;

	public float minAlpha = 0.1f;
	public float maxAlpha = 1f;
	public float speed = 1f;
	public bool square = true;

	void OnEnable() {
		image = GetComponent<Image>();
		imageColour = image.color;
	}

	void Update() {
		float t = Mathf.PingPong(Time.realtimeSinceStartup * speed, 1f);

		if(square) {
			t *= t;
		}

		imageColour.a = Mathf.Lerp(minAlpha, maxAlpha, t);
		image.color = imageColour;
	}
}
