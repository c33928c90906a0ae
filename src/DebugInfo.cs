/*
 * Displays the message passed to static ShowInfo for its given unscaled seconds, five by default;
 * a later call replaces both message and timer, and LateUpdate hides the text once the timer drops
 * below zero.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class DebugInfo : MonoBehaviour
{
	private static string InfoText = string.Empty;
	private static float ShowTime;

	private Text text;

	private void OnEnable()
	{
		ShowTime = 0f;
		text = GetComponent<Text>();
		text.enabled = false;
	}

	private void LateUpdate()
	{
		if( ShowTime > 0f )
		{
			ShowTime -= Time.unscaledDeltaTime;

			if( ShowTime < 0f )
				text.enabled = false;
			else
			{
				if( !text.enabled )
					text.enabled = true;

				if( text.text != InfoText )
					text.text = InfoText;
			}
		}
	}

	public static void ShowInfo( string info, float showTime = 5f )
	{
		ShowTime = showTime;
		InfoText = info;
	}
}
