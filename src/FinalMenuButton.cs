/*
 * Animates one menu button and tracks its selection. It registers with FinalMenu in Start and
 * reports clicks there, and FinalMenu deselects the others. Each LateUpdate fades its canvas group
 * in while the button is selected, highlighted or pressed, and out otherwise. It also plays the
 * rollover sound on the frame highlighting begins and drops selection once the linked area stops
 * showing.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;

[RequireComponent(typeof(JALVIRIOButton))]
public class FinalMenuButton : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	public bool playRolloverSound = true;
	
	Text selectedText;
	public bool Selected
	{
		get { return selected; }
		// Only a change of value touches the linked area, so assigning the same value never shows
		// or hides it again.
		set
		{
			bool prevSelected = selected;
			selected = value;
			if (showPanelIfSelected)
			{
				if (selected && !prevSelected)
				{
					showPanelIfSelected.Show();
				}
				else if (!selected && prevSelected)
				{
					showPanelIfSelected.Hide();
				}
			}
		}
	}
	bool selected = false;
	float alpha = 0f;
	JALVIRIOButton jalvirioButton;
	public MenuAreaHideShow showPanelIfSelected;

	bool wasHighlighted;

	float fadeSpeed = 8f;

    private void OnEnable()
	{
		if (!canvasGroup)
		{
			canvasGroup = this.GetComponentInChildren<CanvasGroup>();
		}
		canvasGroup.alpha = 0f;
		selectedText = canvasGroup.GetComponentInChildren<Text>();
		this.jalvirioButton = GetComponent<JALVIRIOButton>();
		if (Application.isPlaying)
		{
			// Removing before adding keeps repeated enables from attaching ButtonClicked more than
			// once.
			this.jalvirioButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.ButtonClicked));
			this.jalvirioButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.ButtonClicked));
		}
	}

	void Start()
	{
		FinalMenu.Instance.AddFinalMenuButton(this);
	}

	void LateUpdate()
	{
		bool show = selected || this.jalvirioButton.IsHighlighted() || this.jalvirioButton.IsBeingPressed();
		if (playRolloverSound && !wasHighlighted && this.jalvirioButton.IsHighlighted())
		{
			FinalMenu.RolloverSound();
		}
		wasHighlighted = this.jalvirioButton.IsHighlighted();

		const float destAlpha = 1f;
		
		if (show && alpha < destAlpha)
		{
			this.alpha = Mathf.Clamp(alpha + (Time.deltaTime * fadeSpeed), 0f, destAlpha);
			// A cubic ease-out of the linear alpha: at alpha 0.5 the group shows 1 - 0.5^3 =
			// 0.875. With fadeSpeed 8 a full fade takes about 1/8 second.
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		else if (show && alpha > destAlpha)
		{
			this.alpha = Mathf.Clamp(alpha - (Time.deltaTime * fadeSpeed), 0f, destAlpha);
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		else if (!show && alpha > 0f)
		{
			this.alpha = Mathf.Clamp01(alpha - (Time.deltaTime * fadeSpeed));
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		
		if (selectedText.enabled != show)
		{
			selectedText.enabled = show;
		}

		// If the linked area hides by other means, selection is dropped through FinalMenu so that
		// all buttons stay consistent.
		if (showPanelIfSelected && Selected && !showPanelIfSelected.showing)
		{
			if (FinalMenu.Instance)
				FinalMenu.Instance.SelectFinalMenuButton(null);
			else
				Selected = false;
		}
	}
	
	[SkipRename]
	public void ButtonClicked()
	{
		FinalMenu.SelectSound();
		FinalMenu.Instance.SelectFinalMenuButton(this);
	}
}
