/*
 * Puts this component into the static FinalMenuTooltip.HoveredObject slot while the pointer is
 * over it, so the tooltip can read its tip text.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FinalMenuNeedsTip : MonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
{
	public string tip;

	private RectTransform rectTransform;

	private void OnEnable()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		FinalMenuTooltip.HoveredObject = this;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Clears the slot only if this object still holds it, so a late exit does not wipe a newer
		// hover from another element.
		if(FinalMenuTooltip.HoveredObject == this)
		{
			FinalMenuTooltip.HoveredObject = null;
		}
	}
}
