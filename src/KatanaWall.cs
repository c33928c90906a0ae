/*
 * One frame after Start, frees the katana from the enemy-pickup requirement when MacheteTime is
 * set, then removes itself.
 */
using UnityEngine;
using System.Collections;

public class KatanaWall : MonoBehaviour
{
	public Weapon katana;

	IEnumerator Start ()
	{
		yield return null;
		if (LevelModifiers.IsModifierSet (LevelModifiers.Modifier.MacheteTime)) {
			katana.mustBePickedUpByEnemyFirst = false;
		}
		Destroy (this);
	}
}
