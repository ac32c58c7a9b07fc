// Stand-in for the Unity engine: Debug, writing to the console.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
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
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Write(Text(message), LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(Text(message), LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Write(exception.ToString(), LogType.Exception);
		}
	}
}
