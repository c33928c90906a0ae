/*
 * Tracks active level modifiers in a duplicate-free list and in a 64-bit mask with bit n set for
 * modifier n; adding and removing update both together. ModifierNames, indexed by enum value,
 * supplies display names. IsModifierSet reports nothing as set in multiplayer, arena, the Sandbox
 * level or outside standard difficulty, even though the list still holds the modifiers.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelModifiers
{
	public enum Modifier
	{
		None = 0,
		RandomWeapons = 1,
		NoWeapons = 2,
		MacheteTime = 3,
		OneHitKills = 4,
		HardEnemies = 5,
		UnlimitedPower = 6,
		HiddenShotgun = 7,
		NoSlowMo = 8,
		HardHitter = 9,
		ShockingTouch = 10,
		RandomFriends = 11,
		WeakEnemies = 12,
		WeakPlayer = 13,
		HiddenGun = 14,
	}

	/// <summary>
	/// The order must match enum values 0–14 for GetActiveNames to pick the right text.
	/// </summary>
	public static string[] ModifierNames = new string[] { "None", "Random Weapons", "No Weapons", "Machete Time", "One Hit Kills", "Hard Enemies", "Unlimited Power", "Hidden Shotgun", "No Slow-Mo", "Hard Hitter", "Shocking Touch", "Random Friends", "Weak Enemies", "Weak Players", "Hidden Gun" };
	public static ulong ModifiersBitmask = 0ul;
	public static List<Modifier> ActiveModifiers = new List<Modifier>();

	public static void AddModifier(Modifier modifier)
	{
		if (ActiveModifiers.Contains(modifier) == false)
		{
			ActiveModifiers.Add(modifier);
			// Example: HardEnemies (5) sets 1ul << 5, which is 0x20.
			ModifiersBitmask |= 0x0000000000000001ul << ((int) modifier);
		}
	}

	public static void RemoveModifier(Modifier modifier)
	{
		if (ActiveModifiers.Contains(modifier))
		{
			ActiveModifiers.Remove(modifier);
			// The shift binds before the OR, so this clears only the modifier's bit.
			ModifiersBitmask &= ~(0x0000000000000000ul | 0x0000000000000001ul << ((int) modifier));
		}
	}

	public static void SetModifier(Modifier modifier, bool active)
	{
		if (active)
			AddModifier(modifier);
		else
			RemoveModifier(modifier);
	}

	public static bool IsModifierSet(Modifier modifier)
	{
        if (NetworkManager.IsMultiplayer || GameManager.IsArena || GameManager.CurrentLevel == "Sandbox" || DifficultyManager.StandardMode == false)
        {
            return false;
        }
        else
        {
            return ActiveModifiers.Contains(modifier);
        }
	}

	public static Modifier FindModifierFromString(string modifierName)
	{
		string[] names = System.Enum.GetNames(typeof(Modifier));
		for (int i = 0, l = names.Length; i < l; i++)
		{
			if (modifierName.ToLower() == names[i].ToLower())
			{
				// Casting the index works because the enum values run from 0 to 14 without gaps,
				// in the order GetNames returns them.
				return (Modifier) i;
			}
		}
		return Modifier.None;
	}

	public static string[] GetActiveNames()
	{
		int num = ActiveModifiers.Count;
		string[] names = new string[num];
		for (int i = 0; i < num; i++)
		{
			names[i] = ModifierNames[(int) ActiveModifiers[i]];
		}
		return names;
	}

	public static bool AreAnyModifiersActive()
	{
		return (ActiveModifiers.Count > 0);
	}
}
