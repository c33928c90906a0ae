/*
 * Clears AllowBackButton once per frame, since only the first Update call in a new frame resets
 * it.
 */
using Beebyte.Obfuscator;

using UnityEngine;

public class GamepadBackButton
{
	public static int UpdateFrame;
	public static bool AllowBackButton = false;

	public static void Update()
	{
		if(UpdateFrame != Time.frameCount)
		{
			AllowBackButton = false;
			UpdateFrame = Time.frameCount;
		}
	}
}
