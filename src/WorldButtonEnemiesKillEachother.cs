/*
 * While pressed, turns on the EnemiesKillEachother cheat flag; unpressing turns it back off.
 */
using UnityEngine;

public class WorldButtonEnemiesKillEachother : WorldButtonAction {
    public override void DoPressAction()
    {
        CheatsManager.EnemiesKillEachother = true;
    }
    public override void DoUnpressAction()
    {
        CheatsManager.EnemiesKillEachother = false;
    }
}
