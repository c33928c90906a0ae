/*
 * Binds a two-position scroller to one stored boolean option. On enable the scroller is set from
 * the stored value; after that, each index change is written back through ControlsHelp or
 * InputSystem, with index 1 meaning on and any other index meaning off.
 */
using UnityEngine;

public class FinalMenuOptionScrollToggle : MonoBehaviour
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

	private FinalMenuScrollerButton scroller;

	private int previousIndex = -1;

	private void OnEnable()
	{
		scroller = GetComponent<FinalMenuScrollerButton>();
		SetScrollerToSetting();
		// Recorded after the sync, so the first LateUpdate does not treat the initial SetToIndex
		// as a user change and write the value back.
		previousIndex = scroller.index;
	}

	private void LateUpdate()
	{
		// Changes are found by polling the index every frame rather than by events, so a change is
		// applied at most one frame late.
		if(previousIndex != scroller.index)
		{
			previousIndex = scroller.index;

			switch(setting)
			{
			case Setting.ControlsHelp:
				ControlsHelp.SetHelpVisibility(scroller.index == 1);
				break;

			case Setting.GamepadVibration:
				InputSystem.SetAllowVibration(scroller.index == 1);
				break;

			case Setting.InvertYLook:
				InputSystem.SetInvertControls(scroller.index == 1);
				break;

			case Setting.LockCursor:
				InputSystem.SetConfineCursorInMenus(scroller.index == 1);
				break;

			case Setting.ShowCrosshair:
				InputSystem.SetPermanentCrosshair(scroller.index == 1);
				break;
			}
		}
	}

	private void SetScrollerToSetting()
	{
		switch(setting)
		{
		case Setting.ControlsHelp:
			scroller.SetToIndex(ControlsHelp.ShowControlsHelp ? 1 : 0);
			break;

		case Setting.GamepadVibration:
			scroller.SetToIndex(InputSystem.AllowVibration ? 1 : 0);
			break;

		case Setting.InvertYLook:
			scroller.SetToIndex(InputSystem.ControlsInverted ? 1 : 0);
			break;

		case Setting.LockCursor:
			scroller.SetToIndex(InputSystem.ConfineCursor ? 1 : 0);
			break;

		case Setting.ShowCrosshair:
			scroller.SetToIndex(InputSystem.PermanentCrosshair ? 1 : 0);
			break;
		}
	}
}
