// Stand-in for UnityEngine.PlayerPrefs: the preferences live in one JSON file, PlayerPrefs.json
// in the folder of the GAME_DATA_DIR setting (Application.persistentDataPath), read once at first
// use and written through on every change, so a killed process keeps them.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values == null) s_Values = Read();
				return s_Values;
			}
		}

		// The file holds {"int": {...}, "float": {...}, "string": {...}}.
		static Dictionary<string, object> Read()
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return values;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
				{
					foreach (JsonProperty section in doc.RootElement.EnumerateObject())
					{
						foreach (JsonProperty p in section.Value.EnumerateObject())
						{
							if (section.Name == "int") values[p.Name] = p.Value.GetInt32();
							else if (section.Name == "float") values[p.Name] = p.Value.GetSingle();
							else if (section.Name == "string") values[p.Name] = p.Value.GetString();
						}
					}
				}
			}
			catch (JsonException e)
			{
				Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
			}
			return values;
		}

		static void Write()
		{
			Dictionary<string, Dictionary<string, object>> file = new Dictionary<string, Dictionary<string, object>>();
			file["int"] = new Dictionary<string, object>();
			file["float"] = new Dictionary<string, object>();
			file["string"] = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string section = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
				file[section][pair.Key] = pair.Value;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			// Writing a temporary file and then moving it over the old one means that a process
			// killed during the write leaves the previous file whole rather than a truncated one.
			string temp = FilePath + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(file));
			File.Move(temp, FilePath, true);
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Write();
		}

		static T Get<T>(string key, T defaultValue)
		{
			object value;
			if (Values.TryGetValue(key, out value) && value is T) return (T)value;
			return defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) Write();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Write();
		}

		/// <summary>
		/// The engine keeps changes in memory until Save or quit and only then writes them to disk;
		/// here every setter and delete has already written the file, so Save only writes the same
		/// data again.
		/// </summary>
		public static void Save() { Write(); }
	}
}
