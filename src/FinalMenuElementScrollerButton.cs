/*
 * Relays hover and clicks from one arrow to the parent FinalMenuScrollerButton found on enable.
 * Hover sets that parent's arrowHovered entry at arrowIndex, and a click calls ArrowButtonClicked,
 * where 0 steps back and 1 steps forward.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class FinalMenuElementScrollerButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	FinalMenuScrollerButton scroller;

	public int arrowIndex;

	void OnEnable()
	{
		scroller = GetComponentInParent<FinalMenuScrollerButton>();
	}

	public void OnPointerEnter( PointerEventData eventData )
	{
		scroller.arrowHovered[ arrowIndex ] = true;
	}

	public void OnPointerExit( PointerEventData eventData )
	{
		scroller.arrowHovered[ arrowIndex ] = false;
	}

	[SkipRename]
	public void ButtonClicked()
	{
		scroller.ArrowButtonClicked( arrowIndex );
	}
}
