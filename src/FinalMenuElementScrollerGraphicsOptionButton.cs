/*
 * Relays hover and clicks to the parent FinalMenuScrollerGraphicsOption found on each enable.
 * Pointer enter and exit set its arrowHovered entry at arrowIndex, and ButtonClicked passes
 * arrowIndex to its ArrowButtonClicked.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class FinalMenuElementScrollerGraphicsOptionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	FinalMenuScrollerGraphicsOption scroller;

	public int arrowIndex;

	void OnEnable()
	{
		scroller = GetComponentInParent<FinalMenuScrollerGraphicsOption>();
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
