/*
 * Flashes a strip of lights in time with the low audio band. OnEnable gives each renderer its own
 * emissive material copy, and OnDisable puts back the original and destroys the copy. Each frame
 * the Start coroutine reads the bass envelope and picks one of four index patterns. Strong bass
 * (above 0.5) switches to the all-lights pattern. Moderate bass (above 0.25) alternates the even
 * and odd patterns, at most every 0.2 seconds. Once the 0.06 second hold after the last beat runs
 * out, every light goes off (pattern 3).
 */
using UnityEngine;
using System.Collections;

public class DiscoStripLight : MonoBehaviour 
{
	/// <summary>
	/// Indices in each pattern are in ascending order, which SetLightPattern relies on. Pattern 3
	/// is empty, meaning all off, and lights past index 8 are never lit.
	/// </summary>
	private static int[][] LightPatterns = new int[][]{ 
		new int[]{0,2,4,6,8},
		new int[]{1,3,5,7},
		new int[]{0,1,2,3,4,5,6,7,8},
		new int[]{}
	};
	
	private const string EmissionColourString = "_EmissionColor";
	
	public Light[] lights;
	public Renderer[] lightRenderers;
	private bool[] lightOn;
	public Light[] pointLights;
	
	private int numLights;
	private Material[] lightMaterials;
	private Material[] originalMaterials;

	void OnEnable()
	{
		numLights = lights.Length;

		lightMaterials = new Material[numLights];
		originalMaterials = new Material[numLights];
		for (int i=0;i<numLights;i++)
		{
			originalMaterials[i] = lightRenderers[i].sharedMaterial;
			lightMaterials[i] = new Material(originalMaterials[i]);
			lightMaterials[i].EnableKeyword("_EMISSION");
			lightRenderers[i].sharedMaterial = lightMaterials[i];
		}

		lightOn = new bool[numLights];
	}

	void OnDisable()
	{
		for (int i=0;i<numLights;i++)
		{
			if (lightMaterials[i] != null)
			{

				if (lightRenderers[i]) lightRenderers[i].sharedMaterial = originalMaterials[i];
				DestroyImmediate(lightMaterials[i]);
			}
		}
	}

	private float lightTime;
	private float lightTime2;
	private int currentLightPattern;

	private IEnumerator Start()
	{
		SetLightPattern(3);

		yield return null;

		while(enabled)
		{
			// lightTime holds each flash for 0.06 s after a beat, and lightTime2 limits how often
			// the even/odd pattern flips.
			lightTime -= Time.deltaTime;
			lightTime2 -= Time.deltaTime;
			float lowValue = AudioEqualizer.bands[0].env;
			lowValue *= AudioEqualizer.EnvMultiplier;

			if (lowValue > 0.25f)
			{
				lightTime = 0.06f;
			}

			if (lowValue > 0.5f && currentLightPattern != 2)
			{
				currentLightPattern = 2;
				SetLightPattern(2);
				lightTime2 = 0.35f;
			}
			else if (lowValue > 0.25f && lightTime2 < 0f)
			{
				lightTime2 = 0.2f;
				currentLightPattern++;
				if (currentLightPattern > 1)
				{
					currentLightPattern = 0;
				}
				SetLightPattern(currentLightPattern);
			}
			
			float lightValue = 0f;
			if (lightTime > 0f)
			{
				lightValue = 1f;
			}
			else
			{
				SetLightPattern(3);
				if (currentLightPattern > 1)
				{
					// Leaving the all-on pattern picks a random even (0) or odd (1) pattern, so
					// the next moderate beat continues alternating from there.
					currentLightPattern = Random.Range(0,2);
				}
			}

			for (int i=0;i<numLights;i++)
			{
					float lightIntensity = 5f;
					// Intensity stays at 5 for every light. Only the emission of lit bulbs (10
					// versus 0) and which lights are enabled change.
					float lightEmission  = lightOn[i] ? 10f : 0f;

					lights[i].intensity = lightIntensity;
					lightMaterials[i].SetColor(EmissionColourString, new Color(lightEmission,lightEmission,lightEmission,1f));
			}

			for (int i=0;i<pointLights.Length;i++)
			{
				// Point lights flash at 7.5 in the all-on pattern and 3.5 otherwise, but only
				// while the hold lasts.
				float lightIntensity = lightValue * (currentLightPattern==2 ? 7.5f : 3.5f);
				
				pointLights[i].intensity = lightIntensity;
			}

			yield return null;
		}
	}

	private void SetLightPattern(int patternIndex)
	{
		int length = LightPatterns[patternIndex].Length;
		int currentIndex = 0;
		for (int i=0,n=lightRenderers.Length;i<n;i++)
		{
			bool on = false;
			if (LightPatterns[patternIndex].Length > 0)
			{
				// Because both the pattern and i rise, currentIndex only moves forward. For
				// example, with pattern {1,3,5,7} at i=2 it skips 1 and stops on 3, so light 2 is
				// off.
				while(currentIndex < length && LightPatterns[patternIndex][currentIndex] < i)
				{
					currentIndex++;
				}

				on = currentIndex < length && LightPatterns[patternIndex][currentIndex] == i;
			}
			lightOn[i] = on;
			lights[i].enabled = on;
		}
	}
}
