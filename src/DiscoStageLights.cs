/*
 * Flickers a shadowless stage light: each cycle a coin flip turns the Light on or off and swaps
 * the parent renderer's materials to match, then waits 0.02 to 0.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class DiscoStageLights : MonoBehaviour
{
	Light thisLight;
	public Material[] lightsOnMaterials;
	public Material[] lightsOffMaterials;

	Renderer bulbRenderer;
	void OnEnable()
	{
		bulbRenderer = base.transform.parent.GetComponent<Renderer> ();
		thisLight = GetComponent<Light>();
	}

	IEnumerator Start()
	{
		thisLight.shadows = LightShadows.None;
		while(this.enabled)
		{
			bool on = Random.Range(0, 2) == 1;
			thisLight.enabled = on;
			bulbRenderer.sharedMaterials = on ? lightsOnMaterials : lightsOffMaterials;

			yield return new WaitForSeconds(Random.Range(0.02f, 0.5f));
		}
	}
}
