/*
 * A Button subclass that exposes its protected selection state to other components and lets them
 * replace its sprite swap states.
 */
using UnityEngine;
using UnityEngine.UI;

public class JALVIRIOButton : Button
{
    public bool IsHighlighted()
    {
        // It also counts as highlighted while InputSystem reports this object as the selected UI
        // object.
        return base.currentSelectionState == SelectionState.Highlighted
            || InputSystem.SelectedUIObject() == gameObject;
    }

    public bool IsBeingPressed()
    {
        return base.currentSelectionState == SelectionState.Pressed;
    }

    public void SetSpriteState(SpriteState spriteState)
    {
        base.spriteState = spriteState;
    }
}
