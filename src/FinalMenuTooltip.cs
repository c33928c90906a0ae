/*
 * Draws one tooltip for whichever FinalMenuNeedsTip is in the static HoveredObject slot. Each
 * LateUpdate it places the panel near the mouse, copies the tip text, caps the width, and shows or
 * hides the panel through CanvasGroup alpha. Controller focus or the UI cancel action empties the
 * slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuTooltip : MonoBehaviour
{
	public Text text;
	public float maxWidth = 200.0f;

	private RectTransform rectTransform;
	private CanvasGroup canvasGroup;

	public RectTransform bottomLeft;
	public RectTransform topRight;

	private Canvas canvas;

	public static FinalMenuNeedsTip HoveredObject;
	public static List<RectTransform> HoveredGraphics = new List<RectTransform>();

	private void OnEnable()
	{
		canvas = FindObjectOfType<Canvas>();
		rectTransform = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	private void LateUpdate()
	{
		Vector2 mousePosition = Input.mousePosition;
		// Scales pixel coordinates to the span between the bottomLeft and topRight markers: with a
		// 1920 px wide screen and a span of 960, mouse x 960 becomes 480. The result starts at 0,
		// not at bottomLeft's position.
		mousePosition.x = (mousePosition.x / Screen.width) * (topRight.localPosition.x - bottomLeft.localPosition.x);
        mousePosition.y = (mousePosition.y / Screen.height) * (topRight.localPosition.y - bottomLeft.localPosition.y);

        if(HoveredObject)
		{
			// Offset 20 units right of and below the cursor.
			rectTransform.anchoredPosition = new Vector2(mousePosition.x + 20.0f, mousePosition.y - 20.0f);
			text.text = HoveredObject.tip;

            float preferredWidth = text.preferredWidth;

            if(preferredWidth > maxWidth)
            {
                preferredWidth = maxWidth;
            }

			// Width is text.preferredWidth capped at maxWidth; height is fixed at 30.
			rectTransform.sizeDelta = new Vector2(preferredWidth, 30.0f);

			if(InputSystem.ControllerFocused || InputSystem.GetButtonDown(InputSystem.ActionUICancel))
			{
				FinalMenuTooltip.HoveredObject = null;
			}
		}

		// Alpha is written only when it has to change.
		if(!HoveredObject && canvasGroup.alpha > 0.0f)
		{
			canvasGroup.alpha = 0.0f;
		}
		else if(HoveredObject && canvasGroup.alpha < 1.0f)
		{
			canvasGroup.alpha = 1.0f;
		}
	}
}
