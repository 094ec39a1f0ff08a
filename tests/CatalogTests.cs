using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Rebar.Config;
using UnityEngine;
using Xunit;

public class CatalogTests
{
	// The bundled catalog loads into every database.
	[Fact]
	public void BundledCatalogLoadsIntoItsDatabases()
	{
		Engine.Reset();
		Engine.DataPath = TempDir();
		Catalog catalog = Catalog.Instance;

		Assert.NotNull(catalog);
		Assert.Same(catalog, ConfigurationFile.Instance);
		Assert.Contains(catalog.Inventory.GetItems<Level>(), l => l.IsTutorial);
		Assert.Contains(catalog.Inventory.GetItems<Level>(), l => !string.IsNullOrEmpty(l.AssetBundleName));
		Assert.Equal(3, catalog.Inventory.GetItems<Sled>().Length);
		Assert.Equal(3, catalog.Inventory.Get<Sled>("Lynx2000Sled").SpeedUpgrades.Count);
		Assert.NotEmpty(catalog.Inventory.GetItems<SledSkin>());
		Assert.Contains(catalog.Inventory.GetItems<Gear>(), g => g.ID == Gear.DefaultGearID);
		Assert.Contains(catalog.Challenges, c => c.Boss);
		Assert.NotEmpty(catalog.Boosts);
		Assert.NotEmpty(catalog.Achievements);
		Assert.Equal(1000, catalog.Store.Get("M6000SESled").Price);
		Assert.Equal("M6000SESled", catalog.Inventory.Get("M6000SESled").GetStoreItem().ID);
		Assert.Same(catalog.InAppPurchases.Get("coins_trust_fund"), catalog.Store.Get("CoinPackTrustFund").Product);
		Assert.IsType<DurationItem>(catalog.Expirables.Get("DoubleCoinsDay"));
		Assert.NotNull(catalog.UniversalCodes.Get("welcome"));
		Assert.Equal(100, catalog.GetValue("SkipChallengeCoinCost", null, 0));
		Assert.Equal(7, catalog.GetIntValue("Missing.Value", null, 7));
	}

	public class TestFile : ConfigurationFile
	{
		public TestFile(Dictionary<string, object> root) : base(root) { }
	}

	// The loader takes the cached copy, else the bundled one; then the download (URL, else the
	// mirror) replaces it once the player agrees. A copy with a changed byte is refused.
	[Fact]
	public void LoaderTakesCacheThenDownloadThenMirrorElseBundled()
	{
		Engine.Reset();
		Engine.DataPath = TempDir();
		int closedPort = FreePort();
		string down = "http://127.0.0.1:" + closedPort + "/catalog_{0}.json.gz";

		// Nothing cached, nothing served: the bundled catalog.
		var loader = NewLoader(down, down);
		loader.InitializeConfigurationFile();
		Assert.NotNull(loader.Instance.Inventory.Get("Lynx2000Sled"));
		Assert.Equal(0, Source(loader));

		// A cached copy with a changed byte is refused: the bundled catalog again.
		byte[] cached = MakeFile(1);
		cached[cached.Length / 2] ^= 1;
		File.WriteAllBytes(loader.CachePath, cached);
		loader = NewLoader(down, down);
		loader.InitializeConfigurationFile();
		Assert.Equal(0, Source(loader));

		// A good cached copy is used.
		File.WriteAllBytes(loader.CachePath, MakeFile(1));
		loader = NewLoader(down, down);
		loader.InitializeConfigurationFile();
		Assert.Equal(1, Source(loader));

		// The URL answers with a copy whose content does not match its check, the mirror with a good
		// one: the mirror's replaces the cached one and is cached.
		byte[] corrupt = MakeFile(2, true);
		byte[] mirrored = MakeFile(4);
		using (var server = new FileServer(new Dictionary<string, byte[]> { { "/main/catalog_1.0.json.gz", corrupt }, { "/mirror/catalog_1.0.json.gz", mirrored } }))
		{
			int asked = 0;
			loader = new ConfigurationFileLoader<TestFile>("catalog", Reader(), server.Url + "main/catalog_{0}.json.gz", server.Url + "mirror/catalog_{0}.json.gz",
				root => new TestFile(root), (message, title, ok, cancel, onClose) => { asked++; onClose(true); });
			Engine.Version = "1.0";
			loader.InitializeConfigurationFile();
			Assert.Equal(1, Source(loader));
			RunFramesUntil(() => Source(loader) == 4);
			Assert.Equal(1, asked);
			Assert.Equal(mirrored, File.ReadAllBytes(loader.CachePath));
		}
	}

	static ConfigurationFileLoader<TestFile> NewLoader(string url, string mirror)
	{
		return new ConfigurationFileLoader<TestFile>("catalog", Reader(), url, mirror, root => new TestFile(root),
			(message, title, ok, cancel, onClose) => onClose(true));
	}

	static IConfigurationFileReader Reader()
	{
		return new GZippedConfigurationFileReader(new JSONConfigurationFileReader());
	}

	static int Source(ConfigurationFileLoader<TestFile> loader)
	{
		return (int)loader.Instance.GetValue("Source", null, 0);
	}

	// A catalog file as the loader reads it: gzip(JSON + SHA-256 of the JSON); forged: the JSON is
	// changed after the check was made.
	static byte[] MakeFile(int source, bool forged = false)
	{
		byte[] json = Encoding.UTF8.GetBytes("{\"values\": {\"Source\": \"" + source + "\"}}");
		byte[] signed = json.Concat(SHA256.HashData(json)).ToArray();
		if (forged)
		{
			signed[json.Length - 4]++;
		}
		var output = new MemoryStream();
		using (var gzip = new GZipStream(output, CompressionMode.Compress))
		{
			gzip.Write(signed, 0, signed.Length);
		}
		return output.ToArray();
	}

	static void RunFramesUntil(Func<bool> done)
	{
		for (int i = 0; i < 500 && !done(); i++)
		{
			Engine.Frame();
			Thread.Sleep(10);
		}
	}

	static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "catalog-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// Serves fixed files on loopback; anything else is 404.
	sealed class FileServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string Url;

		public FileServer(Dictionary<string, byte[]> files)
		{
			Url = "http://127.0.0.1:" + FreePort() + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (listener.IsListening)
					{
						HttpListenerContext context = listener.GetContext();
						byte[] body;
						context.Response.StatusCode = files.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
						if (body != null)
						{
							context.Response.OutputStream.Write(body, 0, body.Length);
						}
						context.Response.Close();
					}
				}
				catch (Exception)
				{
					// Stopped.
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Stop();
		}
	}
}
