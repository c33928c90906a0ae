/*
 * Shows a canvas group while the game is paused, won or lost, and can be limited to when a
 * controller has focus.
 */
using UnityEngine;

public class ShowIfPausedOrDeadOrWon : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public bool controllerOnly = true;
    public void Update()
    {
        bool shouldShow = (GameManager.Paused || GameManager.HasWon || GameManager.IsDead) && (!this.controllerOnly || InputSystem.ControllerFocused);
        // Only an alpha of exactly 0 or 1 is switched, so any other alpha set elsewhere is left
        // alone.
        if (this.canvasGroup.alpha == 0f && shouldShow)
        {
            this.canvasGroup.alpha = 1f;
        }
        else if (this.canvasGroup.alpha == 1f && !shouldShow)
        {
            this.canvasGroup.alpha = 0f;
        }
    }
}
