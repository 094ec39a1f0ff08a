// The engine stand-in: a plain replacement for Unity's Resources, reading from Engine.ResourcesPath
// (the folder Resources next to the program, where the game's src/Resources is copied).
// A GameObject (or a component of one) is a prefab in the stand-in's format: <path>.prefab.json (see Prefab).
// A TextAsset is the file <path>.<ext> with a text extension Unity takes (.bytes, .txt, .json ...); none: null.
// Art and sound are not read: Sprite, Texture2D, AudioClip, Material ... requests get a blank object with
// the asset's name (made by the type's parameterless constructor), the same one each time.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			bool wantsObject = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			if (wantsObject)
			{
				GameObject prefab = LoadPrefab(path);
				if (prefab != null) return type == typeof(Object) || type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
				if (type != typeof(Object)) return null;
			}
			if (type == typeof(TextAsset) || type == typeof(Object)) return LoadText(path);
			return Blank(type, path);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		static GameObject LoadPrefab(string path)
		{
			Object cached;
			string key = "prefab:" + path;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return (GameObject)cached;
			string file = Path.Combine(Engine.ResourcesPath, path + Prefab.Extension);
			if (!File.Exists(file)) return null;
			GameObject prefab = Prefab.Read(File.ReadAllText(file), path);
			s_Cache[key] = prefab;
			return prefab;
		}

		static readonly string[] s_TextExtensions = { ".bytes", ".txt", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		static TextAsset LoadText(string path)
		{
			Object cached;
			string key = "text:" + path;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return (TextAsset)cached;
			foreach (string ext in s_TextExtensions)
			{
				string file = Path.Combine(Engine.ResourcesPath, path + ext);
				if (!File.Exists(file)) continue;
				TextAsset asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = path.Substring(path.LastIndexOf('/') + 1);
				s_Cache[key] = asset;
				return asset;
			}
			return null;
		}

		// A blank asset of the type named after the path's last part, or null if the type has no constructor.
		internal static Object Blank(Type type, string path)
		{
			if (type.IsAbstract || type == typeof(Object) || type == typeof(TextAsset)) return null;
			Object cached;
			string key = type.FullName + ":" + path;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
			Object blank;
			try
			{
				blank = (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return null;
			}
			blank.name = path.Substring(path.LastIndexOf('/') + 1);
			s_Cache[key] = blank;
			return blank;
		}

		internal static void Clear() { s_Cache.Clear(); }
	}

	// The text or bytes of a file under Resources.
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text ?? "")) { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

		public string text
		{
			get
			{
				int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return System.Text.Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
			}
		}

		public override string ToString() { return text; }
	}
}
