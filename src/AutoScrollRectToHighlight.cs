using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AutoScrollRectToHighlight : MonoBehaviour {

	private void OnEnable ()
	{
		scrollRect = GetComponent<ScrollRect> ();

		if (scrollRect == null) {
			enabled = false;
			return;
		}

		#if UNITY_EDITOR
		Debug.Assert (scrollRect != null, "Scroll rect must not be null.");
		Debug.Assert (scrollRect.content != null, "Scroll rect's content must not be null.");
		Debug.Assert (scrollRect.content.pivot.y == 1, "Scroll rect's content pivot must be at top.");
		#endif
	}

	private void LateUpdate ()
	{
		if (InputSystem.ControllerFocused) {
			GameObject newSelection = EventSystem.current.currentSelectedGameObject;
			if (newSelection != null && currentSelectedItem != newSelection && newSelection.transform.IsChildOf (scrollRect.content)) {
				ScrollToItem (newSelection);
			}
			currentSelectedItem = newSelection;
		}
	}

	private void ScrollToItem (GameObject item)
	{
		RectTransform rectTransform = item.GetComponent<RectTransform> ();

		while (rectTransform.parent != scrollRect.content && rectTransform.parent != null) {
			rectTransform = rectTransform.parent as RectTransform;
		}

		var childPosY = -rectTransform.localPosition.y;
		var containerHeight = scrollRect.content.rect.height;
		var normPosY = 1f - childPosY / containerHeight;
		// In the lower half, adjust for the height of the item
		if (normPosY < .5f)
		{
			normPosY -= (rectTransform.rect.height/containerHeight);
		}
		scrollRect.normalizedPosition = new Vector2(0f, normPosY);
	}

	private ScrollRect scrollRect;

	private GameObject currentSelectedItem;
}
