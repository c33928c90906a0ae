/*
 * Trigger volume that destroys each object entering it except players, networked player models and
 * cameras, and sets an entering player's health to zero.
 */
using UnityEngine;

public class CleanupZone : MonoBehaviour 
{
	void OnTriggerEnter(Collider otherCollider)
	{
		PTTRPlayer player = otherCollider.gameObject.GetComponent<PTTRPlayer>();
		NetPlayerModel playerModel = otherCollider.gameObject.GetComponent<NetPlayerModel>();
		if (!player && !playerModel && !otherCollider.gameObject.GetComponent<Camera>())
		{
			Destroy(otherCollider.gameObject);
		}
		else if (player)
		{
			player.SetHealth(0f);
		}
	}
}
