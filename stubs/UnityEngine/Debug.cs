// Stand-in for UnityEngine.Debug: the engine's log goes to standard output here; the debug
// drawing (scene view only) draws nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }

		// Printed as the engine's console shows an uncaught exception.
		internal static void LogException(Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
