using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Stubs.Servers;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The jobs that rest on the replacement servers in stubs/Servers: catalog update, level
// download and recovery link; each server runs in the test on a free loopback port.
public class ServersTests : IDisposable
{
	static readonly string ServerData = Path.Combine(AppContext.BaseDirectory, "ServerData");

	// No test calls the code's real hosts: they answer from a closed loopback port unless a test
	// maps them to a replacement.
	[ModuleInitializer]
	internal static void KeepHostsLocal()
	{
		foreach (string host in new[] { "config.example", "s3.amazonaws.com", Rebar.Sauron.Sauron.HostName })
		{
			HostMap.Map(host, "127.0.0.1:9");
		}
	}

	readonly StringWriter log = new StringWriter();

	public ServersTests()
	{
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "servers-tests-" + Guid.NewGuid().ToString("N"));
		Engine.Reset();
		ForgetDataFolder();
		Engine.LogWriter = log;
	}

	public void Dispose()
	{
		// The catalog update leaves its question queued; later tests start with no message showing.
		MessageQueue.SystemMessages.Clear();
		typeof(MessageQueue).GetField("currentMessage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Engine.LogWriter = Console.Out;
		ForgetDataFolder();
		KeepHostsLocal();
	}

	static void ForgetDataFolder()
	{
		typeof(ApplicationUtils).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	static void RunFramesUntil(Func<bool> done)
	{
		for (int i = 0; i < 500 && !done(); i++)
		{
			Engine.Frame();
			Thread.Sleep(10);
		}
	}

	// The catalog the config server serves is cached and replaces the bundled one at the next
	// start; a corrupt one is refused, and a mirror that is down says so.
	[Fact]
	public void NewerCatalogReplacesTheBundledOneAndACorruptOneIsRefused()
	{
		string folder = Path.Combine(Engine.DataPath, "config");
		Directory.CreateDirectory(folder);
		byte[] newer = File.ReadAllBytes(Path.Combine(ServerData, "config", "catalog_1.0.json.gz"));
		byte[] corrupt = (byte[])newer.Clone();
		corrupt[corrupt.Length / 2] ^= 1;
		File.WriteAllBytes(Path.Combine(folder, "catalog_1.0.json.gz"), corrupt);
		FieldInfo started = typeof(ConfigurationFileLoader<Catalog>).GetField("downloadStarted", BindingFlags.NonPublic | BindingFlags.Instance);
		Engine.Version = "1.0";
		using (var config = new ConfigServer(folder))
		{
			config.Start();
			HostMap.Map("config.example", config.Address);

			started.SetValue(Catalog.CatalogLoader, false);
			Catalog.Reinitialize();
			RunFramesUntil(() => log.ToString().Contains("Could not download https://s3.amazonaws.com/"));
			Assert.Contains("Refused https://config.example/configuration/catalog_1.0.json.gz", log.ToString());
			Assert.False(File.Exists(Catalog.CatalogLoader.CachePath));
			Assert.Equal(100, Catalog.Instance.GetIntValue("SkipChallengeCoinCost", null, 0));

			File.WriteAllBytes(Path.Combine(folder, "catalog_1.0.json.gz"), newer);
			started.SetValue(Catalog.CatalogLoader, false);
			Catalog.Reinitialize();
			RunFramesUntil(() => File.Exists(Catalog.CatalogLoader.CachePath));
		}
		Catalog.Reinitialize();
		Assert.Equal(80, Catalog.Instance.GetIntValue("SkipChallengeCoinCost", null, 0));
		Assert.NotNull(Catalog.Instance.UniversalCodes.Get("snowday"));
	}

	// The level menu downloads a remote level from the content server (an error while it is
	// down), with progress; the level is then ready and cached, and its land prefab loads; after a
	// restart it loads from the cache.
	[Fact]
	public void RemoteLevelDownloadsWithProgressAndIsCached()
	{
		SoundManager.Initialize(new UnityEngine.Audio.AudioMixer("Mixer", new[] { "Master", "Master/UI" }, new[] { "Normal" }, new string[0]));
		var root = new GameObject("Screen").AddComponent<ScreenRoot>();
		root.SaveGame = new ObleViaSaveManager(false).CurrentSaveGame;
		RemoteBundleManager.Instance.DefaultBucket = "oblevia";
		root.OpenOverlay("LevelSelectMenu");
		Engine.Frames(2);
		var list = root.CurrentSceneOverlay.GetComponentInChildren<LevelSelectController>();
		list.Scrolled(new Vector2(1, 0));
		Level glacier = Catalog.Instance.Inventory.Get<Level>("GlacierLevel");
		using (var studio = new StudioServer(Path.Combine(ServerData, "studio")))
		{
			HostMap.Map(Rebar.Sauron.Sauron.HostName, studio.Address);
			list.DownloadLevel();
			RunFramesUntil(() => log.ToString().Contains("Error while downloading glacier."));
			Assert.False(ObleViaLevelDownloadManager.Instance.IsLevelReady(glacier));

			studio.Start();
			list.DownloadLevel();
			RunFramesUntil(() => ObleViaLevelDownloadManager.Instance.IsLevelReady(glacier));
		}
		Assert.True(ObleViaLevelDownloadManager.Instance.IsLevelReady(glacier));
		Assert.Equal(list.DownloadSize.text, list.CurrentDownloadProgress.text);
		Assert.True(RemoteBundleManager.Instance.IsCached(new RemoteContentIdentifier(null, "levels/v2/glacier", "levels/glacier")));
		GameObject land = null;
		PrefabLoader.Load("GlacierLand", prefab => land = prefab);
		Assert.NotNull(land.GetComponent<ObleViaLevel>());

		// The next start with the same data, the server down: the level menu's Never readies it from the cache.
		RemoteBundleManager.Instance.Unload(RemoteBundleManager.Instance.GetTokenForContent(new RemoteContentIdentifier(null, "levels/v2/glacier")), true);
		typeof(RemoteBundleManager).GetField("tokens", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(RemoteBundleManager.Instance, null);
		typeof(ObleViaLevelDownloadManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Assert.False(ObleViaLevelDownloadManager.Instance.IsLevelReady(glacier));
		ObleViaLevelDownloadManager.Instance.EnsureLevelReady(glacier, LevelDownloadAllowance.Never);
		RunFramesUntil(() => ObleViaLevelDownloadManager.Instance.IsLevelReady(glacier));
		Assert.True(ObleViaLevelDownloadManager.Instance.IsLevelReady(glacier));
	}

	// A recovery link on the design console's scheme loads the data the recovery server keeps
	// under its ID; while the server is down the player is told of a network error.
	[Fact]
	public void RecoveryLinkLoadsTheServersData()
	{
		Catalog.Reinitialize();
		var manager = new ObleViaSaveManager(false);
		manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount = 7;
		manager.SaveData(false);
		string folder = Path.Combine(Engine.DataPath, "studio");
		Directory.CreateDirectory(Path.Combine(folder, "transfer"));
		File.WriteAllText(Path.Combine(folder, "transfer", "R1"), File.ReadAllText(Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito", "Main", "Main")));
		Engine.RegisterScene("MainScene", () => { });
		manager.SignOutAndResetGame();
		// Aragog makes its URL receiver once, on first use; an earlier test's reset destroyed it.
		typeof(Aragog).GetMethod("InitializeAragogBehaviour", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Aragog.Instance, null);

		var startup = new GameObject("Startup");
		startup.SetActive(false);
		var recovery = startup.AddComponent<RecoveryManager>();
		recovery.RecoveryURLFormat = "oblevia://recovery?";
		recovery.MessageDisplayer = startup.AddComponent<NativeAlertDisplayer>();
		startup.SetActive(true);
		using (var studio = new StudioServer(folder))
		{
			HostMap.Map(Rebar.Sauron.Sauron.HostName, studio.Address);
			Aragog.Instance.SimulateHandleURL("oblevia://recovery?R1");
			RunFramesUntil(() => NativeAlertDisplayer.Shown.Any(a => a.StartsWith("Network Error")));
				Assert.Contains(NativeAlertDisplayer.Shown, a => a.StartsWith("Network Error: A network error has occurred."));

			studio.Start();
			Aragog.Instance.SimulateHandleURL("oblevia://recovery?R1");
			RunFramesUntil(() => manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount == 7);
		}
		Assert.Equal(7, manager.CurrentSaveGame.GameData.Stats.GamesPlayedCount);
	}
}
