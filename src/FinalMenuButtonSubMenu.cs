/*
 * Fades a sub-menu fully in while its parent button is selected, and to a faint preview while the
 * parent is only highlighted or pressed. On the frame selection begins, focus moves to
 * firstButtonInMenu. The UI cancel button deselects the parent and returns focus to it. The group
 * takes input only while the parent is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuButtonSubMenu : MonoBehaviour
{
	public FinalMenuButton parentMenuButton;
	JALVIRIOButton parentJALVIRIOButton;
	public CanvasGroup canvasGroup;
	float alpha = 0f;
	bool wasShowing = false;

	float semiShowAlpha = 0.04f;

	float fadeSpeed = 5.5f;
	float fadeSpeedSemi = 3f;

	public GameObject firstButtonInMenu;

    void OnEnable()
	{
		this.parentJALVIRIOButton = parentMenuButton.GetComponent<JALVIRIOButton>();
		if (!canvasGroup)
		{
			canvasGroup = this.GetComponentInChildren<CanvasGroup>();
		}
		canvasGroup.alpha = 0f;
	}

	void Update()
	{
		bool showSubMenu = parentMenuButton.Selected;
		
		if (showSubMenu && !wasShowing)
		{
			InputSystem.SelectUIObject(firstButtonInMenu);
		}
		wasShowing = showSubMenu;
		
		// Pressing counts as semi-show even while selected, but dest then stays 1 because the
		// selected check comes first.
		bool semiShow = (!showSubMenu && this.parentJALVIRIOButton.IsHighlighted()) || this.parentJALVIRIOButton.IsBeingPressed();
		
		if (showSubMenu && InputSystem.GetButtonDown(InputSystem.ActionUICancel))
		{
			this.parentMenuButton.Selected = false;
			InputSystem.SelectUIObject(parentMenuButton.gameObject);
		}
		
		this.canvasGroup.interactable = showSubMenu;
		this.canvasGroup.blocksRaycasts = showSubMenu;

		float dest = 0f;
		if (showSubMenu)
		{
			dest = 1f;
		}
		else if (semiShow)
		{
			dest = this.semiShowAlpha;
		}
		
		if (dest > 0f && alpha < dest)
		{
			// Rising uses the slower fadeSpeedSemi of 3, so a full reveal takes about 1/3 second.
			// The 0.04 preview target eases to a visible alpha of about 1 - 0.96^3 ≈ 0.115.
			this.alpha = Mathf.Clamp(alpha + (Time.deltaTime * fadeSpeedSemi), 0f, dest);
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		else if (dest > 0f && alpha > dest)
		{
			this.alpha = Mathf.Clamp(alpha - (Time.deltaTime * fadeSpeedSemi), dest, 1f);
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
		else if (dest == 0f && alpha > 0f)
		{
			this.alpha = Mathf.Clamp01(alpha - (Time.deltaTime * fadeSpeed));
			this.canvasGroup.alpha = 1f - Mathf.Pow(1f - alpha, 3f);
		}
	}
}
