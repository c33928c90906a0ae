/*
 * Base class for settings pages, holding one static SettingsShowing flag. Every instance sets it
 * on enable and clears it on destroy or close, so the most recent change wins when pages overlap.
 */
using UnityEngine;

public class SettingsUI : MonoBehaviour {

    public static bool SettingsShowing = false;

    public GameObject firstSelectedItem;

    protected virtual void OnEnable() {
        SettingsUI.SettingsShowing = true;
    }

    protected virtual void OnDestroy() {
        SettingsUI.SettingsShowing = false;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public virtual void CloseSettings() {
        Destroy( gameObject );
        SettingsUI.SettingsShowing = false;
    }
}
