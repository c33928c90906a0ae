/*
 * A Toggle subclass that exposes whether it is highlighted or pressed, so that colour components
 * can read it.
 */
using UnityEngine;
using UnityEngine.UI;

public class JALVIRIOToggle : Toggle
{
    public bool IsHighlighted()
    {
        return base.currentSelectionState == SelectionState.Highlighted;
    }

    public bool IsBeingPressed()
    {
        return base.currentSelectionState == SelectionState.Pressed;
    }
}
