// Stand-in for the Unity engine: Resources.Load from the folder Engine.ResourcesPath, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];

		public TextAsset()
		{
		}

		public TextAsset(string text)
		{
			m_Bytes = Encoding.UTF8.GetBytes(text);
		}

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

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public sealed class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		internal static void ResetState()
		{
			s_Loaded.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// A TextAsset is read from "<path>.txt/.xml/.bytes/..."; a GameObject is a blank prefab when some "<path>.*" file
		// exists; any other type is a blank object named after the path.
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object cached;
			if (s_Loaded.TryGetValue(key, out cached) && cached != null)
			{
				return cached;
			}
			Object result = null;
			string name = Path.GetFileName(path);
			string textFile = FindFile(path, true);
			if (textFile != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				result = new TextAsset(name, File.ReadAllBytes(textFile));
			}
			else if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
			{
				if (FindFile(path, false) != null)
				{
					result = new GameObject(name, true);
				}
			}
			else if (typeof(Object).IsAssignableFrom(systemTypeInstance) && !systemTypeInstance.IsAbstract && !typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				result = Blank(systemTypeInstance);
				result.m_Name = name;
			}
			if (result != null)
			{
				s_Loaded[key] = result;
			}
			return result;
		}

		static Object Blank(Type type)
		{
			if (type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return (Object)Activator.CreateInstance(type, true);
			}
			Object o = (Object)RuntimeHelpers.GetUninitializedObject(type);
			o.OnCloned();
			return o;
		}

		static string FindFile(string path, bool textOnly)
		{
			string full = Path.Combine(Engine.ResourcesPath, path);
			if (textOnly)
			{
				for (int i = 0; i < s_TextExtensions.Length; i++)
				{
					if (File.Exists(full + s_TextExtensions[i]))
					{
						return full + s_TextExtensions[i];
					}
				}
				return null;
			}
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			return files.Length > 0 ? files[0] : null;
		}

		// Every object, inactive ones and loaded assets included.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> result = new List<Object>();
			GameObject[] all = Engine.SceneObjects();
			for (int i = 0; i < all.Length; i++)
			{
				if (type.IsInstanceOfType(all[i]))
				{
					result.Add(all[i]);
				}
				for (int j = 0; j < all[i].m_Components.Count; j++)
				{
					if (type.IsInstanceOfType(all[i].m_Components[j]))
					{
						result.Add(all[i].m_Components[j]);
					}
				}
			}
			foreach (Object o in s_Loaded.Values)
			{
				if (o != null && type.IsInstanceOfType(o))
				{
					result.Add(o);
				}
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			Object[] all = FindObjectsOfTypeAll(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}
	}
}
