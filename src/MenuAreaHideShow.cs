/*
 * Drives a panel's slide-and-fade from a single amount value: 0 to 0.5 is the enter half and 0.5
 * to 1 is the exit half. Show and Hide only set the target amount.
 */
using UnityEngine;

public class MenuAreaHideShow : MonoBehaviour {

	private Vector3 enterOffset = new Vector3(-400, 0, 0);
	private Vector3 exitOffset = new Vector3(-400, 0, 0);
	private float speed = 3.0f;

	[System.NonSerialized]
	public bool showing = false;
	public bool hideOnBackButton = true;

	private Vector3 normalPosition;
	private float amount = 0;
	private float desiredAmount = 0;
	private CanvasGroup canvasGroup;

	void SetupElementsForAmount () {
		// realFac folds both halves onto 0 to 1. For example, amount 0.25 gives realFac 0.5, alpha
		// 0.125 and interpolationFac 0.875, so the panel sits 50 units left of its normal
		// position.
		float realFac = amount * 2.0f;
		bool exiting = false;
		if (realFac > 1.0f) {
			realFac = 2.0f - realFac;
			exiting = true;
		}

		float alphaFac = Mathf.Pow(realFac, 3.0f);
		float interpolationFac = 1.0f - Mathf.Pow(1.0f - realFac, 3.0f);

		if (exiting) {
			transform.localPosition = normalPosition + exitOffset * (1.0f - interpolationFac);
		} else {
			transform.localPosition = normalPosition + enterOffset * (1.0f - interpolationFac);
		}

		canvasGroup.alpha = alphaFac;
		if (amount >= 0.4f && amount <= 0.5f) {
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;
		} else {
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}
	}

	public void Show() {
		desiredAmount = 0.5f;
		showing = true;
	}

	public void Hide() {
		desiredAmount = 1.0f;
		showing = false;
	}
}
