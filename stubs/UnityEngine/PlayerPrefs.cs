// Stand-in for the Unity engine: PlayerPrefs, kept in memory and written to a file under persistentDataPath on Save.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		static Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static bool s_Loaded;

		static string FilePath
		{
			get { return Path.Combine(Engine.DataPath, "PlayerPrefs.txt"); }
		}

		internal static void ResetMemory()
		{
			s_Values.Clear();
			s_Loaded = false;
		}

		// Lines of "type<TAB>key<TAB>value", type i, f or s; tabs, newlines and backslashes escaped.
		static Dictionary<string, object> Values
		{
			get
			{
				if (!s_Loaded)
				{
					s_Loaded = true;
					s_Values.Clear();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							string[] parts = line.Split('\t');
							if (parts.Length != 3)
							{
								continue;
							}
							string key = Unescape(parts[1]);
							string value = Unescape(parts[2]);
							if (parts[0] == "i")
							{
								s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
							}
							else if (parts[0] == "f")
							{
								s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture);
							}
							else
							{
								s_Values[key] = value;
							}
						}
					}
				}
				return s_Values;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					i++;
					c = s[i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in Values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string value = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : kv.Value.ToString();
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Get<int>(key, defaultValue);
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			return Get<float>(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value == null ? "" : value;
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get<string>(key, defaultValue);
		}

		// The stored value when it is of the type asked for, else the default.
		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}
	}
}
