/*
 * Animates a set of UI parts on or off, each with its own delays and speeds. TransitionOn and
 * TransitionOff set the direction, and LateUpdate moves a shared overallT clock in unscaled time.
 * Once a part's delay on that clock is met, its t moves toward 1 or 0 and eased alpha and anchored
 * position are applied. Showing reports the requested direction, and OperationFinished becomes
 * true once a frame finds every part at its end.
 */
using System;
using UnityEngine;

public class FinalMenuTransition : MonoBehaviour
{
	[Serializable]
	public class Transition
	{
		public RectTransform transform;
		public CanvasGroup canvasGroup;
		public Vector2 anchoredPositionOff;
		public Vector2 anchoredPositionOn;
		public float enterDelay;
		public float exitDelay;
		public float enterSpeed = 1.0f;
		public float exitSpeed = 1.0f;
		public float alphaOff;
		public float alphaOn;

		/// <summary>
		/// Progress of this part, from 0 fully off to 1 fully on, kept only at runtime.
		/// </summary>
		[NonSerialized] public float t;
	}

	public Transition[] transitions;

	private bool show;
	private float overallT;
	private bool allFinished;

	public bool Showing
	{
		get { return show; }
	}

	public bool OperationFinished
	{
		get { return allFinished; }
	}

	private void LateUpdate()
	{
		// overallT takes one second to go from 0 to 1 while showing, or back while hiding, and
		// keeps moving after all parts finish.
		overallT = Mathf.Clamp01(overallT + Time.unscaledDeltaTime * (show ? 1.0f : -1.0f));

		if(!allFinished)
		{
			// Assumed finished until a part still moving clears it; once finished, nothing is
			// updated until TransitionOn or TransitionOff is called again.
			allFinished = true;

			for(int i = 0; i < transitions.Length; i++)
			{
				Transition transition = transitions[i];
				bool unfinished = false;

				if(show && transition.t < 1.0f)
				{
					// Enter delay is read on overallT: with enterDelay 0.3 the part starts 0.3 s
					// after overallT leaves 0.
					if(overallT >= transition.enterDelay)
					{
						transition.t += Time.unscaledDeltaTime * transition.enterSpeed;

						if(transition.t > 1.0f)
						{
							transition.t = 1.0f;
						}
					}

					// The frame on which t reaches 1 still counts as unfinished so the final value
					// gets applied; the next frame finds the part done.
					unfinished = true;
				}
				else if(!show && transition.t > 0.0f)
				{
					// Exit delay counts down from 1: with exitDelay 0.2 the part starts shrinking
					// once overallT drops below 0.8.
					if(overallT < 1.0f - transition.exitDelay)
					{
						transition.t -= Time.unscaledDeltaTime * transition.exitSpeed;

						if(transition.t < 0.0f)
						{
							transition.t = 0.0f;
						}
					}

					unfinished = true;
				}

				if(unfinished)
				{
					allFinished = false;

					if(transition.canvasGroup)
					{
						// Alpha eases in with t squared: t 0.5 gives 25% of the way from alphaOff
						// to alphaOn.
						transition.canvasGroup.alpha = Mathf.Lerp(transition.alphaOff, transition.alphaOn, (transition.t * transition.t));
					}

					if(transition.transform)
					{
						// Position eases out: t 0.5 gives 75% of the way to anchoredPositionOn.
						transition.transform.anchoredPosition = Vector2.Lerp(transition.anchoredPositionOff, transition.anchoredPositionOn, 1.0f - Mathf.Pow(1.0f - transition.t, 2.0f));
					}
				}
			}
		}
	}

	[ContextMenu("Transition On")]
	[Beebyte.Obfuscator.SkipRename]
	public void TransitionOn()
	{
		show = true;
		allFinished = false;
	}

	[ContextMenu("Transition Off")]
	[Beebyte.Obfuscator.SkipRename]
	public void TransitionOff()
	{
		show = false;
		allFinished = false;
	}
}
