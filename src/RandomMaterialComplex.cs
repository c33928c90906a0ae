/*
 * Once, on enable, each setup picks one random option set and writes materials from it into chosen
 * slots of its renderers' shared material arrays. The component then removes itself, so the choice
 * is made only once.
 */
using UnityEngine;

public class RandomMaterialComplex : MonoBehaviour 
{
	
	[System.Serializable]
	public class RendererSetup
	{
		
		[System.Serializable]
		public class MaterialOptions
		{
			public Material[] materials;
		}
		
		[System.Serializable]
		public class RendererMaterialSetup
		{
			public Renderer[] renderers;
			/// <summary>
			/// materialIndex is the slot in each renderer's material array; materialOptionIndex
			/// selects a material within the chosen option set.
			/// </summary>
			public int materialIndex;
			public int materialOptionIndex;
		}
		
		public MaterialOptions[] materialOptions;
		public RendererMaterialSetup[] rendererMaterialSetups;
		
	}
	
	public RendererSetup[] rendererSetups;

	// Use this for initialization
	void OnEnable () 
	{
		for( int i=0, count = rendererSetups.Length; i < count; i++ ){
			RendererSetup rendererSetup = rendererSetups[i];
			// One option set is drawn for each setup, so every renderer in that setup takes its
			// materials from the same set.
			RendererSetup.MaterialOptions matOptions = rendererSetup.materialOptions[ Random.Range( 0, rendererSetup.materialOptions.Length ) ];
			for( int j=0, subCount = rendererSetup.rendererMaterialSetups.Length; j < subCount; j++ ){
				RendererSetup.RendererMaterialSetup rendererMaterialSetup = rendererSetup.rendererMaterialSetups[j];
				for( int k=0, rendCount=rendererMaterialSetup.renderers.Length; k < rendCount; k++ ){
					// The array is read, one slot is changed, and the whole array is assigned back
					// so that the change takes effect.
					Material[] mats = rendererMaterialSetup.renderers[k].sharedMaterials;
					mats[ rendererMaterialSetup.materialIndex ] = matOptions.materials[ rendererMaterialSetup.materialOptionIndex ];
					rendererMaterialSetup.renderers[k].sharedMaterials = mats;
				}
			}
		}
		
		Destroy( this );
	}

}
