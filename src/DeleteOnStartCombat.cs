/*
 * Destroys its GameObject on the first frame EntityManager.EveryoneIsAngry is true.
 */
using UnityEngine;

public class DeleteOnStartCombat : MonoBehaviour
{
	void Update ()
	{
		if (EntityManager.EveryoneIsAngry) {
			Destroy (this.gameObject);
		}
	}
}
