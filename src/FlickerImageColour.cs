/*
 * Flickers an Image and/or RawImage on this object by setting it to a random opaque grey between
 * 0.92 and 1. The colour changes at random intervals of 0.01 to 0.1 seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FlickerImageColour : MonoBehaviour
{
	private Image image;
	private RawImage rawImage;

	IEnumerator Start()
	{
		image = GetComponent<Image>();
		rawImage = GetComponent<RawImage>();
		
		// The coroutine keeps running while the component is disabled, so this check is what ends
		// the loop.
		while(enabled)
		{
			float intensity = Random.Range(0.92f, 1f);
			
			if(image)
			{
				image.color = new Color(intensity, intensity, intensity, 1f);
			}
			
			if(rawImage)
			{
				rawImage.color = new Color(intensity, intensity, intensity, 1f);
			}

			yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
		}
	}
}
