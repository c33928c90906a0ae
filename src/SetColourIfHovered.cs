/*
 * Tints a Graphic with highlightedColour while the pointer is over this object and offColour
 * otherwise, and resets it to offColour each time the component is enabled.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class SetColourIfHovered : MonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
{
	public Graphic graphic;
	public Color offColour = new Color(0.6f, 0.6f, 0.6f, 1.0f);
	public Color highlightedColour = Color.white;

	void OnEnable()
	{
		SetIfDifferent(offColour);
	}

	private void SetIfDifferent(Color colour)
	{
		if(graphic.color != colour)
		{
			graphic.color = colour;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		SetIfDifferent(highlightedColour);
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		SetIfDifferent(offColour);
	}
}
