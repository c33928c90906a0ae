/*
 * Shows whether gamepad vibration is allowed as a tick synced on enable. Each press flips it and
 * redraws the tick from the stored value.
 */
using UnityEngine;

public class InputMenuButtonGamepadVibration : OptionsMenuToggleButton {
    void OnEnable() {
        tickImage.enabled = InputSystem.AllowVibration;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public override void ButtonPressed() {
        InputSystem.SetAllowVibration( !InputSystem.AllowVibration );
        tickImage.enabled = InputSystem.AllowVibration;
    }
}
