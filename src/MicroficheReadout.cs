/*
 * Scrolls a version text upward inside a fixed-height window, in a loop. It waits
 * waitBeforeScrollSeconds, then moves the text up at screenSpeed until its bottom is in view. It
 * holds there for resetAfterSeconds and then snaps back to the start. Start chooses the message
 * and the window height based on GameManager.IsUserAuthorized.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroficheReadout : MonoBehaviour
{
	public float screenHeight = 190f;
	public float screenSpeed = 1f;
	public float waitBeforeScrollSeconds = 3f;
	public float resetAfterSeconds = 3f;

	/// <summary>
	/// Starting anchored Y; the scroll end is measured from this value.
	/// </summary>
	float initialYOffset = -15f;

	public Text readoutText;

	/// <summary>
	/// Seconds waited before scrolling begins; reset to 0 at the end of each cycle.
	/// </summary>
	float timeAtStart;
	float timeAtEnd;

	void Start ()
	{
		if (GameManager.IsUserAuthorized ())
		{
			readoutText.text = string.Format ("Early Access Version {0}\n-----\nExpect issues. Many improvements, new levels and content to come.\n\nPlease post any issues and suggestions on the Steam community forum.\n\n", PaintTheTownRed.EarlyAccessVersionNumber);
			readoutText.SetAllDirty ();

			screenHeight = 200f;
		}
		else
		{
			readoutText.text = string.Format ("Early Access Version {0}\n-----\nExpect issues. Many improvements, new levels and content to come.\n\nNo authorised Steam user detected. If you pirated this, please consider purchasing so we can continue to add more content and features.", PaintTheTownRed.EarlyAccessVersionNumber);
			readoutText.SetAllDirty ();
			
			screenHeight = 230f;
		}
	}

	void Update ()
	{
		if (timeAtStart > waitBeforeScrollSeconds)
		{
			// The end point adds the overflow beyond the window. preferredHeight 260 with
			// screenHeight 200 gives -15 + 60 = 45, reached after 60 s at speed 1. Text that fits
			// leaves the end at -15, so the loop only holds and resets.
			float finalYOffset = initialYOffset + Mathf.Max (0f, readoutText.preferredHeight - screenHeight);
			Vector2 newPos = readoutText.rectTransform.anchoredPosition;
			
			if (newPos.y < finalYOffset)
			{
				timeAtEnd = 0f;
				newPos.y += Time.deltaTime * screenSpeed;
				
				// Clamps so a large frame step does not overshoot the end.
				if (newPos.y > finalYOffset)
				{
					newPos.y = finalYOffset;
				}
			}
			else
			{
				timeAtEnd += Time.deltaTime;

				// After the hold, the text snaps back and the initial wait starts again.
				if (timeAtEnd >= resetAfterSeconds)
				{
					timeAtStart = 0f;
					timeAtEnd = 0f;
					newPos.y = initialYOffset;
				}
			}
			
			readoutText.rectTransform.anchoredPosition = newPos;
		}
		else
		{
			timeAtStart += Time.deltaTime;
		}
	}
}
