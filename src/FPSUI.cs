/*
 * Copies TimeScaleManager's smoothed FPS string into this object's Text each frame while ShowFPS
 * is on, and hides it otherwise; without a Text the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSUI : MonoBehaviour
{
	Text uiText;

	private void OnEnable()
	{
		uiText = GetComponent<Text>();
		if( !uiText )
			enabled = false;
	}

	private void Update()
	{
		bool shown = uiText.enabled;
		if( !TimeScaleManager.ShowFPS && shown )
		{
			uiText.enabled = false;
		}
		else if( TimeScaleManager.ShowFPS )
		{
			if( !shown )
				uiText.enabled = true;

			uiText.text = TimeScaleManager.CurrentSmoothFPSString;
		}
	}
}
