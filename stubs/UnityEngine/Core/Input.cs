// Stand-in for UnityEngine.Input (Unity is not here): no devices; the keys, mouse buttons, mouse position and scroll
// are set by a test through the setters below, and hold until changed.
// GetKeyDown/GetKeyUp (and the mouse button ones) come from the change between one frame and the previous one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Minus = 45,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Equals = 61,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		End = 279,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		LeftCommand = 310,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

		// Set by the start program or a test (no Unity API): the mouse position in pixels and this frame's scroll.
		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// Unlike Unity, where this is only the current frame's scroll and goes back to zero on a
		/// frame without scrolling, the value here stays until it is set again.
		/// </summary>
		public static Vector2 mouseScrollDelta { get; set; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		// Not Unity API: hold or release a key (mouse buttons are KeyCode.Mouse0..Mouse6) from the next frame on.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
				held.Add(key);
			else
				held.Remove(key);
		}

		// Not Unity API: hold or release mouse button 0 (left), 1 (right), 2 (middle) ...
		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

		// Not Unity API: releases every key and button and clears mouse position and scroll.
		public static void ResetState()
		{
			held.Clear();
			heldLastFrame.Clear();
			down.Clear();
			up.Clear();
			mousePosition = new Vector3(0f, 0f, 0f);
			mouseScrollDelta = new Vector2(0f, 0f);
		}

		// Called by Host at the start of each frame: what changed since the previous frame is Down/Up for this frame.
		internal static void NewFrame()
		{
			down.Clear();
			up.Clear();
			foreach (KeyCode k in held)
				if (!heldLastFrame.Contains(k))
					down.Add(k);
			foreach (KeyCode k in heldLastFrame)
				if (!held.Contains(k))
					up.Add(k);
			heldLastFrame.Clear();
			heldLastFrame.UnionWith(held);
		}
	}
}
