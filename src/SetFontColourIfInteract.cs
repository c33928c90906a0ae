/*
 * Each LateUpdate colours the Text by whether the Selectable is interactable.
 */
using UnityEngine.UI;
using UnityEngine;

public class SetFontColourIfInteract : MonoBehaviour
{
	public Selectable selectable;
	public Text text;

	public Color interactable = Color.white;
	public Color notInteractable = new Color(0.6f, 0.6f, 0.6f, 1.0f);

	void OnEnable()
	{
		// Inspector references are kept, and lookups fill only the empty ones; OnValidate does the
		// same in the editor.
		if(!text)
			text = GetComponentInChildren<Text>();
		if(!selectable)
			selectable = GetComponent<Selectable>();
	}

	private void OnValidate()
	{
		if(!text)
			text = GetComponentInChildren<Text>();
		if(!selectable)
			selectable = GetComponent<Selectable>();
	}

	void LateUpdate()
	{
		if(selectable.interactable)
		{
			SetIfDifferent(interactable);
		}
		else
		{
			SetIfDifferent(notInteractable);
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
