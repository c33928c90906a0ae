/*
 * Shows the controls-help setting as a tick synced on enable. Each press flips the setting and
 * redraws the tick from the stored value.
 */
using UnityEngine;

public class InputMenuButtonControlsHelp : OptionsMenuToggleButton {

    void OnEnable() {
        tickImage.enabled = ControlsHelp.ShowControlsHelp;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public override void ButtonPressed() {
        ControlsHelp.SetHelpVisibility( !ControlsHelp.ShowControlsHelp );
        tickImage.enabled = ControlsHelp.ShowControlsHelp;
    }
}
