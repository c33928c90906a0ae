/*
 * Switches nav snap-down on for enemies while their colliders are inside this trigger, and off
 * again when they leave.
 */
using UnityEngine;

public class NavAgentSnapDownZone : MonoBehaviour {

	void OnTriggerEnter( Collider other )
	{
		Enemy enemy = other.GetComponentInParent<Enemy>();
		if (enemy){
			enemy.NavSnapDown((true));
		}
	}

	void OnTriggerExit( Collider other )
	{
		Enemy enemy = other.GetComponentInParent<Enemy>();
		if (enemy){
			enemy.NavSnapDown((false));
		}
	}
}
