/*
 * Each time the flare object is activated, it stays visible for flareTime seconds, then
 * deactivates its own GameObject.
 */
using UnityEngine;
using System.Collections;

public class MuzzleFlareGun : MonoBehaviour 
{
	public float flareTime = 0.15f;
	
	void OnEnable()
	{
		StartCoroutine(HideFlare());
	}
	
	private IEnumerator HideFlare()
	{
		float t = flareTime;
		while(t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		gameObject.SetActive(false);
	}
}
