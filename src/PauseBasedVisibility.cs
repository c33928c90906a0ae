/*
 * Shows a CanvasGroup only while GameManager.Paused is true, checked every frame. Interactability
 * and raycast blocking follow the pause state only when their flags are set; otherwise they keep
 * whatever value they had.
 */
using UnityEngine;

public class PauseBasedVisibility : MonoBehaviour {
    public CanvasGroup canvasGroup;

    public bool setInteractable;
    public bool setBlocksRaycast;

    void OnEnable() {
        // Without a group the component disables itself, so Update never runs against a null
        // reference.
        if ( canvasGroup == null ) {
            enabled = false;
        }
    }

    void Update() {
        if ( GameManager.Paused ) {
            canvasGroup.alpha = 1;
            if ( setInteractable ) {
                canvasGroup.interactable = true;
            }
            if ( setBlocksRaycast ) {
                canvasGroup.blocksRaycasts = true;
            }
        } else {
            canvasGroup.alpha = 0;
            if ( setInteractable ) {
                canvasGroup.interactable = false;
            }
            if ( setBlocksRaycast ) {
                canvasGroup.blocksRaycasts = false;
            }
        }
    }
}
