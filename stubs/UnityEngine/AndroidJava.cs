// Stand-in for the Unity engine: the Android Java bridge, answering as a phone would for the calls the game makes (back key, saving a photo to the gallery); any other call gives a default value.
using System;
using System.IO;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		string m_ClassName;

		public AndroidJavaClass(string className)
		{
			m_ClassName = className;
		}

		public void Dispose()
		{
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return (ReturnType)Answer(m_ClassName, methodName, args, typeof(ReturnType));
		}

		// The game's own activity and photo helper; everything else answers with a default value.
		static object Answer(string className, string methodName, object[] args, Type returnType)
		{
			if (className.EndsWith(".BerryRushActivity"))
			{
				if (methodName == "unityBackPressed")
				{
					// The game handles the back key itself.
					return true;
				}
			}
			if (className.EndsWith(".CapturePhotoUtils") && methodName == "insertImage")
			{
				return InsertImage(args[0] as byte[], args[1] as string, args[2] as string);
			}
			return Default(returnType);
		}

		static object Default(Type type)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		// Stores the PNG in the gallery folder <persistentDataPath>/Pictures/<title>/ and returns its path.
		static string InsertImage(byte[] png, string title, string description)
		{
			if (png == null)
			{
				return null;
			}
			string album = string.IsNullOrEmpty(title) ? "Pictures" : title;
			string dir = Path.Combine(Path.Combine(Application.persistentDataPath, "Pictures"), album);
			Directory.CreateDirectory(dir);
			string baseName = string.IsNullOrEmpty(description) ? album : description;
			int n = 1;
			string path = Path.Combine(dir, baseName + " " + n + ".png");
			while (File.Exists(path))
			{
				n++;
				path = Path.Combine(dir, baseName + " " + n + ".png");
			}
			File.WriteAllBytes(path, png);
			return path;
		}
	}
}
