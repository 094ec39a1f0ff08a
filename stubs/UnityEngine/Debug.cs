// The engine stand-in: a plain replacement for Unity's Debug. Messages go to Engine.LogWriter
// (the console by default).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		static void Write(LogType type, object message)
		{
			string text = message != null ? message.ToString() : "Null";
			try
			{
				Engine.LogWriter?.WriteLine(type == LogType.Log ? text : type + ": " + text);
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
