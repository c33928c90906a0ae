/*
 * A menu button that fades a highlight CanvasGroup in and out while the attached JALVIRIOButton is
 * highlighted and plays a rollover sound when highlight starts. A click plays either the select
 * sound or the back sound, then runs clickCallback. Setup runs from OnValidate and OnEnable; it
 * finds the button and highlight group, pushes the label and alignment into both texts, and
 * registers ButtonClicked once in play mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FinalMenuStandardButton : FinalMenuElement, IPointerExitHandler, IPointerEnterHandler
{
	public CanvasGroup canvasGroup;

	public string label;
	public TextAnchor textAlignment = TextAnchor.MiddleCenter;
	
	public Text text1;
	public Text text2;
	public bool useBackSoundForClick = false;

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

	/// <summary>
	/// Both texts are updated at once so they always show the same label.
	/// </summary>
	public string Label
	{
		get { return label; }
		set 
		{ 
			label = value;
			if (text1)
			{
				text1.text = label;
			}
			if(text2)
			{
				text2.text = label;
			}
		}
	}
	
	public void Setup()
	{
		//returns the object if it is on the same gameobject as this script
		jalvirioButton = GetComponent<JALVIRIOButton>();
		
		highlighted = false;
		alpha = 0.0f;

		if (!canvasGroup)
		{
			canvasGroup = GetComponentInChildren<CanvasGroup>();
		}

		if (canvasGroup)
		{
			canvasGroup.alpha = 0.0f;
		}

		if (text1)
		{
			text1.alignment = textAlignment;
			text1.text = label;
		}
		if(text2)
		{
			text2.alignment = textAlignment;
			text2.text = label;
		}

		//this stuff adds or removes "on click" events from the unity insepctor
		for (int c = jalvirioButton.onClick.GetPersistentEventCount (), i = 0; i < c; i++) {
			if (jalvirioButton.onClick.GetPersistentTarget(i) == this) {
				jalvirioButton.onClick.RemoveListener (ButtonClicked);
				i = -1;
				int newCount = jalvirioButton.onClick.GetPersistentEventCount ();
				if (newCount == c) {
					break;
				}
				c = newCount;
			}
		}
		if (Application.isPlaying) {
			// Removing before adding leaves exactly one runtime ButtonClicked listener however
			// often Setup runs.
			jalvirioButton.onClick.RemoveListener (ButtonClicked);
			jalvirioButton.onClick.AddListener (ButtonClicked);
		}
	}

	private float fadeSpeed = 8.0f;
	private JALVIRIOButton jalvirioButton;
	
	void LateUpdate()
	{
		// A non-interactable button never counts as highlighted, so it neither fades in nor plays
		// the rollover sound.
		highlighted = (jalvirioButton.interactable && jalvirioButton.IsHighlighted());
		
		if (playRolloverSound
		    && !wasHighlighted && highlighted) {
			FinalMenu.RolloverSound ();
		}
		wasHighlighted = highlighted;

		float alphaTarget = 1.0f;
		if (highlighted && alpha < alphaTarget)
		{
			// Same easing as the other menu rows: linear progress over 0.125 s, shown through an
			// ease-out cubic.
			alpha = Mathf.Clamp(alpha + Time.unscaledDeltaTime * fadeSpeed , 0.0f, alphaTarget);
			if (canvasGroup) {
				canvasGroup.alpha = 1.0f - Mathf.Pow(1.0f - alpha, 3.0f);
			}
		}
		else if (!highlighted && alpha > 0.0f)
		{
			alpha = Mathf.Clamp01(alpha - Time.unscaledDeltaTime * fadeSpeed);
			if (canvasGroup) {
				canvasGroup.alpha = 1.0f - Mathf.Pow(1.0f - alpha, 3.0f);
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonClicked()
	{
		// playClickSound gates both sounds; useBackSoundForClick only picks which one.
		if( playClickSound && !useBackSoundForClick )
		{
			FinalMenu.SelectSound();
		}
		else if( playClickSound && useBackSoundForClick )
		{
			FinalMenu.BackSound();
		}

		if(clickCallback != null)
		{
			clickCallback();
		}
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		// Overwritten from the button state in the next LateUpdate.
		highlighted = true;
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		highlighted = false;
	}
}
