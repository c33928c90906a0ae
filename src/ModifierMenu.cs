/*
 * Slides a modifier menu and its toggle button between closed and open anchored positions over
 * 1/speed seconds, with progress shaped by curve. Open and Close only set a direction. Update
 * moves openAmount toward 1 or 0 and stops writing positions once it arrives.
 */
using UnityEngine;

public class ModifierMenu : MonoBehaviour
{
	bool opening;

	/// <summary>
	/// Starts just above 0, so the first Update takes the closing branch and snaps both elements to
	/// their closed-side positions.
	/// </summary>
	float openAmount = 0.0001f;
	public float speed = 1f;
	public AnimationCurve curve;

	public RectTransform modifierMenu;
	public Vector3 modifierMenuClosed;
	public Vector3 modifierMenuOpen;

	public RectTransform modifierButton;
	public Vector3 modifierButtonClosed;
	public Vector3 modifierButtonOpen;

	[ContextMenu ("Open")]
	public void OpenModifierMenu ()
	{
		opening = true;
	}

	[ContextMenu ("Close")]
	public void CloseModifierMenu ()
	{
		opening = false;
	}

	void Update ()
	{
		if (opening && openAmount < 1f)
		{
			openAmount += Time.deltaTime * speed;
			
			if (openAmount > 1f)
			{
				openAmount = 1f;
			}
			
			float a = curve.Evaluate (openAmount);

			// LerpUnclamped lets a curve that overshoots 0..1 carry the menu past its end
			// positions.
			modifierMenu.anchoredPosition = Vector2.LerpUnclamped (modifierMenuClosed, modifierMenuOpen, a);

			// The arguments are in the opposite order from the menu's: at a = 0 the button sits at
			// modifierButtonOpen, and at a = 1 at modifierButtonClosed.
			modifierButton.anchoredPosition = Vector2.LerpUnclamped (modifierButtonOpen, modifierButtonClosed, a);
		}
		else if (!opening && openAmount > 0f)
		{
			openAmount -= Time.deltaTime * speed;
			
			if (openAmount < 0f)
			{
				openAmount = 0f;
			}
			
			float a = curve.Evaluate (openAmount);

			modifierMenu.anchoredPosition = Vector2.LerpUnclamped (modifierMenuClosed, modifierMenuOpen, a);

			modifierButton.anchoredPosition = Vector2.LerpUnclamped (modifierButtonOpen, modifierButtonClosed, a);
		}
	}
}
