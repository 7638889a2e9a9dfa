// Stand-in for UnityEngine.Application, Screen, SystemInfo and Handheld: the shipped build is an
// Android one, the screen has a fixed size, and the settings come from environment variables
// (GAME_DATA_DIR: persistentDataPath, default the working directory; GAME_SYSTEM_LANGUAGE: a
// SystemLanguage name, default English).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string bundleIdentifier { get { return "com.example.boardgame"; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; }

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				return Path.GetFullPath(string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir);
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage language;
				string name = Environment.GetEnvironmentVariable("GAME_SYSTEM_LANGUAGE");
				if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out language) && Enum.IsDefined(typeof(SystemLanguage), language)) return language;
				return SystemLanguage.English;
			}
		}

		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		/// <summary>There is one scene here, already running: the operation completes next frame.</summary>
		public static AsyncOperation LoadLevelAsync(int index) { return new AsyncOperation(Engine.s_FrameCount + 1); }
	}

	public static class Screen
	{
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
		public static float dpi { get { return 240f; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return Environment.MachineName; } }
	}

	public static class Handheld
	{
		/// <summary>No video plays here; the call returns at once.</summary>
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { }

		public static void Vibrate() { Console.WriteLine("Vibrate"); }
	}
}
