// Modifiers and cheats: chosen in the menu, applied to solo standard levels, reset for each kind of level.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ModifierTests : PlayTest
{
	[Fact]
	public void ChosenModifiersAreListedAndTheNextStandardLevelPlaysWithThem()
	{
		GameScenes.StartGame();
		ModifierToggle randomWeapons = GameScenes.CreateModifierToggle("RandomWeapons");
		// NoWeapons is made with RandomWeapons passed in, and switching NoWeapons on turns
		// RandomWeapons off. The list then shows only the two still on, in the order they were
		// switched on.
		ModifierToggle noWeapons = GameScenes.CreateModifierToggle("NoWeapons", randomWeapons);
		ModifierToggle unlimitedPower = GameScenes.CreateModifierToggle("UnlimitedPower");
		FinalMenuModifiersList list = GameScenes.CreateModifiersList();

		unlimitedPower.GetComponent<Toggle>().isOn = true;
		randomWeapons.GetComponent<Toggle>().isOn = true;
		noWeapons.GetComponent<Toggle>().isOn = true;
		Host.Step();
		Assert.False(randomWeapons.GetComponent<Toggle>().isOn);
		Assert.Equal("Unlimited Power\nNo Weapons", list.listText.text);

		GameScenes.CreateEntityManager();
		GameScenes.CreateLoadingScreen();
		GameScenes.CreateScenarioMenu(PaintTheTownRed.LevelIndex_BikerBar, PaintTheTownRed.PlayMode_Standard).Play();
		Host.Step();
		GameScenes.CreateLevel();
		PTTRPlayer player = BrawlScenes.CreatePlayer();
		// A few steps let the level start. By then the chosen cheat and modifier are in force, and
		// the player holds the power a sniper needs.
		Host.Run(3);
		Assert.True(CheatsManager.UnlimitedPower);
		Assert.True(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons));
		Assert.Equal(PTTRPlayer.SniperRequiredPower, player.power);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	[Fact]
	public void ModifiersKeepABitEachAndCountOnlyInSoloStandardLevels()
	{
		LevelModifiers.AddModifier(LevelModifiers.Modifier.NoSlowMo);
		LevelModifiers.AddModifier(LevelModifiers.Modifier.NoSlowMo);
		LevelModifiers.AddModifier(LevelModifiers.Modifier.HiddenGun);
		// Each modifier is one bit, so adding it twice changes nothing: bits 8 and 14 give 256 +
		// 16384 = 16640. Removing twice clears the bit once.
		Assert.Equal((1ul << 8) | (1ul << 14), LevelModifiers.ModifiersBitmask);
		Assert.Equal(new[] { "No Slow-Mo", "Hidden Gun" }, LevelModifiers.GetActiveNames());
		LevelModifiers.RemoveModifier(LevelModifiers.Modifier.NoSlowMo);
		LevelModifiers.RemoveModifier(LevelModifiers.Modifier.NoSlowMo);
		Assert.Equal(1ul << 14, LevelModifiers.ModifiersBitmask);
		// The lookup by name ignores case, and an unknown name gives None.
		Assert.Equal(LevelModifiers.Modifier.WeakEnemies, LevelModifiers.FindModifierFromString("weakenemies"));
		Assert.Equal(LevelModifiers.Modifier.None, LevelModifiers.FindModifierFromString("Nothing"));

		Assert.True(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HiddenGun));
		// The bit stays set, yet IsModifierSet reports it only in solo standard play. It reads
		// false in challenge mode, in the arena and after loading Sandbox.
		DifficultyManager.SetMode(true);
		Assert.False(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HiddenGun));
		DifficultyManager.SetMode(false);
		GameManager.IsArena = true;
		Assert.False(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HiddenGun));
		GameManager.IsArena = false;
		UnityEngine.SceneManagement.SceneManager.LoadScene("Sandbox");
		Host.Step();
		Assert.False(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HiddenGun));
	}

	[Fact]
	public void CheatsAreOffInChallengeModeAndResetForEachKindOfLevel()
	{
		// Challenge mode hides the cheats without clearing them, so switching back shows
		// Invincibility on again.
		CheatsManager.Invincibility = true;
		CheatsManager.AlwaysKOKick = true;
		DifficultyManager.SetMode(true);
		Assert.False(CheatsManager.Invincibility);
		Assert.False(CheatsManager.AlwaysKOKick);
		DifficultyManager.SetMode(false);
		Assert.True(CheatsManager.Invincibility);

		// The arena: enemies fight each other, no invincibility.
		GameManager.IsArena = true;
		// Defaults depend on the kind of level, so IsArena is set before the reset.
		CheatsManager.ResetToDefaults();
		Assert.True(CheatsManager.EnemiesKillEachother);
		Assert.False(CheatsManager.Invincibility);
	}
}
