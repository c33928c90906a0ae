/*
 * Every frequency seconds, swaps the emission map of a private copy of the renderer's material to
 * the next texture in the array, wrapping at the end. OnEnable installs the copy with emission
 * switched on, OnDisable or OnDestroy destroys it, and the Start coroutine does the cycling.
 */
using UnityEngine;
using System.Collections;

public class CycleEmissiveTextures : MonoBehaviour {
	public float frequency = 0.2f;
	public Renderer emissiveRenderer;
	public Texture2D[] textures;
	private Material emissiveMaterial;
	private Material originalMaterial;
	private const string Param_EMISSION = "_EMISSION";
	private static int EmissiveTextureID;
	
	void OnEnable(){
		EmissiveTextureID = Shader.PropertyToID("_EmissionMap");
		// Caching only the first time keeps a re-enable from cloning the previous copy instead of
		// the original.
		if(originalMaterial == null)
			originalMaterial = emissiveRenderer.sharedMaterial;
		emissiveMaterial = new Material(originalMaterial);
		emissiveMaterial.EnableKeyword (Param_EMISSION);
		emissiveRenderer.sharedMaterial = emissiveMaterial;
	}
	
	void OnDisable(){
		if(emissiveMaterial)
			DestroyImmediate(emissiveMaterial);
		emissiveMaterial = null;
	}
	
	void OnDestroy(){
		if(emissiveMaterial)
			DestroyImmediate(emissiveMaterial);
		emissiveMaterial = null;
	}
	
	 IEnumerator Start(){
		int texturesLength = textures.Length;
		int tIndex = 0;
		
		while(enabled){
			float t = frequency;
			// Also keeps yielding while disabled, so cycling pauses until re-enabling, when
			// OnEnable has made a new copy.
			while(t > 0 || !enabled){
				yield return null;
				t -= Time.deltaTime;
			}
			// The index advances before use, so with 3 textures the order is 1, 2, 0, 1.
			tIndex = (tIndex + 1) % texturesLength;
			emissiveMaterial.SetTexture(EmissiveTextureID, textures[tIndex]);
		}
	}
	
	
}
