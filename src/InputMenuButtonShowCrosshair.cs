/*
 * Shows whether the crosshair is permanent as a tick synced on enable. Each press flips the
 * setting and redraws the tick from the stored value.
 */
using UnityEngine;

public class InputMenuButtonShowCrosshair : OptionsMenuToggleButton {

    void OnEnable() {
        tickImage.enabled = InputSystem.PermanentCrosshair;
    }


    [Beebyte.Obfuscator.SkipRenameAttribute]
    public override void ButtonPressed() {
        InputSystem.SetPermanentCrosshair( !InputSystem.PermanentCrosshair );
        tickImage.enabled = InputSystem.PermanentCrosshair;
    }
}
