// Stand-in for UnityEngine.PlayerPrefs (Unity is not here): int/float/string settings kept in the file "prefs" in
// Application.persistentDataPath; read on first use, written by Save() and by Application.Quit().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = Load();
				return values;
			}
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs"); } }

		// One line per key: type letter (i, f, s), tab, escaped key, tab, escaped value.
		static Dictionary<string, object> Load()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			if (!File.Exists(FilePath))
				return result;
			foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Uri.UnescapeDataString(parts[1]);
				string text = Uri.UnescapeDataString(parts[2]);
				if (parts[0] == "i")
					result[key] = int.Parse(text, CultureInfo.InvariantCulture);
				else if (parts[0] == "f")
					result[key] = float.Parse(text, CultureInfo.InvariantCulture);
				else
					result[key] = text;
			}
			return result;
		}

		public static void Save()
		{
			if (values == null)
				return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in values)
			{
				string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				if (pair.Value is float)
					text = ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture);
				sb.Append(kind).Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(text)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
		}

		// Not Unity API: forget the loaded values (unsaved changes are lost) so the next use reads the file again.
		internal static void Forget() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static int GetInt(string key) { return Get(key, 0); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static string GetString(string key) { return Get(key, ""); }

		// A key stored with another type answers the default, as in Unity.
		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}
	}
}
