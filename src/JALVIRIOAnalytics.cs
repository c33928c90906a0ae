using System.Collections.Generic;
using System.Text;
using UnityEngine;

// The game's analytics calls (Unity Analytics events and Google Analytics hits): each event is written to the log with
// the user information set at start.
public static class JALVIRIOAnalytics
{
	static string UserInformation = string.Empty;

	public static void SetUserInformation()
	{
		UserInformation = string.Format("user={0} platform={1} version={2}", GameManager.GetUsername(), Application.platform, PaintTheTownRed.RuntimeVersion);
		Debug.Log("Analytics (offline): " + UserInformation);
	}

	public static void LogUnityEvent(string eventName, Dictionary<string, object> eventData)
	{
		StringBuilder text = new StringBuilder("Analytics (offline) event: ");
		text.Append(eventName);
		if (eventData != null)
		{
			foreach (KeyValuePair<string, object> pair in eventData)
			{
				text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
			}
		}
		Debug.Log(text.ToString());
	}

	public static void LogGoogleEvent(string category, string label, int value)
	{
		Debug.Log(string.Format("Analytics (offline) hit: {0} label={1} value={2} {3}", category, label, value, UserInformation));
	}
}
