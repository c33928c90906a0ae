/*
 * A Button that shows its state by swapping the material on a 3D renderer and selects itself when
 * the pointer enters. Update drops a leftover highlight when another object is selected and the
 * pointer is outside. In the normal state, an auto button shows the pressed material while the
 * backlight's auto mode is at level 6.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MMButtonMisc : Button {
	public Renderer buttonRenderer;
	public Material normalMaterial;
	public Material highlightMaterial;
	public Material pressedMaterial;

	public bool isAutoButton;

	MicroficheBacklight backlight;

	public bool pointerInside;

	protected override void OnEnable() {
		base.OnEnable();

		// This is null when there is no backlight in the scene, and LateUpdate reads it for auto
		// buttons.
		backlight = Object.FindObjectOfType<MicroficheBacklight>();
	}

	// shortcircuit selection of button on hover
	void Update() {
		if(Application.isPlaying && InputSystem.SelectedUIObject() != gameObject && base.currentSelectionState == SelectionState.Highlighted) {
			if(!pointerInside) {
				this.InstantClearState();
				DoStateTransition(SelectionState.Normal, true);
				base.UpdateSelectionState(null);
			}
		}
	}

	void LateUpdate() {
		if(!Application.isPlaying) {
			return;
		}
		
		if(base.currentSelectionState == SelectionState.Normal) {
			buttonRenderer.sharedMaterial = isAutoButton && backlight.auto && backlight.autoLevel == 6 ? pressedMaterial : normalMaterial;
		} else if(base.currentSelectionState == SelectionState.Highlighted) {
			buttonRenderer.sharedMaterial = highlightMaterial;
		} else if(base.currentSelectionState == SelectionState.Pressed) {
			buttonRenderer.sharedMaterial = pressedMaterial;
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
		// On exit the state is cleared at once instead of waiting for the next Update.
		this.InstantClearState();
		DoStateTransition(SelectionState.Normal, true);
	}
}
