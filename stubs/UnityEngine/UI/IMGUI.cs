// Stand-in for UnityEngine's immediate-mode GUILayout (Unity is not here): nothing is drawn and no button is ever pressed.
using System;

namespace UnityEngine
{
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void Space(float pixels) { }
		public static void Label(string text) { }

		public static bool Button(string text)
		{
			return false;
		}
	}
}
