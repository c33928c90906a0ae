/*
 * While pressed, turns the AlwaysKOKick cheat on; unpressing turns it off.
 */
using UnityEngine;

public class WorldButtonAlwaysKOKick : WorldButtonAction {
    public override void DoPressAction()
    {
        CheatsManager.AlwaysKOKick = true;
    }
    public override void DoUnpressAction()
    {
        CheatsManager.AlwaysKOKick = false;
    }
}
