using UnityEngine;

public class InputOptionsMenu : SettingsUI {

    private bool controlMapperShowing = false;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void OpenControlsRemapper() {
        ControlMapperHelper.ShowControlMapper();
    }

    void Update() {
        // Fires once, on the frame the remapper closes, and returns selection to this menu's first
        // item.
        if ( controlMapperShowing && !ControlMapperHelper.IsControlMapperOpen()) {
            // This fixes the multiple GetButtonUp issue caused by the sub menu changing the last input source
            InputSystem.SelectUIObject( firstSelectedItem );
        }
        controlMapperShowing = ControlMapperHelper.IsControlMapperOpen();
    }

}
