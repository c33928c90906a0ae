/*
 * Shows its UI element only while input is controller-focused. If onlyShowIfSelected is set, it
 * also requires that object to be the EventSystem's current selection. Alpha is written on enable,
 * and in LateUpdate only when the result changes.
 */
using UnityEngine;

public class ControllerOnlyElement : MonoBehaviour
{
	private CanvasRenderer canvasRenderer;
	private CanvasGroup canvasGroup;
	public GameObject onlyShowIfSelected;

	private bool isShowing = true;

	void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		canvasRenderer = GetComponent<CanvasRenderer>();

		isShowing = InputSystem.ControllerFocused;

		if(onlyShowIfSelected != null)
		{
			isShowing = (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == onlyShowIfSelected) && InputSystem.ControllerFocused;
		}

		SetShowing();
	}

	void LateUpdate()
	{
		bool showing = InputSystem.ControllerFocused;

		if(onlyShowIfSelected != null)
		{
			showing = (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == onlyShowIfSelected) && InputSystem.ControllerFocused;
		}

		if(isShowing != showing)
		{
			isShowing = showing;
			SetShowing();
		}
	}

	private void SetShowing()
	{
		if(canvasGroup)
		{
			canvasGroup.alpha = isShowing ? 1f : 0f;
		}
		else
		{
			// Without a CanvasGroup, a CanvasRenderer must be present, because its alpha is set
			// instead.
			canvasRenderer.SetAlpha(isShowing ? 1f : 0f);
		}
	}
}
