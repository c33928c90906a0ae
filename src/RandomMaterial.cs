/*
 * On each enable, picks one random material and sets it as the shared material of every listed
 * renderer.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour 
{
	
	public Renderer[] renderers;
	public Material[] materialOptions;
	
	void OnEnable()
	{
		Material mat = materialOptions[Random.Range(0, materialOptions.Length)];
		int count = renderers.Length;
		for( int i=0; i<count; i++ ){
			renderers[i].sharedMaterial = mat;
		}
	}
	
	/// <summary>
	/// Context-menu helper that fills the list with all renderers on this object and its children.
	/// </summary>
	[ContextMenu("Find Child Renderers")]
	private void GetChildRenderers()
	{
		renderers = GetComponentsInChildren<Renderer>();
	}
}
