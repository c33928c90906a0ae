/*
 * Cycles the emission colour of one material slot through a list of colours, blending between
 * neighbours and wrapping from the last back to the first. OnEnable swaps a private
 * emission-enabled copy into the slot, OnDisable restores the original, and Update advances the
 * blend at lerpSpeed full cycles per second.
 */
using UnityEngine;

public class LerpMaterialEmissive : MonoBehaviour {
	public Renderer targetRenderer;
	public int materialIndex = 0;
	public float lerpSpeed = 0.1f;
	private int numColours = 1;
	public Color[] lerpThroughColours;
	private Material material;
	private Material originalMaterial;
	private float lerpT = 0;
	private const string Param_EMISSION = "_EMISSION";
	private static int EmissiveColourID;
	private float tPerColour;
	
	void OnEnable () {
		EmissiveColourID = Shader.PropertyToID("_EmissionColor");
		originalMaterial = targetRenderer.sharedMaterials[materialIndex];
		material = new Material(originalMaterial);
		material.EnableKeyword(Param_EMISSION);
		Material[] mats = targetRenderer.sharedMaterials;
		mats[materialIndex] = material;
		targetRenderer.sharedMaterials = mats;
		numColours = lerpThroughColours.Length;
		// Each colour owns an equal share of the 0..1 cycle.
		tPerColour = 1f/numColours;
	}
	
	void OnDisable () {
		if(material){
			if(targetRenderer){
				Material[] mats = targetRenderer.sharedMaterials;
				mats[materialIndex] = originalMaterial;
				targetRenderer.sharedMaterials = mats;
			}
			DestroyImmediate(material);
			material = null;
		}
	}
	
	void OnDestroy(){
		if(material){
			DestroyImmediate(material);
			material = null;
		}
	}
	
	
	void Update () {
		lerpT += Time.deltaTime * lerpSpeed;
		
		while(lerpT > 1) lerpT -= 1;
		
		int colIndex = Mathf.FloorToInt(lerpT * numColours);
		// Example with 4 colours at lerpT 0.6: colIndex is 2 and lCT is (0.6 - 0.5) * 4 = 0.4, so
		// the result lies 40% of the way from colour 2 to colour 3.
		float lCT = (lerpT - (colIndex*tPerColour)) * numColours;
		Color a = lerpThroughColours[ colIndex ];
		Color b = lerpThroughColours[ (colIndex+1) % numColours ];
		Color c = Color.Lerp(a,b,lCT);
		
		material.SetColor(EmissiveColourID,c);
	}
}
