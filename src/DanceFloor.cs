/*
 * Drives an emissive dance floor: a private copy of the floor material steps its emission map
 * through the textures of one randomly chosen sequence, and each texture is also published as a
 * global shader texture and passed to DanceFloorLights to colour its lights. OnEnable resolves
 * shader property IDs and installs the copy, disabling the component when there are no sequences
 * or no renderer; OnDisable puts the original back and destroys the copy. Start's coroutine does
 * the timing, and LateUpdate publishes the floor's scale, position and world-to-local matrix as
 * global shader values every frame.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class DanceFloor : MonoBehaviour {
	[System.Serializable]
	public struct DanceFloorSequence
	{
		public Texture2D[] floorTextures;
	}
		
	private const string Param_DanceFloorTexture = "_DanceFloorTexture";
	private const string Param_DanceFloorScale = "_DanceFloorScale";
	private const string Param_DanceFloorPosition = "_DanceFloorPosition";
	private const string Param_WorldToDanceFloor = "_WorldToDanceFloor";
	private const string Param_EMISSION = "_EMISSION";
	/// <summary>
	/// Static, so shared by all instances; OnEnable fills them before Start or LateUpdate read
	/// them.
	/// </summary>
	private static int EmissiveTextureID,ShaderProp_DanceFloorTexture,ShaderProp_DanceFloorScale,ShaderProp_DanceFloorPosition,ShaderProp_WorldToDanceFloor;
	
	public float changeTextureFrequency = 1;
	
	private int currentSequence = 0;
	private int numSequences = 0;
	public DanceFloorSequence[] danceFloorSequences;
	private int textureIndex;
	private Texture2D currentFloorTexture;
	
	public Renderer danceFloorRenderer;
	private Transform danceFloorRendererTransform;
	public DanceFloorLights danceFloorLights;
	private Material danceFloorMaterial;
	private Material originalFloorMaterial;
	
	public float danceFloorSequenceMinTime = 5,danceFloorSequenceMaxTime = 15;
	public Vector3 danceFloorSize = new Vector3(10,10,10);
	
	void OnEnable(){
		EmissiveTextureID = Shader.PropertyToID("_EmissionMap");
		
		ShaderProp_DanceFloorTexture = Shader.PropertyToID(Param_DanceFloorTexture);
		ShaderProp_DanceFloorScale = Shader.PropertyToID(Param_DanceFloorScale);
		ShaderProp_DanceFloorPosition = Shader.PropertyToID(Param_DanceFloorPosition);
		ShaderProp_WorldToDanceFloor = Shader.PropertyToID(Param_WorldToDanceFloor);
		
		if(danceFloorSequences != null && danceFloorSequences.Length > 0) numSequences = danceFloorSequences.Length;
		
		if(numSequences == 0){
			enabled = false;
			return;
		}
		
		if(danceFloorRenderer){
			danceFloorRendererTransform = danceFloorRenderer.transform;
			// With one material that material is the floor; otherwise slot 0 is kept and slot 1 is
			// treated as the floor material.
			if(danceFloorRenderer.sharedMaterials.Length == 1){
				originalFloorMaterial = danceFloorRenderer.sharedMaterial;
				danceFloorMaterial = new Material(originalFloorMaterial);
				danceFloorMaterial.EnableKeyword (Param_EMISSION);
				danceFloorRenderer.sharedMaterial = danceFloorMaterial;
			}else{
				Material[] mats = new Material[danceFloorRenderer.sharedMaterials.Length];
				mats[0] = danceFloorRenderer.sharedMaterials[0];
				originalFloorMaterial = danceFloorRenderer.sharedMaterials[1];
				danceFloorMaterial = new Material(originalFloorMaterial);
				danceFloorMaterial.EnableKeyword (Param_EMISSION);
				mats[1] = danceFloorMaterial;
				danceFloorRenderer.sharedMaterials = mats;
			}
		}else{
			enabled = false;
			return;
		}
	}
	
	void OnDisable(){
		if(danceFloorMaterial){
			if(danceFloorRenderer && originalFloorMaterial){
				Material[] mats = danceFloorRenderer.sharedMaterials;
				// Restores into the same slot OnEnable replaced: 0 for a single material, 1
				// otherwise.
				mats[mats.Length == 1 ? 0 : 1] = originalFloorMaterial;
				danceFloorRenderer.sharedMaterials = mats;
			}
			DestroyImmediate(danceFloorMaterial);
		}
	}
	
	IEnumerator Start(){
		// -1 makes the first Time.time check true, so a sequence change is armed from the start.
		float sequenceChangeTime = -1;
		// Starting at 0 makes the first advance wrap at once, so texture 0 of sequence 0 shows for
		// one interval before a sequence is chosen and numTextures is set.
		int numTextures = 0;
		bool sequenceToChange = true;
		int newSequence;
		
		while(enabled){
			// Only arms a change; it happens once the current sequence's last texture has been
			// shown.
			if(Time.time > sequenceChangeTime){
				sequenceToChange = true;
			}
			
			currentFloorTexture = danceFloorSequences[currentSequence].floorTextures[ textureIndex ];
			danceFloorMaterial.SetTexture(EmissiveTextureID, currentFloorTexture);
			Shader.SetGlobalTexture(ShaderProp_DanceFloorTexture, currentFloorTexture);
			
			if(danceFloorLights  != null){
				danceFloorLights.SetLightColours( currentFloorTexture );
			}
			
			yield return new WaitForSeconds( changeTextureFrequency );
			
			textureIndex += 1;
			if(textureIndex >= numTextures){
				textureIndex = 0;
				if(sequenceToChange){
					sequenceToChange = false;
					// With the default limits the next change is armed 5 to 15 seconds from now,
					// and it still waits for the running sequence to end.
					sequenceChangeTime = (Time.time + Random.Range(danceFloorSequenceMinTime,danceFloorSequenceMaxTime));
					
					if(numSequences > 1){
						// The int overload of Random.Range excludes numSequences, and redrawing
						// until the pick differs means the same sequence never plays twice in a
						// row.
						newSequence = Random.Range(0,numSequences);
						while(newSequence == currentSequence){
							newSequence = Random.Range(0,numSequences);
						}
						currentSequence = newSequence;
					}
					
					numTextures = danceFloorSequences[currentSequence].floorTextures.Length;
				}
			}
		}
	}
	
	
	void LateUpdate(){
		// The scale comes from the renderer's transform, while the position and matrix come from
		// this object's transform.
		Shader.SetGlobalVector(ShaderProp_DanceFloorScale, danceFloorRendererTransform.localScale);
		Shader.SetGlobalVector(ShaderProp_DanceFloorPosition, transform.position);
		Shader.SetGlobalMatrix(ShaderProp_WorldToDanceFloor, transform.worldToLocalMatrix);
	}
}
