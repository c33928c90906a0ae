/*
 * Sets the Image sprite to the keyboard/mouse sprite when one is set and no controller is focused,
 * otherwise to the PS4 or Xbox icon. It sets the sprite at least once and repeats each frame only
 * while doUpdate is true.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlatformSpecificImage : MonoBehaviour
{
	public Sprite keyboardMouse;

	public Sprite xboxOneIcon;

	public Sprite ps4Icon;

	private Image image;

	public bool doUpdate;

	private IEnumerator Start()
	{
		this.image = base.GetComponent<Image>();
		for (;;)
		{
			if (this.keyboardMouse != null && !InputSystem.ControllerFocused)
			{
				this.image.sprite = this.keyboardMouse;
			}
			else if (InputSystem.UsingPS4Controller)
			{
				this.image.sprite = this.ps4Icon;
			}
			else
			{
				this.image.sprite = this.xboxOneIcon;
			}
			yield return null;
			if (!this.doUpdate)
			{
				break;
			}
		}
		yield break;
	}
}
