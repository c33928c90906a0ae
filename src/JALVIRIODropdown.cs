/*
 * A Dropdown subclass that exposes its protected selection state, reporting whether it is
 * currently highlighted or pressed.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class JALVIRIODropdown : Dropdown
{
    public bool IsHighlighted()
    {
        return base.currentSelectionState == SelectionState.Highlighted;
    }

    public bool IsBeingPressed()
    {
        return base.currentSelectionState == SelectionState.Pressed;
    }

    public void Close()
    {
    }
}
