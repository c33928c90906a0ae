/*
 * Applies weapon level modifiers at start. NoWeapons takes priority over RandomWeapons, since only
 * one branch runs.
 */
using UnityEngine;

public class RandomWeapons : MonoBehaviour 
{
	public Weapon[] weapons;

	void Start () 
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons))
		{
			Weapon[] allWeapons = GameObject.FindObjectsOfType<Weapon>();
			foreach (Weapon weapon in allWeapons)
			{
				if (weapon.held)
				{
					// Held weapons are dropped by their holder first, before the weapon object is
					// destroyed.
					Enemy enemy = weapon.characterHolding.GetEnemy();
					enemy.DropWeapon();
				}
				Destroy(weapon.gameObject);
			}
		}
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomWeapons))
		{
			Weapon[] allWeapons = GameObject.FindObjectsOfType<Weapon>();
			foreach (Weapon weapon in allWeapons)
			{
				// Only weapons that are neither held nor claimed are replaced. Random.Range with
				// integers excludes the upper bound, so any prefab index can be picked.
				if (!weapon.held && !weapon.claimed)
				{
					Vector3 position = weapon.transform.position;
					Quaternion rotation = weapon.transform.rotation;

					Weapon weaponPrefab = weapons[Random.Range(0, weapons.Length)];
					Transform newWeapon = Instantiate(weaponPrefab).GetComponent<Transform>();
					newWeapon.position = position;
					newWeapon.rotation = rotation;

					Destroy(weapon.gameObject);
				}
			}
		}

		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.MacheteTime))
		{
		}
	}
}
