// Stand-in for UnityEngine.Debug (Unity is not here): logs print to the console (stdout); warnings, errors and
// exceptions carry a prefix. Every log also goes to Application.logMessageReceived. Line drawing is a no-op.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static void Write(LogType type, string prefix, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(prefix + text);
			Application.RaiseLogMessage(text, stackTrace, type);
		}

		/// <summary>
		/// logMessageReceived handlers get an empty stack trace here, where Unity by default passes
		/// the caller's trace; the context object is dropped.
		/// </summary>
		public static void Log(object message) { Write(LogType.Log, "", message, ""); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, "Warning: ", message, ""); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, "Error: ", message, ""); }
		public static void LogError(object message, Object context) { LogError(message); }

		public static void LogException(Exception exception)
		{
			string text = exception.GetType().FullName + ": " + exception.Message;
			List<string> frames = new List<string>();
			foreach (string line in (exception.StackTrace ?? "").Split('\n'))
				if (!line.Contains("System.Reflection.") && !line.Contains("InvokeStub_") && !line.Contains("UnityEngine.Host."))
					frames.Add(line.TrimEnd('\r'));
			string stackTrace = string.Join(Environment.NewLine, frames);
			Console.WriteLine("Exception: " + text + Environment.NewLine + stackTrace);
			Application.RaiseLogMessage(text, stackTrace, LogType.Exception);
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Write(LogType.Assert, "Assertion failed: ", message, "");
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
