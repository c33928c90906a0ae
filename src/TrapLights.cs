/*
 * Swaps each light stage's renderers between lit and unlit shared materials. SetLights shows
 * progress by lighting the first N stages, while SetStage lights exactly one stage and unlights
 * the rest. Trap drives both methods and sends the same values to other peers.
 */
using UnityEngine;

// Defines the lighting settings for a trap and allows for the control of different stages

public class TrapLights : MonoBehaviour 
{
	public LightStage[] stageRenderers;
	/// <summary>
	/// Taken from stageRenderers in Awake; SetStage walks all of them.
	/// </summary>
	private int totalNumStages;

	public int numLightStages = 3;
	/// <summary>
	/// Starts at -1 so the first SetLights call always applies materials.
	/// </summary>
	private int currentStages = -1;
	
	void Awake()
	{
		totalNumStages = stageRenderers.Length;
	}

	public bool SetLights(float lightAmount)
	{
		bool lightsSet = false;
		// Example with 3 stages: 0.5 gives 1, lighting stage 0 only, and 1.0 gives 3, lighting all
		// three. The method returns true only when this count changes.
		int lightIndex = Mathf.FloorToInt(lightAmount * numLightStages);
		if (lightIndex != currentStages)
		{
			currentStages = lightIndex;
			SetMaterials();
			lightsSet = true;
		}

		return lightsSet;
	}


	/// <summary>
	/// stageIndex must be within stageRenderers. Trap uses 3, 4 and 5, so its prefabs need at least
	/// six stages.
	/// </summary>
	public void SetStage(int stageIndex)
	{
		for (int i = 0; i < totalNumStages; i++)
		{
			if (i != stageIndex)
			{
				LightStage lightStage = stageRenderers[i];
				Material unlitMaterial = lightStage.unlitMaterial;
				Renderer[] rendererStages = lightStage.stageRenderers;
				int count = rendererStages.Length;
				for (int s = 0; s < count; s++)
				{
					rendererStages[s].sharedMaterial = unlitMaterial;
				}
			}
		}

		LightStage litLightStage = stageRenderers[stageIndex];
		Material litMaterial = litLightStage.litMaterial;
		Renderer[] litRendererStages = litLightStage.stageRenderers;
		int litCount = litRendererStages.Length;
		for (int l = 0; l < litCount; l++)
		{
			litRendererStages[l].sharedMaterial = litMaterial;
		}
	}

	void SetMaterials()
	{
		// Only the first numLightStages entries are touched, so that value must not exceed the
		// array length.
		for (int i = 0; i < numLightStages; i++)
		{
			LightStage lightStage = stageRenderers[i];
			Material unlitMaterial = lightStage.unlitMaterial;
			Material litMaterial = lightStage.litMaterial;
			Renderer[] renderers = lightStage.stageRenderers;

			int count = renderers.Length;
			for (int s = 0; s < count; s++)
			{
				// Stages below the current count get the lit material; the rest get the unlit one.
				renderers[s].sharedMaterial = i < currentStages ? litMaterial : unlitMaterial;
			}
		}
	}

	[System.Serializable]
	public class LightStage
	{
		public Renderer[] stageRenderers;
		public Material unlitMaterial;
		public Material litMaterial;
	}
}
