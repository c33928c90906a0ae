/*
 * Holds prop prefabs in themed arrays plus a combined list, all. proxies, icons, autoRotation and
 * the index arrays sit alongside all. Lookups go through all, and the proxy for a prop is found by
 * its position in all.
 */
using UnityEngine;

public class LevelEditorProps : MonoBehaviour
{
	/// <summary>
	/// Returns null for an index at or past the end of all.
	/// </summary>
	public GameObject GetProp(int index)
	{
		if (index < this.all.Length)
		{
			return this.all[index];
		}
		return null;
	}

	/// <summary>
	/// Matches by reference in all and returns the proxy at the same index. A prop not found in all
	/// returns null.
	/// </summary>
	public GameObject GetProxyForProp(GameObject prop)
	{
		int num = this.all.Length;
		for (int i = 0; i < num; i++)
		{
			if (this.all[i] == prop)
			{
				return this.proxies[i];
			}
		}
		return null;
	}

	public GameObject[] bikerBar;

	public GameObject[] disco;

	public GameObject[] prison;

	public GameObject[] pirateCove;

	public GameObject[] arena;

	public GameObject[] lights;

	public GameObject[] other;

	[Header("Auto-Filled")]
	public GameObject[] all;

	public Texture2D[] icons;

	public GameObject[] proxies;

	public Vector3[] autoRotation;

	public int[] indicesAll;

	public int[] indicesBikerBar;

	public int[] indicesDisco;

	public int[] indicesPrison;

	public int[] indicesPirateCove;

	public int[] indicesArena;

	public int[] indicesLights;

	public int[] indicesOther;
}
