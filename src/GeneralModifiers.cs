/*
 * At start, turns on the unlimited power cheat when that level modifier is set.
 */
using UnityEngine;

public class GeneralModifiers : MonoBehaviour 
{
	void Start () 
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.UnlimitedPower))
		{
			CheatsManager.UnlimitedPower = true;
		}
	}
}
