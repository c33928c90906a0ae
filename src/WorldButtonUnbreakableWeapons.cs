/*
 * While pressed, turns the UnbreakableWeapons cheat on; unpressing turns it back off.
 */
using UnityEngine;

public class WorldButtonUnbreakableWeapons : WorldButtonAction {
    public override void DoPressAction()
    {
        CheatsManager.UnbreakableWeapons = true;
    }
    public override void DoUnpressAction()
    {
        CheatsManager.UnbreakableWeapons = false;
    }
}
