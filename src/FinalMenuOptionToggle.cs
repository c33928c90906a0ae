/*
 * Binds a JALVIRIOToggle to one stored boolean option. OnEnable copies the stored value into
 * toggle.isOn, and LateUpdate pushes isOn to ControlsHelp or InputSystem whenever it differs from
 * the last value seen.
 */
using UnityEngine;

public class FinalMenuOptionToggle : MonoBehaviour
{
	public enum Setting
	{
		ControlsHelp,
		GamepadVibration,
		InvertYLook,
		LockCursor,
		ShowCrosshair
	}

	public Setting setting;

	private bool previous;

	private JALVIRIOToggle toggle;

	private void OnEnable()
	{
		toggle = GetComponent<JALVIRIOToggle>();
		SetScrollerToSetting();
		// Taken after isOn is assigned from the stored setting, so that assignment is not later
		// treated as a change to write back.
		previous = toggle.isOn;
	}

	private void LateUpdate()
	{
		if(previous != toggle.isOn)
		{
			// previous now holds the new state and is passed straight through as the option value.
			previous = toggle.isOn;

			switch(setting)
			{
			case Setting.ControlsHelp:
				ControlsHelp.SetHelpVisibility(previous);
				break;

			case Setting.GamepadVibration:
				InputSystem.SetAllowVibration(previous);
				break;

			case Setting.InvertYLook:
				InputSystem.SetInvertControls(previous);
				break;

			case Setting.LockCursor:
				InputSystem.SetConfineCursorInMenus(previous);
				break;

			case Setting.ShowCrosshair:
				InputSystem.SetPermanentCrosshair(previous);
				break;
			}
		}
	}

	private void SetScrollerToSetting()
	{
		switch(setting)
		{
		case Setting.ControlsHelp:
			toggle.isOn = ControlsHelp.ShowControlsHelp;
			break;

		case Setting.GamepadVibration:
			toggle.isOn = InputSystem.AllowVibration;
			break;

		case Setting.InvertYLook:
			toggle.isOn = InputSystem.ControlsInverted;
			break;

		case Setting.LockCursor:
			toggle.isOn = InputSystem.ConfineCursor;
			break;

		case Setting.ShowCrosshair:
			toggle.isOn = InputSystem.PermanentCrosshair;
			break;
		}
	}
}
