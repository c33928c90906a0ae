/*
 * Swaps a Button's four transition colours between two sets according to
 * InputSystem.ControllerFocused. It applies the colours on enable, and again in Update whenever
 * the cached focus flag no longer matches.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonTransitionColoursOnController : MonoBehaviour
{
	/// <summary>
	/// Cached focus state, so the ColorBlock is rewritten only on the frame focus changes.
	/// </summary>
	private bool controllerFocused;
	public Color normalColour = Color.white;
	public Color highlightColour = Color.white;
	public Color pressedColour = Color.white;
	public Color disabledColour = Color.white;
	public Color controllerNormalColour = Color.white;
	public Color controllerHighlightColour = Color.white;
	public Color controllerPressedColour = Color.white;
	public Color controllerDisabledColour = Color.white;
	private Button button;

	void OnEnable()
	{
		button = GetComponent<Button>();
		controllerFocused = InputSystem.ControllerFocused;
		SetColours();
	}
	
	void Update ()
	{
		if(controllerFocused != InputSystem.ControllerFocused)
		{
			controllerFocused = InputSystem.ControllerFocused;
			SetColours();
		}
	}

	void SetColours()
	{
		// ColorBlock is a struct returned by value, so edits take effect only once it is assigned
		// back to the button.
		ColorBlock cb = button.colors;
		if(!controllerFocused)
		{
			cb.normalColor = normalColour;
			cb.highlightedColor = highlightColour;
			cb.pressedColor = pressedColour;
			cb.disabledColor = disabledColour;
		}
		else
		{
			cb.normalColor = controllerNormalColour;
			cb.highlightedColor = controllerHighlightColour;
			cb.pressedColor = controllerPressedColour;
			cb.disabledColor = controllerDisabledColour;
		}
		button.colors = cb;
	}
}
