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
		Host.Run(3);
		Assert.True(CheatsManager.UnlimitedPower);
		Assert.True(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons));
		Assert.Equal(PTTRPlayer.SniperRequiredPower, player.power);
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}
}
