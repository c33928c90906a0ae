/*
 * Hosts the top-level options page and opens the graphics, audio or input page as a sibling
 * instance, one at a time. While a sub-page or the control mapper is open, this page's CanvasGroup
 * is hidden and made non-interactive. Button 20 closes the innermost layer: the control mapper
 * first, then the sub-page, then this menu.
 */
using UnityEngine;

public class OptionsMenu : SettingsUI {

    CanvasGroup canvasGroup;

    public GameObject settingsUIGraphics;
    public GameObject settingsUIAudio;
    public GameObject settingsUIInput;
    GameObject settingsUIInstance;

    bool settingsWasShowing;


    protected override void OnEnable() {
        base.OnEnable();

        canvasGroup = this.GetComponent<CanvasGroup>();
    }

    void Update() {
        if ( InputSystem.GetButtonDown( 20 ) ) {
            if ( ControlMapperHelper.IsControlMapperOpen() ) {
                ControlMapperHelper.HideControlMapper();
            } else if ( settingsUIInstance ) {
                Destroy( settingsUIInstance );
                settingsUIInstance = null;
            } else {
                 CloseSettings();
            }
        }

        if ( settingsUIInstance || ControlMapperHelper.IsControlMapperOpen() ) {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        } else {
            // settingsWasShowing holds last frame's state, so focus returns to firstSelectedItem
            // once, on the first frame after the sub-page is gone.
            if ( settingsWasShowing ) {
                InputSystem.SelectUIObject( firstSelectedItem );
            }
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }
        settingsWasShowing = settingsUIInstance != null;
    }

    // Used to keep the settings UI open for 1 frame after it's created, so the open settings position doesn't appear in the first frame
    private void LateUpdate() {
        // A sub-page's OnDestroy or CloseSettings clears the shared flag; setting it every frame
        // keeps it true while this menu exists.
        SettingsUI.SettingsShowing = true;
    }

    public void OpenGraphicsOptions() {
        OpenSettings( settingsUIGraphics );
    }

    public void OpenAudioOptions() {
        OpenSettings( settingsUIAudio);
    }

    public void OpenInputOptions() {
        OpenSettings( settingsUIInput);
    }

    public void OpenSettings( GameObject settingsUI ) {
        if ( settingsUIInstance) {
            Destroy( settingsUIInstance);
            settingsUIInstance = null;
        }
        // Nothing opens while GifEncode.CreatingGif is true; because of the destroy above, opening
        // always replaces the current page.
        if ( !GifEncode.CreatingGif && !settingsUIInstance ) {
            settingsUIInstance = Instantiate( settingsUI );
            // Focus moves to the new page's firstSelectedItem, so each page prefab needs a
            // SettingsUI component.
            InputSystem.SelectUIObject( settingsUIInstance.GetComponent<SettingsUI>().firstSelectedItem );

            Transform inst = settingsUIInstance.transform;
            inst.SetParent( transform.parent );
            inst.localPosition = new Vector3();
            inst.localScale = new Vector3( 1, 1, 1 );
        }
    }
}
