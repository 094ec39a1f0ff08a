using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	/// <summary>
	/// Loads one configuration file. At once: the cached copy (the last one downloaded, under
	/// Application.persistentDataPath), else the copy bundled in Resources. Then, once a session,
	/// a newer copy is downloaded from the URL, or the mirror when the URL fails; it is cached for
	/// the next start and, if the player agrees, used at once. Every copy goes through the reader
	/// and its trailing check; a copy that fails is refused and the next one tried.
	/// URLs are formats: {0} is the application's version.
	/// </summary>
	public class ConfigurationFileLoader<T> where T : ConfigurationFile
	{
		readonly string name;
		readonly IConfigurationFileReader reader;
		readonly string url;
		readonly string mirrorUrl;
		readonly Func<Dictionary<string, object>, T> factory;
		readonly Action<string, string, string, string, Action<bool>> confirm;

		byte[] loadedBytes;
		bool downloadStarted;

		/// <param name="confirm">Asks the player (message, title, ok, cancel) and answers true for ok.</param>
		public ConfigurationFileLoader(string name, IConfigurationFileReader reader, string url, string mirrorUrl,
			Func<Dictionary<string, object>, T> factory, Action<string, string, string, string, Action<bool>> confirm)
		{
			this.name = name;
			this.reader = reader;
			this.url = url;
			this.mirrorUrl = mirrorUrl;
			this.factory = factory;
			this.confirm = confirm;
		}

		/// <summary>
		/// The file in use; null until one has loaded.
		/// </summary>
		public T Instance { get; private set; }

		/// <summary>
		/// Where the last downloaded copy is kept, e.g. "catalog.json.gz".
		/// </summary>
		public string CachePath
		{
			get { return Path.Combine(Application.persistentDataPath, name + "." + reader.FileExtension); }
		}

		/// <summary>
		/// Loads the cached copy, else the bundled one, and starts the download if it has not run
		/// this session.
		/// </summary>
		public void InitializeConfigurationFile()
		{
			byte[] bytes = ReadCache();
			T loaded = bytes != null ? Read(bytes, CachePath) : null;
			if (loaded == null)
			{
				bytes = ReadBundled();
				loaded = bytes != null ? Read(bytes, "Resources/" + name) : null;
			}
			if (loaded != null)
			{
				Use(loaded, bytes);
			}
			else
			{
				Debug.LogError("No usable " + name + " configuration file");
			}

			if (!downloadStarted)
			{
				downloadStarted = true;
				ThreadingUtil.Instance.RunLater(Download());
			}
		}

		IEnumerator Download()
		{
			foreach (string format in new[] { url, mirrorUrl })
			{
				if (String.IsNullOrEmpty(format))
				{
					continue;
				}
				var www = new WWW(String.Format(format, Application.version));
				yield return www;
				if (!String.IsNullOrEmpty(www.error))
				{
					Debug.LogWarning("Could not download " + www.url + ": " + www.error);
					continue;
				}

				byte[] bytes = www.bytes;
				if (loadedBytes != null && bytes.SequenceEqual(loadedBytes))
				{
					yield break;
				}
				T downloaded = Read(bytes, www.url);
				if (downloaded == null)
				{
					continue;
				}
				WriteCache(bytes);
				if (Instance == null)
				{
					Use(downloaded, bytes);
				}
				else
				{
					confirm("New game content has been downloaded. Load it now?", "Update", "Yes", "Later", ok =>
					{
						if (ok)
						{
							Use(downloaded, bytes);
						}
						else
						{
							downloaded.Unload();
						}
					});
				}
				yield break;
			}
		}

		/// <summary>
		/// Checks and reads one copy; null (and a logged reason) if it is refused.
		/// </summary>
		T Read(byte[] bytes, string source)
		{
			try
			{
				var validator = new DigestConfigurationFileValidator();
				int signatureStart;
				byte[] data = reader.GetData(bytes, validator, out signatureStart);
				if (signatureStart < 0)
				{
					Debug.LogError("Refused " + source + ": too short");
					return null;
				}
				reader.AddDataToHash(data, validator);
				if (!validator.IsValid(data, signatureStart))
				{
					Debug.LogError("Refused " + source + ": its check does not match its content");
					return null;
				}
				var content = new byte[signatureStart];
				Array.Copy(data, content, signatureStart);
				Dictionary<string, object> root = reader.ReadDictionary(content);
				if (root == null)
				{
					Debug.LogError("Refused " + source + ": it does not parse");
					return null;
				}
				return factory(root);
			}
			catch (Exception e)
			{
				Debug.LogError("Refused " + source + ": " + e.Message);
				return null;
			}
		}

		void Use(T loaded, byte[] bytes)
		{
			T old = Instance;
			Instance = loaded;
			loadedBytes = bytes;
			if (old != null)
			{
				if (ConfigurationFile.Instance == old)
				{
					ConfigurationFile.Instance = loaded;
				}
				old.Unload();
			}
		}

		byte[] ReadCache()
		{
			try
			{
				return File.Exists(CachePath) ? File.ReadAllBytes(CachePath) : null;
			}
			catch (IOException e)
			{
				Debug.LogWarning("Could not read " + CachePath + ": " + e.Message);
				return null;
			}
		}

		void WriteCache(byte[] bytes)
		{
			try
			{
				File.WriteAllBytes(CachePath, bytes);
			}
			catch (IOException e)
			{
				Debug.LogWarning("Could not write " + CachePath + ": " + e.Message);
			}
		}

		byte[] ReadBundled()
		{
			var asset = Resources.Load<TextAsset>(name);
			return asset != null ? asset.bytes : null;
		}
	}
}
