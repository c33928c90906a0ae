/*
 * Waits time seconds after start, then sets every listed behaviour and collider to doEnable, but
 * only if this component is still enabled by then.
 */
using UnityEngine;
using System.Collections;

public class EnableComponentsAfterTime : MonoBehaviour
{
	public Behaviour[] behaviours;
	public Collider[] colliders;
	public float time = 1f;
	public bool doEnable = true;
	
	private IEnumerator Start()
	{
		float t = time;
		while (t > 0f)
		{
			yield return null;
			t -= Time.deltaTime;
		}
		if (enabled)
		{
			int numBehaviours = behaviours.Length;
			for (int i=0;i<numBehaviours;i++)
			{
				behaviours[i].enabled = doEnable;
			}
			int numColliders = colliders.Length;
			for (int i=0;i<numColliders;i++)
			{
				colliders[i].enabled = doEnable;
			}
		}
	}
}
