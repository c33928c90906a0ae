// Stand-in for Rewired's controllers, maps and data store: plain. There are no joysticks; the mouse reports
// UnityEngine.Input.mousePosition and its axes (0 = X, 1 = Y, 2 = wheel) read 0; no button of any controller is ever
// reported pressed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick,
		Custom
	}

	public class Controller
	{
		public sealed class Axis
		{
			internal float mValue;
			internal float mActiveSince;

			public float value { get { return mValue; } }
		}

		public string name { get; protected set; }

		public float GetLastTimeAnyButtonPressed()
		{
			return 0f;
		}
	}

	public class ControllerWithAxes : Controller
	{
		readonly List<Axis> mAxes = new List<Axis>();

		protected ControllerWithAxes(int axisCount)
		{
			for (int i = 0; i < axisCount; ++i) mAxes.Add(new Axis());
		}

		public int axisCount { get { return mAxes.Count; } }
		public IList<Axis> Axes { get { return mAxes; } }

		public float GetAxis(int axisIndex)
		{
			return (axisIndex >= 0 && axisIndex < mAxes.Count) ? mAxes[axisIndex].value : 0f;
		}

		public float GetAxisRaw(int axisIndex)
		{
			return GetAxis(axisIndex);
		}

		// How long the axis has been away from 0.
		public float GetAxisTimeActive(int axisIndex)
		{
			if (GetAxis(axisIndex) == 0f) return 0f;
			return Time.unscaledTime - mAxes[axisIndex].mActiveSince;
		}
	}

	public sealed class Joystick : ControllerWithAxes
	{
		internal Joystick() : base(0)
		{
		}

		public bool supportsVibration { get { return false; } }

		public void SetVibration(float leftMotorLevel, float rightMotorLevel)
		{
		}

		public void StopVibration()
		{
		}
	}

	public sealed class Mouse : ControllerWithAxes
	{
		public Mouse() : base(3)
		{
			name = "Mouse";
		}

		public Vector2 screenPosition { get { return Input.mousePosition; } }
	}

	public sealed class Keyboard : Controller
	{
		public Keyboard()
		{
			name = "Keyboard";
		}
	}

	public class ControllerMap
	{
		public ControllerType controllerType;
	}

	public class ActionElementMap
	{
		public string elementIdentifierName;
	}

	public class UserDataStore : MonoBehaviour
	{
		public virtual void Save()
		{
		}
	}
}
