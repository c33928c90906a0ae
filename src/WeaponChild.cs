/*
 * Stores the owning Weapon, set directly or through Setup.
 */
using Pathfinding;
using UnityEngine;

public class WeaponChild : MonoBehaviour
{
	public Weapon parentWeapon;

	public void Setup(Weapon parentWeapon)
	{
		this.parentWeapon = parentWeapon;
	}
}
