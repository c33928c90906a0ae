/*
 * Scrolls the ScrollRect on the same object with the right stick, passing each axis to its
 * scrollbar's StickMove when the rect scrolls in that direction.
 */
using UnityEngine;

public class ScrollWithRightStick : MonoBehaviour
{
    private UnityEngine.UI.ScrollRect scrollRect;

	void OnEnable ()
	{
		scrollRect = GetComponent<UnityEngine.UI.ScrollRect>();
	}
	
	void Update ()
	{
		float xAxis = InputSystem.GetAxis(InputSystem.ActionUIRightScrollLeftRight);
		float yAxis = InputSystem.GetAxis(InputSystem.ActionUIRightScrollUpDown);

		// Axis values within 0.05 of zero are ignored; the scrollbar must be a JALVIRIOScrollbar,
		// or the cast throws.
		if(scrollRect.horizontal && Mathf.Abs(xAxis) > 0.05f)
		{
			((JALVIRIOScrollbar)scrollRect.horizontalScrollbar).StickMove(xAxis);
		}
		if(scrollRect.vertical && Mathf.Abs(yAxis) > 0.05f)
		{
			((JALVIRIOScrollbar)scrollRect.verticalScrollbar).StickMove(yAxis);
		}
	}
}
