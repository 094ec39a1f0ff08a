// The engine stand-in: the host map of the stand-in's networking. The code's URLs stay as written;
// a host listed here is answered by a replacement server on this machine instead. Entries come
// from the environment variable UNITY_HOST_MAP ("config.example.com=127.0.0.1:8081;cdn.example.com=127.0.0.1:8082")
// and from Map calls by the host or a test.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public static class HostMap
	{
		static readonly Dictionary<string, string> s_Map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		static HostMap()
		{
			string setting = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
			if (string.IsNullOrEmpty(setting))
				return;
			foreach (string entry in setting.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = entry.IndexOf('=');
				if (eq > 0)
					s_Map[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
			}
		}

		/// <summary>Answers requests for host (a name, or name:port) from replacement ("127.0.0.1:8081").</summary>
		public static void Map(string host, string replacement)
		{
			lock (s_Map)
				s_Map[host] = replacement;
		}

		/// <summary>The URL with its host replaced if the map lists it ("host:port" first, then "host").</summary>
		public static string Rewrite(string url)
		{
			Uri uri;
			if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
				return url;
			string replacement;
			lock (s_Map)
			{
				if (!s_Map.TryGetValue(uri.Host + ":" + uri.Port, out replacement) && !s_Map.TryGetValue(uri.Host, out replacement))
					return url;
			}
			UriBuilder builder = new UriBuilder(uri);
			int colon = replacement.LastIndexOf(':');
			if (colon > 0)
			{
				builder.Host = replacement.Substring(0, colon);
				builder.Port = int.Parse(replacement.Substring(colon + 1));
			}
			else
			{
				builder.Host = replacement;
			}
			if (builder.Scheme == "https" && (builder.Host == "127.0.0.1" || builder.Host == "localhost"))
				builder.Scheme = "http";
			return builder.Uri.ToString();
		}
	}
}
