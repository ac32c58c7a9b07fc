// Stand-in for the Unity engine: Debug, writing to the console.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		public static bool isDebugBuild
		{
			get { return true; }
		}

		static void Write(string message, LogType type)
		{
			string text = message;
			if (type == LogType.Warning)
			{
				text = "Warning: " + message;
			}
			else if (type == LogType.Error || type == LogType.Exception)
			{
				text = "Error: " + message;
			}
			Console.WriteLine(text);
			if (Application.s_LogCallback != null)
			{
				Application.s_LogCallback(message, "", type);
			}
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(Text(message), LogType.Log);
		}

		public static void Log(object message, Object context)
		{
			Write(Text(message), LogType.Log);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(Text(message), LogType.Warning);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(Text(message), LogType.Warning);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Write(exception.ToString(), LogType.Exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(exception.ToString(), LogType.Exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}
	}
}
