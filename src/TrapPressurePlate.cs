/*
 * Trigger plate that fires its trap during combat when an enemy, a player, a weapon or a body part
 * of a living enemy enters.
 */
using Pathfinding;
using UnityEngine;

public class TrapPressurePlate : MonoBehaviour 
{
	public Trap trap;

	void OnTriggerEnter(Collider other)
	{
		if (Arena.CombatStarted)
		{
			bool validCollider = false;
			// Checked in order: an Enemy up the hierarchy, a PTTRPlayer on the collider itself, a
			// Weapon up the hierarchy, then a Bodypart whose enemy is alive.
			if (other.GetComponentInParent<Enemy>())
			{
				validCollider = true;
			}
			else if(!validCollider && other.GetComponent<PTTRPlayer>())
			{
				validCollider = true;
			}
			else if (!validCollider && other.GetComponentInParent<Weapon>())
			{
				validCollider = true;
			}
			else if (!validCollider)
			{
				Bodypart bodypart = other.GetComponent<Bodypart>();
				if (bodypart && bodypart.enemy && !bodypart.enemy.isDead)
				{
					validCollider = true;
				}
			}

			if (validCollider)
			{
				trap.ActivateTrap(false);
				// Set on whichever peer sees the contact, while ActivateTrap acts only on the host
				// or in single player. Once activated, Update times the active phase out.
				trap.activated = true;
			}
		}
	}
}
