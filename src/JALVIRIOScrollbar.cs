/*
 * A Scrollbar subclass that lets a stick axis move its value in steps, always clamped to the 0 to
 * 1 range.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class JALVIRIOScrollbar : Scrollbar
{
    private float stepSize
    {
        // With numberOfSteps at 5 a step is 0.25; with 0 or 1 steps (continuous) it falls back to
        // 0.1.
        get { return numberOfSteps > 1 ? 1f / (numberOfSteps - 1) : 0.1f; }
    }

    public void StickMove(float amount)
    {
        if (IsActive() && IsInteractable())
        {
            // The axis amount scales the step, so half a stick deflection moves half a step; input
            // is ignored while the scrollbar is inactive or not interactable.
            Set(value + stepSize * amount);
        }
    }

    private void Set(float input)
    {
        value = Mathf.Clamp01(input);
    }
}
