/*
 * A main menu button that, while selected or highlighted, turns its helper's options transform to
 * a chosen angle and has the shared MicroficheHighlighting highlight the part for its ButtonType.
 * It records itself in MicroficheHighlighting.highlightedButton. When it is still that button but
 * no longer selected or highlighted, Update restores the transform, picks a new random angle and
 * clears every highlight. Pointer enter selects the button, and pointer exit drops its state at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MMButtonOptions : Button {
	
	public enum ButtonType {
		Options,
		Exit,
		Prev,
		Next,
		Play
	}
	MMButtonOptionsHelper buttonHelper;

	MicroficheHighlighting highlighting;

	public bool pointerInside;
	
	float rotationOption = -40;

	protected override void OnEnable() {
		base.OnEnable();

		buttonHelper = GetComponent<MMButtonOptionsHelper>();

		highlighting = Object.FindObjectOfType<MicroficheHighlighting>();

		// The first angle is used until the first de-highlight, and an empty rotationOptions keeps
		// -40 and skips rotating.
		if(buttonHelper.rotationOptions.Length > 0) {
			rotationOption = buttonHelper.rotationOptions[0];
		}
		
		// The rest rotation is captured on each enable so that Update and LateUpdate can reset to
		// it before applying an angle.
		buttonHelper.normalRotation = buttonHelper.optionsButton.localRotation;
	}

	// shortcircuit selection of button on hover
	void Update() {
		if(Application.isPlaying) {
			if(InputSystem.SelectedUIObject() != gameObject) {
				if(!pointerInside && base.currentSelectionState == SelectionState.Highlighted) {
					this.InstantClearState();
					DoStateTransition(SelectionState.Normal, true);
					base.UpdateSelectionState(null);
				}

				if(base.currentSelectionState != SelectionState.Highlighted && InputSystem.SelectedUIObject() != gameObject && MicroficheHighlighting.highlightedButton == this) {
					if(buttonHelper.optionsButton) {
						buttonHelper.optionsButton.localRotation = buttonHelper.normalRotation;
					}

					if(buttonHelper.rotationOptions.Length > 0) {
						rotationOption = buttonHelper.rotationOptions[Random.Range(0, buttonHelper.rotationOptions.Length)];
					}

					highlighting.DeHighlightAll();
				}
			}
		}
	}

	void LateUpdate() {
		if(Application.isPlaying) {
			if(InputSystem.SelectedUIObject() == gameObject || base.currentSelectionState == SelectionState.Highlighted) {
				if(MicroficheHighlighting.highlightedButton != null) {
					if(buttonHelper.optionsButton) {
						// Resetting before Rotate keeps the angle from adding up each frame; with
						// -20 chosen, the transform stays exactly -20 degrees about rotationAxis
						// from its rest rotation.
						buttonHelper.optionsButton.localRotation = buttonHelper.normalRotation;
					}

					if(buttonHelper.rotationOptions.Length > 0) {
						buttonHelper.optionsButton.Rotate(buttonHelper.rotationAxis, rotationOption, Space.Self);
					}
				}

				if(buttonHelper.buttonType == ButtonType.Options) {
					highlighting.HighlightOptions();
				} else if(buttonHelper.buttonType == ButtonType.Exit) {
					highlighting.HighlightExit();
				} else if(buttonHelper.buttonType == ButtonType.Prev) {
					highlighting.HighlightPrev();
				} else if(buttonHelper.buttonType == ButtonType.Next) {
					highlighting.HighlightNext();
				} else if(buttonHelper.buttonType == ButtonType.Play) {
					highlighting.HighlightPlay();
				}

				MicroficheHighlighting.highlightedButton = this;
			}
		}
	}
		
	public override void OnPointerEnter(PointerEventData eventData) {
		pointerInside = true;

		base.OnPointerEnter(eventData);

		InputSystem.SelectUIObject(gameObject);
	}

	public override void OnPointerExit(PointerEventData eventData) {
		pointerInside = false;

		base.OnPointerExit(eventData);
		this.InstantClearState();
		DoStateTransition(SelectionState.Normal, true);
	}
}
