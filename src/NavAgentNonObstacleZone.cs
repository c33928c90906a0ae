/*
 * Makes any enemy whose collider enters this trigger stop avoiding, and start avoiding again when
 * it leaves.
 */
using UnityEngine;

public class NavAgentNonObstacleZone : MonoBehaviour {

	void OnTriggerEnter( Collider other )
	{
		Enemy enemy = other.GetComponentInParent<Enemy>();
		if (enemy){
			enemy.StopAvoiding();
		}
	}

	void OnTriggerExit( Collider other )
	{
		Enemy enemy = other.GetComponentInParent<Enemy>();
		if (enemy){
			enemy.StartAvoiding();
		}

	}
}
