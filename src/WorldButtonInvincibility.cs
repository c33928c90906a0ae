/*
 * While pressed, turns the Invincibility cheat on; unpressing turns it back off.
 */
using UnityEngine;

public class WorldButtonInvincibility : WorldButtonAction {
    public override void DoPressAction()
    {
        CheatsManager.Invincibility = true;
    }
    public override void DoUnpressAction()
    {
        CheatsManager.Invincibility = false;
    }
}
