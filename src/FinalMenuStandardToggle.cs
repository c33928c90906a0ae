/*
 * A menu toggle whose highlight CanvasGroup fades toward a target set by both hover and on/off
 * state, with a rollover sound when highlight starts. Setup, run from OnValidate and OnEnable,
 * copies the label into both texts and makes sure ToggleChanged is registered once on the
 * JALVIRIOToggle in play mode. ToggleChanged plays the select sound and runs clickCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FinalMenuStandardToggle : FinalMenuElement, IPointerExitHandler, IPointerEnterHandler
{
	public CanvasGroup canvasGroup;

	public string label;
	
	public Text text1;
	public Text text2;

	public delegate void ButtonClickedCallback();
	public ButtonClickedCallback clickCallback;
	
	private bool highlighted;
	private bool wasHighlighted;
	private float alpha;
	
	public bool playRolloverSound = true;
	public bool playClickSound = true;

	void OnValidate()
	{
		Setup();
	}
	
	void OnEnable()
	{
		Setup();
	}

	public void Setup()
	{
		highlighted = false;
		alpha = 0.0f;

		if (!canvasGroup)
		{
			canvasGroup = GetComponentInChildren<CanvasGroup>();
		}

		canvasGroup.alpha = 0.0f;

		if (text1)
		{
			text1.text = label;
		}
		if(text2)
		{
			text2.text = label;
		}

		jalvirioToggle = GetComponent<JALVIRIOToggle> ();
		// Same restart-and-stop scan as the standard button, applied to the toggle's value-changed
		// event.
		for (int c = jalvirioToggle.onValueChanged.GetPersistentEventCount (), i = 0; i < c; i++) {
			if (jalvirioToggle.onValueChanged.GetPersistentTarget(i) == this) {
				jalvirioToggle.onValueChanged.RemoveListener ((UnityEngine.Events.UnityAction<bool>)ToggleChanged);
				i = -1;
				int newCount = jalvirioToggle.onValueChanged.GetPersistentEventCount ();
				if (newCount == c) {
					break;
				}
				c = newCount;
			}
		}
		if (Application.isPlaying) {
			jalvirioToggle.onValueChanged.RemoveListener (ToggleChanged);
			jalvirioToggle.onValueChanged.AddListener (ToggleChanged);
		}
	}

	private float fadeSpeed = 8.0f;
	private JALVIRIOToggle jalvirioToggle;

	void LateUpdate()
	{
		highlighted = jalvirioToggle.IsHighlighted();
		
		if (playRolloverSound
		    && !wasHighlighted && highlighted) {
			FinalMenu.RolloverSound ();
		}
		wasHighlighted = highlighted;

		// Targets: not highlighted and on 1.0, not highlighted and off 0.0, highlighted and on
		// 0.2, highlighted and off 0.07.
		float alphaTarget = highlighted ? (jalvirioToggle.isOn ? 0.2f : 0.07f) : (jalvirioToggle.isOn ? 1.0f : 0.0f);
		if (alpha < alphaTarget)
		{
			alpha = Mathf.Clamp(alpha + Time.unscaledDeltaTime * fadeSpeed , 0.0f, alphaTarget);
			canvasGroup.alpha = 1.0f - Mathf.Pow(1.0f - alpha, 3.0f);
			// text2 shows only when the target is above 0.5, which is only the unhighlighted on
			// state.
			text2.enabled = alphaTarget > 0.5f;
		}
		else if (alpha > alphaTarget)
		{
			// Clamping at the target stops the fade exactly there instead of overshooting below
			// it.
			alpha = Mathf.Clamp(alpha - Time.unscaledDeltaTime * fadeSpeed, alphaTarget, 1.0f);
			canvasGroup.alpha = 1.0f - Mathf.Pow(1.0f - alpha, 3.0f);
			text2.enabled = alphaTarget > 0.5f;
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ToggleChanged( bool value )
	{
		if( playClickSound )
		{
			FinalMenu.SelectSound();
		}

		if(clickCallback != null)
		{
			clickCallback();
		}
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		highlighted = true;
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		highlighted = false;
	}
}
