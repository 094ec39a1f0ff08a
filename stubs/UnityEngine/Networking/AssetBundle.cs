// The engine stand-in: asset bundles in the stand-in's own plain text format, the manifest, bundle
// hashes and the download cache.
//
// A bundle file is UTF-8 text:
//   AssetBundle <bundle name>
//   == asset <asset path>            the lines up to the next "==" are a prefab in the stand-in's
//   <prefab text>                    prefab format (the JSON of Prefab.cs, as Resources.Load<GameObject> reads it)
//   == scene <scene path>            a scene the bundle carries (built by the builder the host registers)
//   == manifest                      lines "<bundle name> <32 hex digit hash>" (the AssetBundleManifest asset)
// An asset of another type (Sprite, AudioClip, Texture2D, Material ...) listed with "== asset" and no
// text is a blank placeholder of that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, string> m_Assets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> m_AssetNames = new List<string>();
		readonly List<string> m_Scenes = new List<string>();
		AssetBundleManifest m_Manifest;

		AssetBundle() { }

		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
		}

		/// <summary>The bundle in these bytes, or null if they are no bundle.</summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null)
				return null;
			string text = Encoding.UTF8.GetString(binary).TrimStart('\uFEFF');
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			if (lines.Length == 0 || !lines[0].StartsWith("AssetBundle", StringComparison.Ordinal))
				return null;
			AssetBundle bundle = new AssetBundle();
			bundle.name = lines[0].Substring("AssetBundle".Length).Trim();
			string section = null, key = null;
			StringBuilder body = new StringBuilder();
			Action flush = () =>
			{
				if (section == "asset")
				{
					bundle.m_AssetNames.Add(key.ToLowerInvariant());
					bundle.m_Assets[key] = body.ToString();
				}
				else if (section == "manifest")
				{
					bundle.m_Manifest = new AssetBundleManifest(body.ToString());
				}
				body.Clear();
			};
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				if (line.StartsWith("== ", StringComparison.Ordinal))
				{
					flush();
					string header = line.Substring(3).Trim();
					int space = header.IndexOf(' ');
					section = space > 0 ? header.Substring(0, space) : header;
					key = space > 0 ? header.Substring(space + 1).Trim() : "";
					if (section == "scene")
						bundle.m_Scenes.Add(key);
				}
				else if (section != null)
				{
					body.Append(line).Append('\n');
				}
			}
			flush();
			return bundle;
		}

		public string[] GetAllAssetNames() { return m_AssetNames.ToArray(); }
		public string[] GetAllScenePaths() { return m_Scenes.ToArray(); }

		public bool Contains(string name) { return FindKey(name) != null; }

		// An asset is found by its path or by its file name, with or without extension, in any case.
		string FindKey(string name)
		{
			if (name == null)
				return null;
			if (m_Assets.ContainsKey(name))
				return name;
			foreach (string key in m_Assets.Keys)
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(key), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase))
					return key;
			}
			return null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			if (type == typeof(AssetBundleManifest) || (m_Manifest != null && name == "AssetBundleManifest"))
				return m_Manifest;
			string key = FindKey(name);
			if (key == null)
				return null;
			Object asset;
			if (m_Loaded.TryGetValue(key, out asset) && asset != null && type.IsInstanceOfType(asset))
				return asset;
			string text = m_Assets[key];
			if (type == typeof(GameObject) || type == typeof(Object))
				asset = string.IsNullOrWhiteSpace(text) ? null : Prefab.Read(text, Path.GetFileNameWithoutExtension(key));
			else if (typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
				asset = (Object)Activator.CreateInstance(type);
			if (asset != null && string.IsNullOrEmpty(asset.name))
				asset.name = Path.GetFileNameWithoutExtension(key);
			if (asset != null)
				m_Loaded[key] = asset;
			return asset;
		}

		/// <summary>Unloads the bundle (it then equals null), and with true also the assets loaded from it.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in m_Loaded.Values)
					if (asset != null)
						Object.DestroyImmediate(asset);
			m_Loaded.Clear();
			Object.DestroyImmediate(this);
		}
	}

	public class AssetBundleManifest : Object
	{
		readonly Dictionary<string, Hash128> m_Hashes = new Dictionary<string, Hash128>(StringComparer.OrdinalIgnoreCase);

		internal AssetBundleManifest(string text)
		{
			name = "AssetBundleManifest";
			foreach (string line in text.Split('\n'))
			{
				string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2)
					m_Hashes[parts[0]] = Hash128.Parse(parts[1]);
			}
		}

		/// <summary>The bundle's hash, or an invalid (all zero) hash if the manifest does not list it.</summary>
		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			Hash128 hash;
			return assetBundleName != null && m_Hashes.TryGetValue(assetBundleName, out hash) ? hash : new Hash128();
		}
	}

	public struct Hash128
	{
		uint m_0, m_1, m_2, m_3;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			m_0 = u32_0; m_1 = u32_1; m_2 = u32_2; m_3 = u32_3;
		}

		public bool isValid { get { return m_0 != 0 || m_1 != 0 || m_2 != 0 || m_3 != 0; } }

		public static Hash128 Parse(string hashString)
		{
			string hex = (hashString ?? "").Trim().PadRight(32, '0');
			Func<int, uint> part = i => { uint v; return uint.TryParse(hex.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber, null, out v) ? v : 0; };
			return new Hash128(part(0), part(1), part(2), part(3));
		}

		public override string ToString() { return m_0.ToString("x8") + m_1.ToString("x8") + m_2.ToString("x8") + m_3.ToString("x8"); }
	}

	/// <summary>The download cache of bundles fetched with UnityWebRequest.GetAssetBundle, kept as Unity
	/// keeps it across starts: a file by file name and version or hash under the data path's UnityCache.</summary>
	public static class Caching
	{
		internal static string Key(string url, string version)
		{
			string path = url ?? "";
			int query = path.IndexOfAny(new[] { '?', '#' });
			if (query >= 0)
				path = path.Substring(0, query);
			return Path.Combine(Engine.DataPath, "UnityCache", Path.GetFileName(path), version);
		}

		internal static byte[] Get(string key) { return File.Exists(key) ? File.ReadAllBytes(key) : null; }
		internal static void Put(string key, byte[] data) { Directory.CreateDirectory(Path.GetDirectoryName(key)); File.WriteAllBytes(key, data); }
		internal static void Remove(string key) { File.Delete(key); }

		public static bool IsVersionCached(string url, int version) { return Get(Key(url, "v" + (uint)version)) != null; }
		public static bool IsVersionCached(string url, Hash128 hash) { return Get(Key(url, "h" + hash)) != null; }
		public static bool MarkAsUsed(string url, Hash128 hash) { return IsVersionCached(url, hash); }

		internal static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}
}
