/*
 * Serves URL downloads from a local cache: each URL maps to a file under the temporary cache path,
 * which is loaded through a file URL when present and written after a successful download.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

public static class WWWCache
{
    public static WWW LoadFromCacheOrDownload (string url)
    {
        string cachePath = UrlToCachePath(url);

        if (!String.IsNullOrEmpty(url) && File.Exists(cachePath))
        {
            return new WWW("file:///" + cachePath);
        }

        return new WWW(url);
    }

    public static IEnumerator LoadFromCacheOrDownload (string url, Action<WWW> callback)
    {
        if (String.IsNullOrEmpty(url))
        {
            yield break;
        }

        WWW file = LoadFromCacheOrDownload(url);
        yield return file;

        if (String.IsNullOrEmpty(file.error))
        {
            AddToCache(file);
        }

        callback(file);
    }

    public static void AddToCache (WWW file)
    {
        if (!file.isDone)
        {
            Debug.LogWarning("Can't cache a download before it's finished");
        }
        else if (!String.IsNullOrEmpty(file.error))
        {
            Debug.LogWarning("Can't cache a download that failed: " + file.error);
        }
        else if (!file.url.StartsWith("file://"))
        {
            File.WriteAllBytes(UrlToCachePath(file.url), file.bytes);
        }
    }

    private static string StrToBase64 (string str)
    {
        var bytes = Encoding.UTF8.GetBytes(str);
        return Convert.ToBase64String(bytes);
    }

    private static string UrlToCachePath(string url)
    {
        // Base64 output can contain '/', which would split the name into directories, so it is
        // replaced with '_'.
        return Path.Combine(Application.temporaryCachePath, StrToBase64(url).Replace('/', '_'));
    }
}
