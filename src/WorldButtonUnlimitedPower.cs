using System;

public class WorldButtonUnlimitedPower : WorldButtonAction {

	//Init pressed logic for this button
	public override void Init(WorldButton worldButton){
		// The initial pressed state comes from the level modifier, not from
		// CheatsManager.UnlimitedPower.
		worldButton.pressed = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.UnlimitedPower);
	}
	
	
	//Do Button Action when pressed
	public override void DoPressAction(){
		CheatsManager.UnlimitedPower = true;
	}
	
	public override void DoUnpressAction(){
		CheatsManager.UnlimitedPower = false;
	}
}
