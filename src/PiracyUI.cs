/*
 * Unless the user is authorised, a coroutine loops: it waits 55 s of unscaled time, shows the
 * canvas group at 40% opacity for 5 s, then hides it. Once authorisation is seen, the canvas is
 * hidden and the loop stops.
 */
using System.Collections;
using UnityEngine;

public class PiracyUI : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	private const float ShowTime = 5f;

	private const float Frequency = 55f;

	private IEnumerator Start()
	{
	    while (base.enabled)
	    {
	        // Authorisation is checked again at the start of each cycle, so it can end the loop
	        // partway through a session.
	        if (GameManager.IsUserAuthorized())
	        {
	            this.canvasGroup.alpha = 0f;
				yield break;
			}
	        float t = 0f;
	        while(t < Frequency)
          {
	            t += Time.unscaledDeltaTime;
	            yield return null;
	        }
			this.canvasGroup.alpha = 0.4f;
	        t = 0f;
            while(t < ShowTime)
            {
	            t += Time.unscaledDeltaTime;
	            yield return null;
	        }
			this.canvasGroup.alpha = 0f;
		}
	}
}
