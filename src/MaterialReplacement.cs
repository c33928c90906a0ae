/*
 * Swaps materials that use the Standard shaders for one shared Mobile/Diffuse material, either per
 * renderer or, from the context menu, for every renderer in the scene. Replacements are remembered
 * in a dictionary keyed by the original material.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialReplacement : MonoBehaviour
{
	public Shader[] replaceShaders;
	public Shader opaqueShader;
	public Shader transparentShader;
	public Shader transparentCutoutShader;
	private Material defaultMaterial;
	
	private Dictionary<Material, Material> replacements = new Dictionary<Material, Material>();
	
	private void OnEnable()
	{
        // OnEnable overwrites any shader list and opaque shader assigned in the inspector.
        replaceShaders = new Shader[] { Shader.Find("Standard (Specular setup)"), Shader.Find("Standard") };
        opaqueShader = Shader.Find("Mobile/Diffuse");
		defaultMaterial = new Material(opaqueShader);
	}
	
	[ContextMenu("Replace all Scene Materials")]
	private void ReplaceAllMaterialsInScene()
	{
		Renderer[] renderers = FindObjectsOfType<Renderer>();
		for(int c = renderers.Length,r = 0; r < c; ++r)
		{
			ReplaceMaterial(renderers[r]);
		}
	}
	
	public void ReplaceMaterial(Renderer renderer)
	{
        Material[] materials = renderer.sharedMaterials;
        int numMats = materials.Length;
        bool replacedAny = false;

        for (int matIndex = 0; matIndex < numMats; ++matIndex)
        {
			Material material = materials[matIndex];
            Material replacement = material;
			// Only matched materials are cached, so unmatched ones go through the shader check
			// again on every call.
			if(!replacements.TryGetValue(material, out replacement))
			{
				replacement = material;
				bool replaceMat = false;
				for(int s = 0; s < replaceShaders.Length; ++s)
				{
					if(replaceShaders[s] == material.shader)
					{
						replaceMat = true;
						break;
					}
				}
				
				if(replaceMat)
				{
					replacement = defaultMaterial;
					replacements[material] = replacement;
					replacedAny = true;
				}
			}
			else
			{
				replacedAny = true;
			}
			
			materials[matIndex] = replacement;
		}
		// The renderer is written back only when at least one slot was replaced.
		if(replacedAny)
		{
        	renderer.sharedMaterials = materials;
		}
    }
}
