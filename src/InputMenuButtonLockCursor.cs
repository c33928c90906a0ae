/*
 * Shows whether the cursor is confined in menus as a tick synced on enable. Each press flips it
 * and redraws the tick from the stored value.
 */
using UnityEngine;

public class InputMenuButtonLockCursor : OptionsMenuToggleButton {

    void OnEnable() {
        tickImage.enabled = InputSystem.ConfineCursor;
    }


    [Beebyte.Obfuscator.SkipRenameAttribute]
    public override void ButtonPressed() {
        InputSystem.SetConfineCursorInMenus( !InputSystem.ConfineCursor );
        tickImage.enabled = InputSystem.ConfineCursor;
    }
}
