/*
 * A coroutine that waits startDelay seconds, then fades a Graphic's colour from startColour to
 * endColour over fadeTime, and finally disables the Graphic if endColour is fully transparent.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FadeUIImage : MonoBehaviour {
	public float startDelay;
	public Color startColour = new Color(0, 0, 0, 1f);
	public Color endColour = new Color(0, 0, 0, 0);
	public float fadeTime = 2.5f;
	public bool invertCurve;

	public Graphic fadeImage;

	IEnumerator Start() {
		if(fadeImage) {
			fadeImage.color = startColour;
		}

		float t = startDelay;

		while(t > 0) {
			t -= Time.deltaTime;
			yield return null;
		}

		t = fadeTime;
		float tRec = 1f / fadeTime;

		while(t > 0) {
			t -= Time.deltaTime;

			if(t <= 0) {
				t = 0;
			}

			// tt runs from 1 down to 0, so halfway through it squares to 0.25 and the colour is
			// already 75% of the way to endColour; invertCurve gives 1 - 0.5² = 0.75 instead.
			float tt = t * tRec;

			if(!invertCurve) {
				tt *= tt;
			} else {
				tt = 1 - Mathf.Pow(1 - tt, 2f);
			}

			if(fadeImage) {
				fadeImage.color = Color.Lerp(endColour, startColour, tt);
			}

			yield return null;
		}

		if(fadeImage) {
			fadeImage.color = endColour;
		}

		if(endColour.a <= 0f && fadeImage) {
			fadeImage.enabled = false;
		}
	}
}
