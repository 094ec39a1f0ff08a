using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// The studio's app-services client: holds the app configuration (ads and app settings), the app
	/// instance (which store it came from), and starts the services that read the configuration.
	/// The configuration ships with the app as the resource SauronConfig (a JSON text); no server is
	/// asked for it. The first use of Instance starts everything; SauronBehaviour does that at boot.
	/// </summary>
	public partial class Sauron
	{
		public const string ConfigurationLoadedNotification = "ConfigurationLoadedNotification";
		private const string ConfigResourceName = "SauronConfig";

		private static Sauron instance;

		public static Sauron Instance
		{
			get
			{
				if (instance == null)
				{
					// Set before starting, because the services started here read Instance.
					instance = new Sauron();
					instance.config = LoadConfig();
					instance.StartServices();
				}
				return instance;
			}
		}

		/// <summary>
		/// Host of the studio's content server. A setting: the environment variable SAURON_HOST, or
		/// this machine.
		/// </summary>
		public static string HostName
		{
			get
			{
				if (hostName == null)
				{
					hostName = Environment.GetEnvironmentVariable("SAURON_HOST");
					if (string.IsNullOrEmpty(hostName))
					{
						hostName = "localhost";
					}
				}
				return hostName;
			}
			set
			{
				hostName = value;
			}
		}
		private static string hostName;

		public bool Verbose { get; set; }

		private Dictionary<string, object> config;
		private AppInstanceManager appInstanceManager = new AppInstanceManager();

		private Sauron()
		{
		}

		/// <summary>
		/// Starts the services that read the configuration (SauronServices.cs).
		/// </summary>
		partial void StartServices();

		private static Dictionary<string, object> LoadConfig()
		{
			var asset = Resources.Load<TextAsset>(ConfigResourceName);
			if (asset == null)
			{
				return null;
			}
			return JSONObject.Parse(asset.text).ToDictionary();
		}

		/// <summary>
		/// The app configuration, or null when none is loaded. reload reads it again and posts
		/// ConfigurationLoadedNotification.
		/// </summary>
		public Dictionary<string, object> GetConfig(bool reload)
		{
			if (reload)
			{
				config = LoadConfig();
				NotificationCenter.DefaultCenter.PostNotification(ConfigurationLoadedNotification, this);
			}
			return config;
		}

		public AppInstanceManager GetAppInstanceManager()
		{
			return appInstanceManager;
		}

		public void LogVerbose(string message)
		{
			if (Verbose)
			{
				Debug.Log("Sauron: " + message);
			}
		}
	}

	public enum AppStore
	{
		GooglePlay,
		Amazon
	}

	public class AppVariation
	{
		public AppStore Store { get; private set; }

		public AppVariation(AppStore store)
		{
			Store = store;
		}
	}

	public class AppInstanceManager
	{
		public AppVariation AppVariation { get; private set; }

		public AppInstanceManager()
		{
			AppVariation = new AppVariation(AppStore.GooglePlay);
		}
	}

	public static class AppStoreExtensions
	{
		/// <summary>
		/// Opens this app's page in the given store.
		/// </summary>
		public static void OpenStore(this AppStore store)
		{
			switch (store)
			{
			case AppStore.Amazon:
				Application.OpenURL("amzn://apps/android?p=" + Application.identifier);
				break;
			default:
				Application.OpenURL("market://details?id=" + Application.identifier);
				break;
			}
		}
	}
}
