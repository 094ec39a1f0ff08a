/*
 * Loads Facebook profile pictures through the Facebook SDK's Graph API and gives them to callers
 * as RawImage components. GetPicture serves the signed-in user's picture from one static image,
 * and a sign-out notification clears that image. FetchFacebookPicture serves any user's picture at
 * a requested size through a least-recently-used cache of up to 160 entries. Both paths collect
 * the callbacks of callers who ask while a request is in flight and answer them all when that
 * single request returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Rebar.Saving;
using Rebar.Util;

public class FacebookProfilePicture
{

    private const int CacheSize = 160;
    private class CacheEntry
    {
        public readonly CacheKey Key;
        public readonly RawImage Value;
        public CacheEntry(CacheKey key, RawImage value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
    /// <summary>
    /// Equality compares both user and size, so the same user at two sizes is cached as two
    /// entries.
    /// </summary>
    private struct CacheKey
    {
        public readonly string User;
        public readonly int Size;
        public CacheKey(string user, int size)
        {
            this.User = user;
            this.Size = size;
        }
        public override bool Equals(object obj)
        {
            if (obj is CacheKey)
            {
                CacheKey other = (CacheKey)obj;
                return this.User == other.User && this.Size == other.Size;
            }
            return false;
        }
        public bool Equals(CacheKey other)
        {
            return this.User == other.User && this.Size == other.Size;
        }
        public override int GetHashCode()
        {
            return this.User.GetHashCode() + this.Size.GetHashCode() * 13;
        }
        public static bool operator ==(CacheKey a, CacheKey b)
        {
            return a.User == b.User && a.Size == b.Size;
        }
        public static bool operator !=(CacheKey a, CacheKey b)
        {
            return !(a == b);
        }
    }
    /// <summary>
    /// The dictionary finds a key's node quickly, and the linked list keeps recency order with the
    /// most recent entry at the front. Both structures must hold the same entries.
    /// </summary>
    private static Dictionary<CacheKey, LinkedListNode<CacheEntry>> cachedFacebookPictures = new Dictionary<CacheKey, LinkedListNode<CacheEntry>>();
    private static LinkedList<CacheEntry> cacheItems = new LinkedList<CacheEntry>();
    /// <summary>
    /// Callers waiting on a request still in flight, per key. A key is present only between sending
    /// its request and answering it.
    /// </summary>
    private static Dictionary<CacheKey, List<Action<RawImage>>> loadingPictures = new Dictionary<CacheKey, List<Action<RawImage>>>();

    private static RawImage image;
    private static bool listeningForSignOut;
    private static List<Action<RawImage>> callbacks;

    public static void GetPicture(Action<RawImage> callback)
    {
        if (callback == null)
        {
            return;
        }

        // Callers who are not signed in get null at once.
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated)
        {
            callback(null);
            return;
        }

        if (image != null)
        {
            callback(image);
            return;
        }

        // The sign-out observer is registered at most once.
        if (!listeningForSignOut)
        {
            StartListeningForSignOut();
        }

        // A non-null list means a request is already pending, so this caller just waits on it.
        if (callbacks != null)
        {
            callbacks.Add(callback);
        }
        else
        {
            callbacks = new List<Action<RawImage>>();
            callbacks.Add(callback);
            // The size scales with screen height against 1600. At 800 pixels high, the scale of
            // 0.5 gives (int)(219.6222 × 0.5) = 109 pixels square.
            float scale = Screen.height / 1600.0f;
            int pictureWidth = (int)(219.6222f * scale);
            string imageRequest = "/me/picture?width=" + pictureWidth + "&height=" + pictureWidth;
            FB.API(imageRequest, HttpMethod.GET, (result) =>
            {
                string error = result.Error;
                if (!String.IsNullOrEmpty(error))
                {
                    Debug.LogError("Error fetching facebook profile picture:" + error);
                }

                Texture2D tex2D = result.Texture;
                image = new GameObject("FacebookProfilePicture").AddComponent<RawImage>();
                image.texture = tex2D;
                // The list is detached before the callbacks run, so a callback that calls
                // GetPicture again gets the stored image directly.
                var oldCallbacks = callbacks;
                callbacks = null;
                foreach (var c in oldCallbacks)
                {
                    c(image);
                }
            });
        }
    }

    static void StartListeningForSignOut()
    {
        listeningForSignOut = true;
        NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationChanged, "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance, false);
    }

    /// <summary>
    /// This only drops the image. The next GetPicture call while signed in requests a fresh one.
    /// </summary>
    static void FacebookAuthenticationChanged(Notification note)
    {
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated)
        {
            image = null;
        }
    }

    public static void FetchFacebookPicture(string user, int requestedSize, int designSize, Action<RawImage> callback)
    {
        if (callback == null)
        {
            return;
        }

        var key = new CacheKey(user, requestedSize);
        var cachedImage = GetFromCache(key);
        if (cachedImage != null)
        {
            callback(cachedImage);
            return;
        }

        List<Action<RawImage>> callbacksThisPicture;
        if (loadingPictures.TryGetValue(key, out callbacksThisPicture))
        {
            callbacksThisPicture.Add(callback);
            return;
        }

        callbacksThisPicture = new List<Action<RawImage>>();
        callbacksThisPicture.Add(callback);
        loadingPictures.Add(key, callbacksThisPicture);
        float scale = Screen.height / 1600.0f;
        // For example, a requestedSize of 200 on a screen 1200 pixels high gives a scale of 0.75
        // and a 150-pixel request.
        int pictureWidth = (int)(requestedSize * scale);
        string imageRequest = "/" + user + "/picture?width=" + pictureWidth + "&height=" + pictureWidth;
        FB.API(imageRequest, HttpMethod.GET, (result) =>
        {
            string error = result.Error;
            if (!String.IsNullOrEmpty(error))
            {
                Debug.LogError("Error fetching facebook profile picture:" + error);
            }
            var tex2D = result.Texture;
            RawImage picture = null;
            if (tex2D != null)
            {
                picture = new GameObject("FacebookProfilePicture").AddComponent<RawImage>();
                picture.texture = tex2D;
            }

            // The key leaves the pending map and the picture enters the cache before the callbacks
            // run. A callback that asks for the same key again therefore gets a loaded picture
            // from the cache instead of starting a second request.
            var oldCallbacks = callbacksThisPicture;
            callbacksThisPicture = null;
            loadingPictures.Remove(key);

            AddToCache(key, picture);

            foreach (var c in oldCallbacks)
            {
                c(picture);
            }
        });
    }

    /// <summary>
    /// New entries go to the front. When the count passes 160, the entry at the back, the least
    /// recently used, is dropped from both structures.
    /// </summary>
    static void AddToCache(CacheKey key, RawImage value)
    {
        var entry = new CacheEntry(key, value);
        cachedFacebookPictures[key] = cacheItems.AddFirst(entry);
        if (cacheItems.Count > CacheSize)
        {
            var oldest = cacheItems.Last;
            cachedFacebookPictures.Remove(oldest.Value.Key);
            cacheItems.RemoveLast();
        }
    }

    /// <summary>
    /// A hit moves the node to the front, marking it most recently used.
    /// </summary>
    static RawImage GetFromCache(CacheKey key)
    {
        LinkedListNode<CacheEntry> node;
        if (cachedFacebookPictures.TryGetValue(key, out node))
        {
            cacheItems.Remove(node);
            cacheItems.AddFirst(node);
            return node.Value.Value;
        }

        return null;
    }
}
