// Stand-in for the Unity engine: Resources.Load from the folder Engine.ResourcesPath, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes;

		internal TextAsset(string name, byte[] bytes)
		{
			m_Name = name;
			m_Bytes = bytes;
		}

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
	}

	public sealed class Resources
	{
		static Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		internal static void ResetState()
		{
			s_Loaded.Clear();
		}

		// Only text is loaded: a TextAsset read from "<path>.xml".
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object cached;
			if (s_Loaded.TryGetValue(path, out cached) && cached != null)
			{
				return cached;
			}
			string textFile = Path.Combine(Engine.ResourcesPath, path) + ".xml";
			if (!File.Exists(textFile))
			{
				return null;
			}
			Object result = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(textFile));
			s_Loaded[path] = result;
			return result;
		}

		// Every object in the scene, inactive ones included.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return Object.FindAll<T>(typeof(T), true);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
