/*
 * Editor context-menu tools for the LightProbeGroup on this object. DoGenerate fills the group
 * with an evenly spaced probe grid that starts at the Octree's position and is sized from its zone
 * counts. AddAmbientLight adds the scene ambient colour to the baked probe data held in
 * LightmapSettings.
 */
using UnityEngine;

public class GenerateLightProbes : MonoBehaviour 
{
	private LightProbeGroup thisLightProbes;
	private Octree octree;
	public float distanceBetweenProbesXZ = 4;
	public float distanceBetweenProbesY = 2;

	[ContextMenu("Create Probes")]
	void DoGenerate()
	{
		if (thisLightProbes == null)
		{
			thisLightProbes = GetComponent<LightProbeGroup>();
			if (thisLightProbes == null)
			{
				thisLightProbes = gameObject.AddComponent<LightProbeGroup>();
			}
		}

		if (octree == null)
		{
			octree = FindObjectOfType<Octree>();
		}

		Vector3 startPos = octree.transform.position;

		// Zone counts are scaled by 8 on X and Z and by 4 on Y to get the span covered.
		int numZonesXMul = octree.numZonesX * 8;
		int numZonesZMul = octree.numZonesZ * 8;
		int numZonesYMul = octree.numZonesY * 4;

		// Spacing is truncated to int for the count, so it must be at least 1. The extra probe
		// covers both ends. Example: 4 zones give 32, and spacing 4 then gives 9 probes at offsets
		// 0 to 32.
		int numProbesX = (numZonesXMul / (int)distanceBetweenProbesXZ) + 1;
		int numProbesZ = (numZonesZMul / (int)distanceBetweenProbesXZ) + 1;
		int numProbesY = (numZonesYMul / (int)distanceBetweenProbesY) + 1;

		int totalProbes = numProbesX * numProbesY * numProbesZ;
		Vector3[] newProbes = new Vector3[totalProbes];
		int i = 0;
		// X is the outermost loop, then Y, then Z, so index i walks Z fastest.
		for (int x = 0; x < numProbesX; x++)
		{
			for (int y = 0; y < numProbesY; y++)
			{
				for (int z = 0; z < numProbesZ; z++)
				{
					newProbes[i] = new Vector3(startPos.x + (x * distanceBetweenProbesXZ), startPos.y + (y * distanceBetweenProbesY), startPos.z + (z * distanceBetweenProbesXZ));
					i++;
				}
			}
		}

		thisLightProbes.probePositions = newProbes;
	}

	[ContextMenu("Add Ambient Light")]
	void AddAmbientLight()
	{
		if (thisLightProbes == null)
		{
			thisLightProbes = GetComponent<LightProbeGroup>();
		}

		if (thisLightProbes == null)
			return;

		// Works on every baked probe in the loaded lightmap data, not only this group's, and
		// writes the array back at the end.
		UnityEngine.Rendering.SphericalHarmonicsL2[] bakedProbes = LightmapSettings.lightProbes.bakedProbes;
		int probeCount = LightmapSettings.lightProbes.count;
		
		for (int i = 0; i < probeCount; i++)
		{
			bakedProbes[i].AddAmbientLight(RenderSettings.ambientLight);
		}
		
		LightmapSettings.lightProbes.bakedProbes = bakedProbes;
	}
}
