/*
 * Each late frame, while paused, reselects a menu element if none is selected or a recheck is
 * flagged, and hides or shows the HUD through its CanvasGroup alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GameHUD : MonoBehaviour {

	CanvasGroup canvasGroup;

	bool isShowing = true;

	void OnEnable () {
		canvasGroup = GetComponent<CanvasGroup>();
	}

	void LateUpdate () {
		if (GameManager.Paused) {
			if (InputSystem.SelectedUIObject() == null || FinalMenuSelectElement.RequireCheck) {
				FinalMenuSelectElement.SelectElement();
			}
		}

		if (isShowing) {
			if (GameManager.DeadOrWon || (GameManager.IsArena && (GameManager.ArenaEnd || !Arena.CombatStarted))) {
				canvasGroup.alpha = 0;
				isShowing = false;
			}
		}

		// This test is the exact negation of the hide test above, so the HUD returns as soon as
		// those conditions clear.
		if (!isShowing) {
			if (!GameManager.DeadOrWon && (!GameManager.IsArena || (!GameManager.ArenaEnd && Arena.CombatStarted))) {
				canvasGroup.alpha = 1;
				isShowing = true;
			}
		}
	}

}
