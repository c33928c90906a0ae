/*
 * Each LateUpdate colours the child Text from the state of the sibling JALVIRIOButton:
 * highlightedColour while it is highlighted or pressed, offColour otherwise.
 */
using UnityEngine.UI;
using UnityEngine;

public class SetFontColourIfButton : MonoBehaviour
{
	private JALVIRIOButton button;
	public Text text;

	public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1.0f);
	public Color highlightedColour = Color.white;
	public Color pressedColour = Color.white;

	void OnEnable()
	{
		// Replaces any Text assigned in the inspector with the first Text found in the children.
		text = GetComponentInChildren<Text>();
		button = GetComponent<JALVIRIOButton>();
	}

	void LateUpdate()
	{
		if(button.IsHighlighted())
		{
			SetIfDifferent(highlightedColour);
		}
		else if(button.IsBeingPressed())
		{
			SetIfDifferent(highlightedColour);
		}
		else
		{
			SetIfDifferent(offColour);
		}
	}
	
	private void SetIfDifferent(Color colour)
	{
		if(text.color != colour)
		{
			text.color = colour;
		}
	}
}
