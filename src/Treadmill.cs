/*
 * Scrolls the texture on this mesh's third material slot. Each enable gives the slot its own copy
 * of the material, and each frame moves that copy's texture offset by -2 per second.
 */
using UnityEngine;

public class Treadmill : MonoBehaviour {
    private const int BeltMaterialIndex = 2;
    
	private float offsetSpeed= -2;
	
	private Material beltMaterial;
	private Vector2 beltTextureOffset = new Vector2();
	

	// Use this for initialization
	void OnEnable () 
	{
		MeshRenderer renderer = GetComponent<MeshRenderer>();
		Material[] mats = renderer.sharedMaterials;
		// The copy keeps the scroll from changing other renderers that share the original.
		// OnDestroy frees the copy.
		beltMaterial = new Material( mats[BeltMaterialIndex] );
		mats[BeltMaterialIndex] = beltMaterial;
		renderer.sharedMaterials = mats;
	}
	
	void OnDestroy(){
		if( beltMaterial ){
			DestroyImmediate( beltMaterial );
			beltMaterial = null;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
		beltTextureOffset.y += offsetSpeed * Time.deltaTime;
		
		beltMaterial.mainTextureOffset = beltTextureOffset;
		
	}
}
