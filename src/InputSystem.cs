/*
 * Wraps the first Rewired player as a static input layer for the rest of the game. OnEnable caches
 * that player, fills the display-name substitutions and loads the player settings through
 * SettingsManager. Update then runs each frame: it counts down controller vibration and switches
 * ControllerFocused between joystick and keyboard/mouse input. The static queries forward to the
 * cached player, and GetInputName and Vibrate read ControllerFocused to decide which device to
 * use. The Set methods save a setting and update the matching static field in one step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class InputSystem : MonoBehaviour 
{
	// Player Configurable Settings
	public const string SettingInvertedControls = "InvertControls";
	public const string SettingAllowVibration = "AllowVibration";
	public const string SettingPermanentCrosshair = "PermanentCrosshair";
	public const string SettingConfineCursor = "ConfineCursor";
	public const string SettingMouseSensitivity = "MouseSensitivity";

	// Player controller names
	private const string PlaystationControllerName1 = "dualshock";
	private const string PlaystationControllerName2 = "playstation";

	// Action Map (Control Groups)
	public const int MapDefault = 0;
	public const int MapMenu = 1;
	public const int MapGlobal = 2;

	// Actions (Functions that can be bound to keys)

	public const int ActionMoveForward = 0;
	public const int ActionStrafe = 1;
	public const int ActionAttack = 2;
	public const int ActionPickUp = 3;
	public const int ActionDrop = 4;
	public const int ActionThrow = 5;
	public const int ActionKick = 6;
	public const int ActionBlock = 7;
	public const int ActionLookLeftRight = 8;
	public const int ActionLookUpDown = 9;
	public const int ActionRun = 10;
	public const int ActionJump = 11;

	public const int ActionCrouch = 23;

	public const int ActionPower = 18;
	public const int ActionPause = 20;
	public const int ActionPowerVertical = 21;
	public const int ActionPowerHorizontal = 22;

	public const int ActionPower1 = 29;
	public const int ActionPower2 = 30;
	public const int ActionPower3 = 31;

	public const int ActionUIHorizontal = 14;
	public const int ActionUIVertical = 15;
	public const int ActionUISubmit = 16;
	public const int ActionUICancel = 17;
	public const int ActionUITogglePlayMode = 24;
	public const int ActionUIToggleMultiplayer = 25;
	public const int ActionUIRightScrollUpDown = 26;
	public const int ActionUIRightScrollLeftRight = 27;
	public const int ActionUIApplyChanges = 28;

	public const int ActionUITabLeft = 32;
	public const int ActionUITabRight = 33;

	public static float JoystickSensitivity = 1000.0f;
	public static float MouseSensitivity = 1.0f;

	// configuration
	public static bool AllowVibration = true;
	/// <summary>
	/// Seconds of vibration left; Update counts it down with unscaled time, so a timeScale of zero
	/// does not hold the motors on.
	/// </summary>
	private static float VibrationTime = 0f;
	public static bool PermanentCrosshair = false;
	public static bool ConfineCursor = true;

	/// <summary>
	/// True while the latest detected input came from a joystick; Update sets it, and GetInputName
	/// and Vibrate branch on it.
	/// </summary>
	public static bool ControllerFocused = false;
	public static bool ControlsInverted = false;
	/// <summary>
	/// Updated only when a joystick button press switches focus; switching by stick movement leaves
	/// the previous value.
	/// </summary>
	public static bool UsingPS4Controller = false;

	private static int NumFramesMouseMovedWithController = 0;

	private static Player Player1;
	private const string EmptyString = "";

	/// <summary>
	/// Maps Rewired element names to the text GetInputName returns, e.g. "R2 +" is shown as "R2".
	/// </summary>
	private static Dictionary<string, string> ReplaceInputDisplayNames = new Dictionary<string, string>(10);

	private void OnEnable() 
	{
		// Keeps this object alive across scene loads, so the cached player and settings persist.
		DontDestroyOnLoad(gameObject);
		// Every static accessor below uses Player1, so none of them can be called before this
		// OnEnable has run.
		Player1 = ReInput.players.GetPlayer(0);

		// Trigger display names
		ReplaceInputDisplayNames["Left Trigger +"] = "Left Trigger";
		ReplaceInputDisplayNames["Right Trigger +"] = "Right Trigger";
		ReplaceInputDisplayNames["L2 +"] = "L2"; // Dualshock 4
		ReplaceInputDisplayNames["R2 +"] = "R2"; // Dualshock 4

		// Load settings
		SettingsManager.SetDefaultSetting(SettingAllowVibration, true);
		AllowVibration = SettingsManager.GetBool(SettingAllowVibration);

		SettingsManager.SetDefaultSetting(SettingInvertedControls, false);
		ControlsInverted = SettingsManager.GetBool(SettingInvertedControls);

		SettingsManager.SetDefaultSetting(SettingPermanentCrosshair, false);
		PermanentCrosshair = SettingsManager.GetBool(SettingPermanentCrosshair);

		SettingsManager.SetDefaultSetting(SettingConfineCursor, true);
		ConfineCursor = SettingsManager.GetBool(SettingConfineCursor);
		
		SettingsManager.SetDefaultSetting(SettingMouseSensitivity, 1f);
		MouseSensitivity = SettingsManager.GetFloat(SettingMouseSensitivity);
		// Later changes to the sensitivity made through SettingsManager reach MouseSensitivity
		// through this handler; the other settings change only through the Set methods below.
		SettingsManager.RegisterHandler(SettingMouseSensitivity, MouseSensitivityChanged);
		
		//reset controls on version change to get new actions
		if (PaintTheTownRed.FirstRunOfVersion() && !PaintTheTownRed.RuntimeVersion.StartsWith("Coop") && PaintTheTownRed.LastRunVersionWasEarlierThan("0.5.3"))
		{
			Debug.Log("First run of version post 0.5.3. Resetting controls for new actions.");

			// Reloads the default maps for the controller type of each existing map, which
			// discards the player's custom bindings; a type with several maps is reloaded once per
			// map.
			var maps = Player1.controllers.maps.GetAllMaps();
			foreach (var map in maps)
			{
				Player1.controllers.maps.LoadDefaultMaps(map.controllerType);
			}

			// Save to disk
			if (ReInput.userDataStore != null) 
			{
				// Saving only when a data store exists makes the reset persist across sessions.
				ReInput.userDataStore.Save();
			}
		}
	}

	void Update()
	{
		//stop vibration after time is up
		if (VibrationTime > 0f)
		{
			VibrationTime -= Time.unscaledDeltaTime;
			// Vibration also stops early when it is disabled or focus moves to keyboard/mouse. For
			// example, Vibrate(1, 1, 0.5f) at 60 fps stops after about 30 frames.
			if (!AllowVibration || !ControllerFocused || VibrationTime <= 0f)
			{
				VibrationTime = 0f;
				StopVibration();
			}
		}

		// A joystick takes focus when any of its first three axes exceeds 0.25 in magnitude, or
		// when any of its buttons was pressed within the last 0.2 s; the loop checks every
		// joystick.
		if (!ControllerFocused)
		{
			//determine if controller was pressed instead of using keyboard/mouse
			var joysticks = Player1.controllers.joystickCount;
			if (joysticks > 0)
			{
				var sticks = Player1.controllers.Joysticks;
				for (int i = 0; i < joysticks; ++i)
				{
					// The else-if chain stops at the first axis over the threshold, so only the
					// button branch resets the frame counter and re-reads the controller name.
					if (sticks[i].axisCount > 0 && Mathf.Abs(sticks[i].GetAxis(0)) > 0.25f)
					{
						ControllerFocused = true;
					}
					else if (sticks[i].axisCount > 1 && Mathf.Abs(sticks[i].GetAxis(1)) > 0.25f)
					{
						ControllerFocused = true;
					}
					else if (sticks[i].axisCount > 2 && Mathf.Abs(sticks[i].GetAxis(2)) > 0.25f)
					{
						ControllerFocused = true;
					}
					else if (ReInput.time.unscaledTime - sticks[i].GetLastTimeAnyButtonPressed() < .2f)
					{
						ControllerFocused = true;
						NumFramesMouseMovedWithController = 0;

						// The name is lowercased so the match against the lowercase constants
						// ignores case.
						var nameLower = sticks[i].name.ToLower();
						UsingPS4Controller = nameLower.Contains(PlaystationControllerName1) || nameLower.Contains(PlaystationControllerName2);
					}
				}
			}
		}
		else
		{
			// Focus returns to keyboard/mouse after a mouse button or key press within the last
			// 0.2 s, or after mouse axis 0 has been active for more than 0.1 s.
			if (ReInput.time.unscaledTime - Player1.controllers.Mouse.GetLastTimeAnyButtonPressed() < .2f)
			{
				ControllerFocused = false;
			}
			else if (ReInput.time.unscaledTime - Player1.controllers.Keyboard.GetLastTimeAnyButtonPressed() < .2f)
			{
				ControllerFocused = false;
			}
			else if (Player1.controllers.Mouse.GetAxisTimeActive(0) > .1f)
			{
				ControllerFocused = false;
			}
		}
	}

	/// <summary>
	/// These accessors forward unchanged to Player1, so the results depend on which maps are
	/// currently enabled.
	/// </summary>
	public static float GetAxis(int actionID)
	{
		return Player1.GetAxis(actionID);
	}

	public static bool GetButton(int actionID)
	{
		return Player1.GetButton(actionID);
	}

	public static bool GetButtonDown(int actionID)
	{
		return Player1.GetButtonDown(actionID);
	}

	public static bool GetButtonUp(int actionID)
	{
		return Player1.GetButtonUp(actionID);
	}

	public static float GetButtonTimePressed(int actionID)
	{
		return Player1.GetButtonTimePressed(actionID);
	}

	public static float GetButtonTimeUnpressed(int actionID)
	{
		return Player1.GetButtonTimeUnpressed(actionID);
	}

	public static string GetInputName(int actionID)
	{
		string result = null;

		// The joystick binding is looked up only while a controller is focused and at least one
		// joystick is assigned; otherwise the lookup uses the overload without a controller type.
		if (ControllerFocused && Player1.controllers.joystickCount > 0)
		{
			var joystick = Player1.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionID, true);
			if (joystick != null)
			{
				result = joystick.elementIdentifierName;
			}
		}
		else
		{
			var keyboard = Player1.controllers.maps.GetFirstElementMapWithAction(actionID, true);
			if (keyboard != null)
			{
				result = keyboard.elementIdentifierName;
			}
		}

		// Found names go through the substitution table, e.g. "Left Trigger +" becomes "Left
		// Trigger"; an action with no binding yields an empty string, never null.
		if (result != null)
		{
			string replaceInput;
			if (ReplaceInputDisplayNames.TryGetValue(result, out replaceInput))
			{
				result = replaceInput;
			}
		}
		else
		{
			result = String.Empty;
		}

		return result;
	}

	public static Vector2 GetMousePosition()
	{
		// Reads the global Rewired mouse rather than Player1's, while the scroll wheel below uses
		// Unity's legacy Input.
		return ReInput.controllers.Mouse.screenPosition;
	}

	public static float GetMouseScrollWheel()
	{
		return Input.mouseScrollDelta.y;
	}

	public static bool LeftJoystickInUse()
	{
		// Only the first joystick is checked: this method reads its axis 0 and RightJoystickInUse
		// reads axis 1. Any nonzero value counts, with no 0.25 threshold as in Update.
		if (Player1.controllers.Joysticks.Count > 0 && Player1.controllers.Joysticks[0].Axes.Count > 0)
		{
			return Player1.controllers.Joysticks[0].Axes[0].value != 0f;
		}

		return false;
	}

	public static bool RightJoystickInUse()
	{
		if (Player1.controllers.Joysticks.Count > 0 && Player1.controllers.Joysticks[0].Axes.Count > 1)
		{
			return Player1.controllers.Joysticks[0].Axes[1].value != 0f;
		}

		return false;
	}

	public static bool MouseMoved()
	{
		// True when either of the first two mouse axes is nonzero this frame.
		return Player1.controllers.Mouse.Axes[0].value != 0f || Player1.controllers.Mouse.Axes[1].value != 0f;
	}

	//vibrates top and bottom of controller. motorStrength min is 0.0, max is 1.0
	public static void Vibrate(float leftMotorStrength, float rightMotorStrength, float time)
	{
		// Sanity check
		if (AllowVibration && ControllerFocused)
		{
			// Each joystick that supports vibration gets both strengths. VibrationTime is
			// overwritten, not added, so a new call restarts the countdown. A time of zero or less
			// leaves Update's countdown idle, so the motors keep running until StopVibration is
			// called.
			var joysticks = Player1.controllers.Joysticks;
			for (int i = 0, imax = joysticks.Count; i < imax; ++i) 
			{
				var joystick = joysticks[i];
				if (!joystick.supportsVibration) continue;
				joystick.SetVibration(leftMotorStrength, rightMotorStrength);
			}
			
			//vibarte for specified time
			VibrationTime = time;
		}
	}

	public static void StopVibration()
	{
		// Runs whatever AllowVibration says, zeroing both motors and then calling Rewired's own
		// stop on each joystick that supports vibration.
		var joysticks = Player1.controllers.Joysticks;
		for (int i = 0, imax = joysticks.Count; i < imax; ++i) 
		{
			var joystick = joysticks[i];
			if (!joystick.supportsVibration) continue;
			joystick.SetVibration(0f, 0f);
			joystick.StopVibration();
		}
	}

	// Use to access gameplay controls
	public static void EnableGameplayControls() 
	{
		// Enables or disables every map of Player1 in the given map category, for all of its
		// controllers.
		Player1.controllers.maps.SetMapsEnabled(true, MapDefault);
	}

	// Use to restrict gameplay controls
	public static void DisableGameplayControls() 
	{
		Player1.controllers.maps.SetMapsEnabled(false, MapDefault);
	}

	// Use to access menu controls
	public static void EnableMenuControls() 
	{
		Player1.controllers.maps.SetMapsEnabled(true, MapMenu);
	}

	// Use to restrict menu controls
	public static void DisableMenuControls() 
	{
		Player1.controllers.maps.SetMapsEnabled(false, MapMenu);
	}

	public static GameObject SelectedUIObject()
	{
		if (EventSystem.current != null)
		{
			return EventSystem.current.currentSelectedGameObject;
		}

		return null;
	}

	public static bool IsAnInputFieldFocused()
	{
		// True only when the selected object has an InputField that currently has focus; selection
		// alone is not enough.
		if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
		{
			var inputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
			if (inputField)
			{
				return inputField.isFocused;
			}
		}
		
		return false;
	}

	public static void SelectUIObject(GameObject selectOb)
	{
		// Set the the control focus of the eventsystem to the specified object
		if(EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(selectOb);
		}
	}

	public static void SelectFirstUIObject()
	{
		// Set the control focus in the current scene to the first object
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
		}
	}
	
	public static void SetAllowVibration(bool allow)
	{
		// The value is saved through SettingsManager and also written to the static field
		// directly, since only mouse sensitivity has a change handler.
		SettingsManager.SaveSetting(SettingAllowVibration, allow);
		AllowVibration = allow;
	}
	
	public static void SetInvertControls(bool invert)
	{
		SettingsManager.SaveSetting(SettingInvertedControls, invert);
		ControlsInverted = invert;
	}
	
	public static void SetPermanentCrosshair(bool permanent)
	{
		SettingsManager.SaveSetting(SettingPermanentCrosshair, permanent);
		PermanentCrosshair = permanent;
	}

	public static void SetConfineCursorInMenus(bool confine)
	{
		SettingsManager.SaveSetting(SettingConfineCursor, confine);
		ConfineCursor = confine;
	}

	[Beebyte.Obfuscator.SkipRename]
	public static void MouseSensitivityChanged(string settingName, object oldValue, object newValue)
	{
		// newValue must be a boxed float; unboxing any other type throws InvalidCastException.
		MouseSensitivity = (float)newValue;
	}

	public static Rect RectTransformToScreenSpace(RectTransform transform)
	{
		// Treats transform.position as pixel coordinates and returns a rect with a top-left
		// origin. For example, position (100, 500), scaled size 200x100, pivot (0.5, 0.5) and
		// Screen.height 1080 give x = 100 - 100 = 0 and y = 1080 - 500 - 50 = 530, i.e. (0, 530,
		// 200, 100).
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
		rect.x -= (transform.pivot.x * size.x);
		rect.y -= ((1.0f - transform.pivot.y) * size.y);
		return rect;
	}
}
