using System.Collections.Generic;

// Second name of the analytics calls, used by the replay upload; hands everything on to JALVIRIOAnalytics.
public static class SolvoNor
{
	public static void LogUnityEvent(string eventName, Dictionary<string, object> eventData)
	{
		JALVIRIOAnalytics.LogUnityEvent(eventName, eventData);
	}

	public static void LogGoogleEvent(string category, string label, int value)
	{
		JALVIRIOAnalytics.LogGoogleEvent(category, label, value);
	}
}
