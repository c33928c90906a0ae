/*
 * Colours an Image from the sibling JALVIRIOToggle with the same priority as the font version: on
 * first, then highlighted or pressed, then off.
 */
using UnityEngine.UI;
using UnityEngine;

public class SetImageColourIfToggle : MonoBehaviour
{
    private JALVIRIOToggle toggle;
    public Image image;

	public Color onColour = Color.white;
	public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1.0f);
	public Color highlightedColour = Color.white;
	public Color pressedColour = Color.white;

	void OnEnable()
	{
        // An Image assigned in the inspector is kept; otherwise the first one in the children is
        // used.
        if(image == null)
		    image = GetComponentInChildren<Image>();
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
		if(image.color != colour)
		{
			image.color = colour;
		}
        // The Image is disabled and re-enabled on every call, once per frame, even when its colour
        // did not change.
        image.enabled = false;
        image.enabled = true;
	}
}
