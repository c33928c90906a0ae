/*
 * Locks the InputField caret's vertical position to this object's: it waits until the field has a
 * child named after the field plus " Input Caret", then each frame copies this object's anchored y
 * onto the caret while keeping the caret's original x.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ForceCaretYPosition : MonoBehaviour
{
	private RectTransform caret;
	private Vector2 anchoredPosition;
	private RectTransform rectTransform;
	public InputField inputField;

	private void OnEnable()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private IEnumerator Start()
	{
        string expectedName = inputField.name + " Input Caret";

		// The caret child may not exist yet, so the lookup is retried each frame until it appears.
		while(caret == null)
		{
			Transform child = inputField.transform.Find(expectedName);

			if(child)
			{
				caret = (RectTransform)child;
				anchoredPosition = caret.anchoredPosition;
			}

			yield return null;
		}

		// The loop ends when the component is disabled; Start runs only once, so enabling the
		// component again does not restart the tracking.
		while(enabled)
		{
			anchoredPosition.y = rectTransform.anchoredPosition.y;
			caret.anchoredPosition = anchoredPosition;
			yield return null;
		}
	}
}
