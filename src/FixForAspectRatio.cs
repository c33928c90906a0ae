/*
 * Sets the CanvasScaler to match width when the window is narrower than desiredAspect, and to
 * match height otherwise.
 */
using UnityEngine;

public class FixForAspectRatio : MonoBehaviour
{
	public static float DesiredAspect = 16f / 9f; //desired fixed aspect ratio

	public float desiredAspect = 16f / 9f; //desired fixed aspect ratio
	private UnityEngine.UI.CanvasScaler canvasScaler;

	void OnEnable()
	{
		canvasScaler = GetComponent<UnityEngine.UI.CanvasScaler>();
	}

	void Update ()
	{
		float windowAspect = (float)Screen.width / (float)Screen.height;

		// A 4:3 window (1.33) is narrower than 16:9 (1.78), so it matches width.
		if(windowAspect < desiredAspect)
		{
			if(canvasScaler.matchWidthOrHeight != 0f)
			{
				canvasScaler.matchWidthOrHeight = 0f;
			}
		}
		else
		{
			if(canvasScaler.matchWidthOrHeight != 1f)
			{
				canvasScaler.matchWidthOrHeight = 1f;
			}
		}
	}
}
