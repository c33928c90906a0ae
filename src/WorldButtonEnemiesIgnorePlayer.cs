/*
 * While pressed, turns on the cheat that makes enemies ignore the player; unpressing turns it off.
 */
using UnityEngine;

public class WorldButtonEnemiesIgnorePlayer : WorldButtonAction {
    public override void DoPressAction()
    {
        CheatsManager.EnemiesIgnorePlayer = true;
    }
    public override void DoUnpressAction()
    {
        CheatsManager.EnemiesIgnorePlayer = false;
    }
}
