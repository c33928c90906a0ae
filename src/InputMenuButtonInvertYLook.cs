/*
 * Shows inverted look controls as a tick synced on enable. Each press flips the setting and
 * redraws the tick from the stored value.
 */
using UnityEngine;

public class InputMenuButtonInvertYLook : OptionsMenuToggleButton {
    void OnEnable() {
        tickImage.enabled = InputSystem.ControlsInverted;
    }


    [Beebyte.Obfuscator.SkipRenameAttribute]
    public override void ButtonPressed() {
        InputSystem.SetInvertControls(!InputSystem.ControlsInverted);
        tickImage.enabled = InputSystem.ControlsInverted;
    }
}
