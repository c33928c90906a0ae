/*
 * Runs a tab strip whose three buttons show a window of up to three tabs out of tabObjects, with
 * only the current tab's object active. SetToTabIndex is the one place that changes the current
 * tab, relabels the buttons and toggles the arrows and gamepad hints. The Get*TabIndex helpers
 * work out the window, and each button handler maps a click to the tab its button shows.
 * LateUpdate handles gamepad stepping and redraws the highlights each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabMenu : MonoBehaviour {

	public string[] tabNames;
	public GameObject[] tabObjects;
	public int currentTabIndex = 1;

	[Header("Prefab Stuff")]
	public GameObject leftArrow, rightArrow;
	public GameObject leftGamepadButton, rightGamepadButton;
	public JALVIRIOButton leftTabButton;
	public Text leftTextSmall, leftTextLarge;
	public JALVIRIOButton centerTabButton;
	public Text centerTextSmall, centerTextLarge;
	public JALVIRIOButton rightTabButton;
	public Text rightTextSmall, rightTextLarge;
	public CanvasGroup requireCanvasGroupAlpha = null;

	public Color highlightedTextColour = Color.white;
	public Color selectedTextColour = Color.white;
	public Color unselectedTextColour = Color.white;

	void Awake() {
		if (currentTabIndex > tabObjects.Length) {
			Debug.LogError("Fix this dummy");
			currentTabIndex = 0;
		}

		// All labels start hidden; LateUpdate enables the small or the large variant for each
		// button.
		leftTextSmall.enabled = false;
		leftTextLarge.enabled = false;
		centerTextSmall.enabled = false;
		centerTextLarge.enabled = false;
		rightTextSmall.enabled = false;
		rightTextLarge.enabled = false;

		SetToTabIndex(currentTabIndex);
	}

	void OnEnable() {
		SetToTabIndex(currentTabIndex);
	}

	void LateUpdate() {
		// Input and highlight updates pause while the buttons' parent is inactive or the required
		// canvas group has alpha below 1.
		if (!leftTabButton.transform.parent.gameObject.activeSelf || (requireCanvasGroupAlpha != null && requireCanvasGroupAlpha.alpha < 1)) {
			return;
		}

		if (InputSystem.GetButtonDown(32)) {
			MoveLeftOneTab();
		}
		if (InputSystem.GetButtonDown(33)) {
			MoveRightOneTab();
		}

		int leftTab = GetLeftTabIndex();
		int centerTab = GetCenterTabIndex();
		int rightTab = GetRightTabIndex();

		bool highlightLeft = leftTabButton.IsHighlighted() || leftTabButton.IsBeingPressed();
		bool highlightCenter = centerTabButton.IsHighlighted() || centerTabButton.IsBeingPressed();
		bool highlightRight = rightTabButton.IsHighlighted() || rightTabButton.IsBeingPressed();

		bool isLeftSelected = currentTabIndex == leftTab;
		bool isCenterSelected = currentTabIndex == centerTab;
		bool isRightSelected = currentTabIndex == rightTab;

		leftTabButton.GetComponent<Image>().enabled = highlightLeft || isLeftSelected;
		centerTabButton.GetComponent<Image>().enabled = highlightCenter || isCenterSelected;
		rightTabButton.GetComponent<Image>().enabled = highlightRight || isRightSelected;

		// The selected tab shows its large label; every other tab shows its small label, coloured
		// by highlight.
		if (!isLeftSelected) {
			leftTextSmall.enabled = true;
			leftTextLarge.enabled = false;
			leftTextSmall.color = (highlightLeft ? highlightedTextColour : unselectedTextColour);
		} else {
			leftTextSmall.enabled = false;
			leftTextLarge.enabled = true;
		}

		if (!isCenterSelected) {
			centerTextSmall.enabled = true;
			centerTextLarge.enabled = false;
			centerTextSmall.color = (highlightCenter ? highlightedTextColour : unselectedTextColour);
		} else {
			centerTextSmall.enabled = false;
			centerTextLarge.enabled = true;
		}

		if (!isRightSelected) {
			rightTextSmall.enabled = true;
			rightTextLarge.enabled = false;
			rightTextSmall.color = (highlightRight ? highlightedTextColour : unselectedTextColour);
		} else {
			rightTextSmall.enabled = false;
			rightTextLarge.enabled = true;
		}
	}

	public void SetToTabIndex(int tabIndex) {
		// Clearing the UI selection on a real change keeps no element of the previous tab, whose
		// object is about to be deactivated, selected.
		if (currentTabIndex != tabIndex) {
			InputSystem.SelectUIObject(null);
		}
		currentTabIndex = tabIndex;

		int numTabs = tabObjects.Length;
		// With two tabs only the left and center buttons are used, so the right button and both
		// arrows are hidden.
		if (numTabs == 2) {
			leftTextSmall.text = tabNames[0];
			leftTextLarge.text = tabNames[0];
			centerTextSmall.text = tabNames[1];
			centerTextLarge.text = tabNames[1];
			rightTabButton.gameObject.SetActive(false);
			leftGamepadButton.SetActive(currentTabIndex > 0);
			rightGamepadButton.SetActive(currentTabIndex < 1);
			leftArrow.SetActive(false);
			rightArrow.SetActive(false);
		} else {
			int leftTab = GetLeftTabIndex();
			int centerTab = GetCenterTabIndex();
			int rightTab = GetRightTabIndex();

			if (leftTextLarge && leftTab >= 0) {
				leftTextSmall.text = tabNames[leftTab];
				leftTextLarge.text = tabNames[leftTab];
			}
			if (centerTextLarge) {
				centerTextSmall.text = tabNames[centerTab];
				centerTextLarge.text = tabNames[centerTab];
			}

			if (rightTextLarge && leftTab < tabNames.Length) {
				rightTextSmall.text = tabNames[rightTab];
				rightTextLarge.text = tabNames[rightTab];
			}

			// Arrows appear only with more than three tabs, and only on a side where a lower or
			// higher tab exists.
			leftArrow.SetActive(currentTabIndex > 0 && numTabs > 3);
			rightArrow.SetActive(currentTabIndex < numTabs - 1 && numTabs > 3);
			leftGamepadButton.SetActive(currentTabIndex > 0);
			rightGamepadButton.SetActive(currentTabIndex < numTabs - 1);
		}

		for (int i = 0; i < numTabs; ++i) {
			tabObjects[i].SetActive(i == currentTabIndex);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void MoveLeftOneTab() {
		// Stepping stops at either end; there is no wrap-around.
		int newTabIndex = currentTabIndex - 1;
		if (newTabIndex >= 0) {
			SetToTabIndex(newTabIndex);
		}
	}
		
	[Beebyte.Obfuscator.SkipRename]
	public void MoveRightOneTab() {
		int numTabs = tabObjects.Length;
		if (currentTabIndex + 1 < numTabs) {
			SetToTabIndex(currentTabIndex + 1);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void LeftTabButtonPressed() {
		int newTabIndex = currentTabIndex - 1;

		int numTabs = tabObjects.Length;
		// The left button shows tab 0 unless the window has scrolled; on the last tab the window
		// is clamped, so the left button shows the current tab minus 2.
		if (numTabs <= 3) {
			newTabIndex = 0;
		} else if (currentTabIndex == numTabs - 1) {
			--newTabIndex;
		}

		if (newTabIndex != currentTabIndex && newTabIndex >= 0) {
			SetToTabIndex(newTabIndex);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void CenterTabButtonPressed() {
		// When the current tab sits on the left button, the center button shows the next tab; when
		// it sits on the right button, the center button shows the previous tab.
		if (GetLeftTabIndex() == currentTabIndex) {
			SetToTabIndex(currentTabIndex + 1);
		} else if (GetRightTabIndex() == currentTabIndex) {
			SetToTabIndex(currentTabIndex - 1);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void RightTabButtonPressed() {
		int newTabIndex = currentTabIndex + 1;

		int numTabs = tabObjects.Length;
		// From tab 0 the window is 0, 1, 2, so the right button shows the current tab plus 2;
		// otherwise it shows the current tab plus 1.
		if (currentTabIndex == 0) {
			++newTabIndex;
		}

		if (newTabIndex != currentTabIndex && newTabIndex < numTabs) {
			SetToTabIndex(newTabIndex);
		}
	}

	/// <summary>
	/// Window start, for example with 6 tabs: current 0 or 1 gives 0, current 3 gives 2, and
	/// current 4 or 5 clamps to 3, so the window is 3, 4, 5.
	/// </summary>
	int GetLeftTabIndex() {
		int numTabs = tabObjects.Length;
		if (numTabs > 3 && currentTabIndex > 1) {
			if (currentTabIndex >= numTabs - 2) {
				return numTabs - 3;
			} else {
				return currentTabIndex - 1;
			}
		} else {
			return 0;
		}
	}

	int GetCenterTabIndex() {
		int numTabs = tabObjects.Length;
		if (numTabs > 3 && currentTabIndex > 1) {
			if (currentTabIndex >= numTabs - 2) {
				return numTabs - 2;
			} else {
				return currentTabIndex;
			}
		} else {
			return 1;
		}
	}

	int GetRightTabIndex() {
		int numTabs = tabObjects.Length;
		if (numTabs > 3 && currentTabIndex > 1) {
			if (currentTabIndex >= numTabs - 2) {
				return numTabs - 1;
			} else {
				return currentTabIndex + 1;
			}
		} else {
			// With fewer than three tabs this caps at the last index, so 2 tabs give 1.
			return Mathf.Min(2, numTabs - 1);
		}
	}
}
