/*
 * Pulses a neon material's emission with the music: every 0.05 seconds the loudest of equalizer
 * bands 1 to 3 is scaled, smoothed and turned into a grey emission colour on a private material
 * copy.
 */
using UnityEngine;
using System.Collections;

public class NeonLights : MonoBehaviour {
	public Renderer neonRenderer;
	private Material neonMaterial;
	private Material originalMaterial;

	void OnEnable(){
		if(!originalMaterial)
			originalMaterial = neonRenderer.sharedMaterial;
		neonMaterial = new Material(originalMaterial);
		neonRenderer.sharedMaterial = neonMaterial;
		neonMaterial.EnableKeyword ("_EMISSION");
	}

	void OnDisable(){
		if(neonMaterial)
			DestroyImmediate(neonMaterial);
	}

	 IEnumerator Start () {
		yield return null;
		float previousVal = 0.01f;
		var waitForSeconds = new WaitForSeconds(0.05f);
		while(enabled){
			float val = Mathf.Max(AudioEqualizer.bands[1].env,AudioEqualizer.bands[2].env,AudioEqualizer.bands[3].env);
			val *= AudioEqualizer.EnvMultiplier;
			// Mathf.Lerp clamps its factor, so at 20 fps or slower the new value replaces the old
			// one outright.
			val = Mathf.Lerp(previousVal,val,20f*Time.deltaTime);
			previousVal = val;
			
			// Example: a smoothed 0.5 gives emission 15, and anything above about 1.67 caps at 50.
			val = Mathf.Clamp((val*30),0,50);
			
			neonMaterial.SetColor("_EmissionColor", new Color(val,val,val,1f));

			yield return waitForSeconds;
		}
	}
}
