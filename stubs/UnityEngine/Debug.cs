// Stand-in for UnityEngine.Debug (Unity engine): Log to stdout, warnings, errors and exceptions to stderr.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// Every message, with Unity's LogType number (Error 0, Assert 1, Warning 2, Log 3, Exception 4); Application.logMessageReceived listens here.
		internal static event Action<string, string, int> MessageLogged;

		public static void Log(object message) => Write(3, message);
		/// <summary>
		/// The context is dropped; in Unity it ties the console entry to that object.
		/// </summary>
		public static void Log(object message, Object context) => Write(3, message);
		public static void LogFormat(string format, params object[] args) => Write(3, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(3, string.Format(format, args));
		public static void LogWarning(object message) => Write(2, message);
		public static void LogWarning(object message, Object context) => Write(2, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(2, string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => Write(2, string.Format(format, args));
		public static void LogError(object message) => Write(0, message);
		public static void LogError(object message, Object context) => Write(0, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(0, string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => Write(0, string.Format(format, args));

		public static void LogException(Exception exception) => Write(4, exception, exception?.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);

		private static void Write(int type, object message, string stackTrace = "")
		{
			string text = message == null ? "Null" : message is Exception e ? e.GetType().Name + ": " + e.Message : message.ToString();
			if (type == 3)
			{
				Console.Out.WriteLine(text);
			}
			else
			{
				Console.Error.WriteLine((type == 2 ? "Warning: " : type == 4 ? "Exception: " : "Error: ") + (type == 4 && message != null ? message.ToString() : text));
			}
			MessageLogged?.Invoke(text, stackTrace, type);
		}
	}
}
