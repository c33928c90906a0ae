// Stand-in for Mesh Baker's texture baker (an editor-time atlas tool): keeps the list of objects to combine; bakes nothing.
using System.Collections.Generic;
using UnityEngine;

public class MB3_TextureBaker : MonoBehaviour
{
	private readonly List<GameObject> objectsToCombine = new List<GameObject>();

	public List<GameObject> GetObjectsToCombine()
	{
		return objectsToCombine;
	}
}
