// The engine stand-in: plain replacements for Unity's Application, Screen and SystemInfo.
// The values are those of an Android device; the Engine (host or test) sets the data folder and the rest.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; }
		}

		public static string temporaryCachePath
		{
			get { string p = Engine.DataPath.TrimEnd('/', '\\') + "-cache"; Directory.CreateDirectory(p); return p; }
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get { return Engine.Version; } }
		public static string identifier { get { return Engine.BundleIdentifier; } }
		public static NetworkReachability internetReachability { get { return Engine.Reachability; } }
		public static int targetFrameRate { get; set; } = -1;

		// Recorded for the host or a test to read (Engine.OpenedURLs).
		public static void OpenURL(string url) { Engine.OpenedURLs.Add(url); }

		// The host decides what a quit request does (Engine.QuitRequested, Engine.Quit()).
		public static void Quit() { Engine.QuitRequested = true; }
	}

	public enum RuntimePlatform
	{
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Screen
	{
		public static int width { get { return Engine.ScreenWidth; } }
		public static int height { get { return Engine.ScreenHeight; } }
		public static float dpi { get { return Engine.ScreenDpi; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Android device"; } }
		public static string deviceUniqueIdentifier { get { return Engine.DeviceId; } }
		public static bool supportsVibration { get { return true; } }
	}
}
