/*
 * Each LateUpdate colours the child Text from the sibling JALVIRIOToggle: onColour while the
 * toggle is on, which takes priority, highlightedColour while highlighted or pressed, and
 * offColour otherwise.
 */
using UnityEngine.UI;
using UnityEngine;

public class SetFontColourIfToggle : MonoBehaviour
{
    private JALVIRIOToggle toggle;
    public Text text;

	public Color onColour = Color.white;
	public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1.0f);
	public Color highlightedColour = Color.white;
	public Color pressedColour = Color.white;

	void OnEnable()
	{
		// Always replaces any Text assigned in the inspector.
		text = GetComponentInChildren<Text>();
        toggle = GetComponent<JALVIRIOToggle>();
	}

	void LateUpdate()
	{
        if (toggle.isOn)
        {
            SetIfDifferent(onColour);
        }
		else if(toggle.IsHighlighted())
		{
			SetIfDifferent(highlightedColour);
		}
		else if(toggle.IsBeingPressed())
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
