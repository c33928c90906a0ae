/*
 * Holds global cheat toggles as static state. Seven toggles are properties whose getters report
 * false while DifficultyManager.ChallengeMode is set. Their setters still store the requested
 * value, so it takes effect again once challenge mode is off. EnemiesIgnorePlayer and OneHitKills
 * are plain public fields with no such gate. ResetToDefaults rewrites every toggle, taking several
 * values from the level modifiers, the game type and the level-editor test state.
 */
using UnityEngine;

public class CheatsManager {

	private static bool InvincibilityVal = false;

	private static bool UnlimitedPowerVal = false;

	private static bool UnbreakableWeaponsVal = false;

	private static bool AlwaysKOKickVal = false;

	public static bool EnemiesIgnorePlayer = false;

	private static bool EnemiesKillEachotherVal = false;

	public static bool OneHitKills = false;

	private static bool WeakEnemiesVal = false;

	private static bool WeakPlayerVal = false;

	/// <summary>
	/// The setter writes the backing field unconditionally; only the getter masks it during
	/// challenge mode.
	/// </summary>
	public static bool Invincibility {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return InvincibilityVal;
		}
		set {
			InvincibilityVal = value;
		}
	}

	public static bool UnlimitedPower {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return UnlimitedPowerVal;
		}
		set {
			UnlimitedPowerVal = value;
		}
	}

	public static bool UnbreakableWeapons {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return UnbreakableWeaponsVal;
		}
		set {
			UnbreakableWeaponsVal = value;
		}
	}

	public static bool AlwaysKOKick {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return AlwaysKOKickVal;
		}
		set {
			AlwaysKOKickVal = value;
		}
	}

	public static bool EnemiesKillEachother {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return EnemiesKillEachotherVal;
		}
		set {
			EnemiesKillEachotherVal = value;
		}
	}

	public static bool WeakEnemies {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return WeakEnemiesVal;
		}
		set {
			WeakEnemiesVal = value;
		}
	}

	public static bool WeakPlayer {
		get {
			if (DifficultyManager.ChallengeMode) {
				return false;
			}
			return WeakPlayerVal;
		}
		set {
			WeakPlayerVal = value;
		}
	}

	/// <summary>
	/// In user-generated levels, testing with cheats turns invincibility on and adds the
	/// WeakEnemies and UnlimitedPower modifiers. Otherwise it turns invincibility off and removes
	/// both modifiers.
	/// </summary>
	public static void ResetToDefaults() {
		if (GameManager.IsUGC) {
			if (LevelEditor.TestingLevel && LevelEditor.TestingWithCheats) {
				Invincibility = true;
				LevelModifiers.AddModifier(LevelModifiers.Modifier.WeakEnemies);
				LevelModifiers.AddModifier(LevelModifiers.Modifier.UnlimitedPower);
			}
			else {
				Invincibility = false;
				LevelModifiers.RemoveModifier(LevelModifiers.Modifier.WeakEnemies);
				LevelModifiers.RemoveModifier(LevelModifiers.Modifier.UnlimitedPower);
			}
		}
		else {
			Invincibility = false;
		}
		// These reads must come after the modifier changes above, so UnlimitedPower and
		// WeakEnemies pick up what the UGC branch just added or removed.
		UnlimitedPower = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.UnlimitedPower);
		UnbreakableWeapons = false;
		AlwaysKOKick = false;
		EnemiesIgnorePlayer = false;
		// Arena games default to enemies fighting each other, though the getter still reports
		// false in challenge mode.
		EnemiesKillEachother = GameManager.IsArena;
		OneHitKills = false;
		WeakEnemies = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.WeakEnemies);
		// WeakPlayer is not touched by the UGC branch, so it follows whatever modifier the level
		// already carries.
		WeakPlayer = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.WeakPlayer);
	}
}
