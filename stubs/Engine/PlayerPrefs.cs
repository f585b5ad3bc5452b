// Stand-in for Unity's PlayerPrefs (UnityEngine): ints and strings in memory, written to Host.PlayerPrefsFile on Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteAll() { values.Clear(); }

		/// <summary>
		/// Writes JSON to Host.PlayerPrefsFile, or nothing when that is null; Unity writes to the
		/// platform's own preference store.
		/// </summary>
		public static void Save()
		{
			if (Host.PlayerPrefsFile == null) return;
			var d = new Dictionary<string, string[]>();
			foreach (var kv in values)
				d[kv.Key] = kv.Value is int i ? new[] { "int", i.ToString() } : new[] { "string", (string)kv.Value };
			File.WriteAllText(Host.PlayerPrefsFile, JsonSerializer.Serialize(d));
		}
		internal static void Load()
		{
			values.Clear();
			if (Host.PlayerPrefsFile == null || !File.Exists(Host.PlayerPrefsFile)) return;
			foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(Host.PlayerPrefsFile)))
				values[kv.Key] = kv.Value[0] == "int" ? int.Parse(kv.Value[1]) : (object)kv.Value[1];
		}
	}
}
