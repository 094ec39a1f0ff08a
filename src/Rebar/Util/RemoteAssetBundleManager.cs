using Rebar.Sauron;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Experimental.Networking;

namespace Rebar.Util
{
	/// <summary>
	/// Maintains a list of bundles that have already been downloaded, fetches new bundles, and handles asset bundle
	/// management stuff like caching.
	/// </summary>
	public class RemoteBundleManager
	{
		private static readonly string ContentRequestURL = "https://" + Sauron.Sauron.HostName + "/content";

		public string DefaultBucket { get; set; }

		private Dictionary<string, RemoteContentToken> tokens;
		private Dictionary<RemoteContentToken, AssetBundle> loadedBundles = new Dictionary<RemoteContentToken, AssetBundle>();
		private Dictionary<string, List<IGetContentDelegate>> downloadListeners;


		private static RemoteBundleManager instance = new RemoteBundleManager();
		public static RemoteBundleManager Instance { get { return instance; } }

		private RemoteBundleManager()
		{
		}

		static string GetTokensFilePath()
		{
			return Path.Combine(ApplicationUtils.PersistentDataPath, "downloadedBundles.json");
		}

		void ReadTokensFromFile()
		{
			tokens = new Dictionary<string, RemoteContentToken>();
			string filePath = GetTokensFilePath();
			if (!File.Exists(filePath))
				return;

			JSONObject obj;
			try {
				obj = JSONObject.Parse(File.ReadAllText(GetTokensFilePath()));
			} catch (Exception e) {
				Debug.LogError("Error reading remote bundle token file: " + e);
				return;
			}
			if (obj == null)
				return;

			foreach (var pair in obj) {
				string error;
				var token = RemoteContentToken.GenerateToken(pair.Value.Obj, out error);
				if (token != null)
					tokens[pair.Key] = token;
			}

		}

		void WriteTokensToFile()
		{
			if (tokens == null)
				return;
			string filePath = GetTokensFilePath();
			JSONObject obj = new JSONObject();
			foreach (var pair in tokens)
				obj[pair.Key] = pair.Value.ToJSON();
			File.WriteAllText(filePath, obj.ToString());
		}

		/// <summary>
		/// Returns the cached RemoteContentToken for the given content identifier, which includes a content URL.
		/// </summary>
		public RemoteContentToken GetTokenForContent(RemoteContentIdentifier RCI)
		{
			if (RCI == null)
				return null;
			if (string.IsNullOrEmpty(RCI.ContentName))
				return null;

			if (tokens == null)
				ReadTokensFromFile();

			string key = (RCI.BucketName ?? DefaultBucket) + " " + RCI.ContentName;
			return tokens.Get(key);
		}

		void SetTokenForContent(RemoteContentToken token, AssetBundle bundle, string bucketName, string contentName)
		{
			if (tokens == null)
				ReadTokensFromFile();

			string key = bucketName + " " + contentName;
			if (token == null) {
				if (!tokens.Remove(key))
					return;
			} else {
				tokens[key] = token;
				loadedBundles[token] = bundle;
				PrefabLoader.AddAssetBundle(bundle);
			}

			WriteTokensToFile();
		}

		void RemoveToken(RemoteContentToken token, bool unloadAllLoadedObjects)
		{
			if (tokens == null)
				ReadTokensFromFile();

			string key = null;
			foreach (var pair in tokens) {
				if (pair.Value.Equals(token)) {
					key = pair.Key;
					break;
				}
			}
			if (key != null)
				tokens.Remove(key);

			WriteTokensToFile();

			AssetBundle bundle = loadedBundles.Get(token);
			if (bundle != null)
				bundle.Unload(unloadAllLoadedObjects);
		}

		/// <summary>
		/// Uses the given token to see if the content is currently cached.
		/// </summary>
		/// <returns><c>true</c>, if the content is cached, <c>false</c> otherwise.</returns>
		/// <param name="token">Content token.</param>
		/// <param name="hash">Hash.</param>
		public bool IsCached(RemoteContentToken token, Hash128 hash = new Hash128())
		{
			if (token == null || token.IsExpired)
				return false;
#pragma warning disable CS0618 // Type or member is obsolete
			if (hash.isValid)
				return Caching.IsVersionCached(token.URL, hash);
			return Caching.IsVersionCached(token.URL, (int)token.version);
#pragma warning restore CS0618
		}

		public bool IsCached(RemoteContentIdentifier RCI)
		{
			return IsCached(GetTokenForContent(RCI), GetHashForIdentifier(RCI));
		}

		public void Use(RemoteContentIdentifier RCI)
		{
			if (RCI != null) {
				RemoteContentToken token = GetTokenForContent(RCI);
				if (token != null) {
					Hash128 hash = GetHashForIdentifier(RCI);
					Caching.MarkAsUsed(token.URL, hash);
				}
			}
		}

		public void Delete(RemoteContentToken token, bool unloadAllLoadedObjects)
		{
			if (token == null)
				return;
			// Setting a bad CRC here is a dirty hack, but I don't see a way to explicitly delete a cached bundle
			string trivialURL = "http://127.0.0.1/" + Path.GetFileName(token.URL);
			UnityWebRequest req = UnityWebRequest.GetAssetBundle(trivialURL, token.version, token.crc + 1);
			req.Send();
			RemoveToken(token, unloadAllLoadedObjects);
		}


		Hash128 GetHashForIdentifier(RemoteContentIdentifier RCI)
		{
			AssetBundleManifest manifest = AssetBundleLoader.GetAssetBundleManifest();
			if (manifest == null)
				return new Hash128();
			return manifest.GetAssetBundleHash(RCI.BundleName);
		}

		public void Refresh(RemoteContentToken token)
		{
			RemoveToken(token, true);
		}

		public void RecheckTokenForContent(RemoteContentIdentifier rci)
		{
			var token = GetTokenForContent(rci);
			if (token != null)
				ThreadingUtil.Instance.RunLater(RedownloadToken(token, rci.BucketName, rci.ContentName, float.PositiveInfinity), 0);
		}

		public void Unload(RemoteContentToken token, bool unloadAllLoadedObjects)
		{
			AssetBundle bundle;
			if (loadedBundles.TryGetValue(token, out bundle)) {
				bundle.Unload(unloadAllLoadedObjects);
				loadedBundles.Remove(token);
			}
		}


		/// <summary>
		/// Fetches the AssetBundle from the given content identifier, fetches the bundle from the server
		/// according to the rules in the content identifier and token, and then calls the listener's methods
		/// to communicate with the user.
		/// </summary>
		/// <param name="RCI">Remote content identifier.</param>
		public void GetContentAsync(RemoteContentIdentifier RCI, IGetContentDelegate callback, float timeout = float.PositiveInfinity)
		{
			if (ThreadingUtil.Instance.IsMainThread) {
				ThreadingUtil.Instance.RunLater(GetContentCoroutine(RCI, callback, timeout), 0);
			} else {
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					GetContentAsync(RCI, callback, timeout);
				}, 0);
			}
		}

		//Ensures that only one callback will be run per download. Returns true if this is the first listener.
		bool RegisterListener(string listenerListKey, IGetContentDelegate callback)
		{
			// Register the listener to receive messages when the download is / isn't completed.
			if (downloadListeners == null)
				downloadListeners = new Dictionary<string, List<IGetContentDelegate>>();

			List <IGetContentDelegate> listenerList;
			if (downloadListeners.TryGetValue(listenerListKey, out listenerList)) {
				int index = listenerList.IndexOf(callback);
				if (index >= 0)
					return index == 0;
				listenerList.Add(callback);
				return false;
			}

			listenerList = new List<IGetContentDelegate>();
			listenerList.Add(callback);
			downloadListeners[listenerListKey] = listenerList;
			return true;
		}

		void CallAllListeners(string listenerListKey, Action<IGetContentDelegate> action, bool removeWhenDone)
		{
			List<IGetContentDelegate> listenerList;
			if (downloadListeners.TryGetValue(listenerListKey, out listenerList)) {
				foreach (var listener in listenerList.ToArray())
					action(listener);
				if (removeWhenDone)
					downloadListeners.Remove(listenerListKey);
			}
		}

		static UnityWebRequest BeginTokenDownload(string bucketName, string contentName)
		{
			WWWForm form = new WWWForm();
			form.AddField("bucketName", bucketName);
			form.AddField("contentName", contentName);
			form.AddField("screenWidth", Screen.width);
			form.AddField("screenHeight", Screen.height);
#if UNITY_IOS
			string platform = "ios";
#else
			string platform = "android";
#endif
			form.AddField("platform", platform);
			
			return UnityWebRequest.Post(ContentRequestURL, form);
		}

		/// <summary>
		/// Coroutine that gets AssetBundle content.
		/// </summary>
		public IEnumerator GetContentCoroutine(RemoteContentIdentifier RCI, IGetContentDelegate listener, float timeout = float.PositiveInfinity)
		{
			if (listener == null) {
				Debug.LogError("A listener must be provided for fetching a remote asset bundle.");
				yield break;
			}

			string bucketName = RCI.BucketName ?? DefaultBucket;
			string contentName = RCI.ContentName;

			if (string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(contentName)) {
				listener.ContentNotRetrieved("Empty bucket or content name");
				yield break;
			}

			string listenerListKey = bucketName + " " + contentName;
			if (!RegisterListener(listenerListKey, listener)) {
				yield break;
			}

			RemoteContentToken token = GetTokenForContent(RCI);
			if (token == null || token.IsExpired) {

				var tokenResponse = BeginTokenDownload(bucketName, contentName);
				tokenResponse.Send();
				while (!tokenResponse.downloadHandler.isDone && (timeout -= Time.deltaTime) >= 0) {
					yield return null;
				}
				if (!tokenResponse.downloadHandler.isDone) {
					tokenResponse.Abort();
					CallAllListeners(listenerListKey, callback => callback.ContentNotRetrieved("Timeout downloading token for " + RCI), true);
					yield break;
				}
				if (!string.IsNullOrEmpty(tokenResponse.error)) {
					CallAllListeners(listenerListKey, callback => callback.ContentNotRetrieved(tokenResponse.error), true);
					yield break;
				}
				
				string error;
				RemoteContentToken newToken = RemoteContentToken.GenerateToken(tokenResponse.downloadHandler.text, out error);
				if (!string.IsNullOrEmpty(error) || newToken == null) {
					// If the token is invalid, simply report that no content was retrieved.
					CallAllListeners(listenerListKey, callback => callback.ContentNotRetrieved(error), true);
					yield break;
				}
				if (token != null && !newToken.Equals(token))
					Delete(token, false);
				token = newToken;
			}
			var finalDownload = DownloadBundle(RCI, token, listener, timeout);
			while (finalDownload.MoveNext())
				yield return finalDownload.Current;
		}

		IEnumerator RedownloadToken(RemoteContentToken token, string bucketName, string contentName, float timeout = float.PositiveInfinity)
		{
			if (token == null)
				yield break;
			if (bucketName == null)
				bucketName = DefaultBucket;
			if (string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(contentName))
				yield break;

			var tokenResponse = BeginTokenDownload(bucketName, contentName);
			tokenResponse.Send();
			while (!tokenResponse.downloadHandler.isDone && (timeout -= Time.deltaTime) >= 0) {
				yield return null;
			}
			if (!tokenResponse.downloadHandler.isDone) {
				tokenResponse.Abort();
				yield break;
			}
			if (!string.IsNullOrEmpty(tokenResponse.error))
				yield break;

			string error;
			RemoteContentToken newToken = RemoteContentToken.GenerateToken(tokenResponse.downloadHandler.text, out error);
			if (!string.IsNullOrEmpty(error))
				yield break;
			if (token != null && !newToken.Equals(token))
				Refresh(token);
		}

		bool IsAssetBundleDownloadDone(UnityWebRequest assetBundleRequest, bool cached)
		{
			if (assetBundleRequest.downloadHandler.isDone)
				return true;
			if (!cached) {
				// NOTE: workaround, see https://issuetracker.unity3d.com/issues/unitywebrequest-dot-isdone-is-false-after-an-asynchronous-abort
				if (!assetBundleRequest.isDone)
					return false;
				// Pre-2017.3 behavior, where this method returns immediately.
				if (assetBundleRequest.downloadProgress != 0)
					return false;
			}
			// Test the download handler though. Its done state is not effected by the bug above.
			var abRequest = assetBundleRequest.downloadHandler as DownloadHandlerAssetBundle;
			if (abRequest.assetBundle == null)
				return false;
			return true;
		}

		public IEnumerator DownloadBundle(RemoteContentIdentifier RCI, RemoteContentToken token, IGetContentDelegate aCallback, float timeout = float.PositiveInfinity)
		{
			string bucketName = RCI.BucketName ?? DefaultBucket;
			string contentName = RCI.ContentName;
			string listenerListKey = bucketName + " " + contentName;
			if (!RegisterListener(listenerListKey, aCallback))
				yield break;

			AssetBundle bundle = loadedBundles.Get(token);
			if (bundle != null) {
				Use(RCI);
			} else {
				bool cached = IsCached(RCI);

				Hash128 hash = GetHashForIdentifier(RCI);
				UnityWebRequest contentResponse;
				if (hash.isValid) {
					if (token.hasCRC) {
						contentResponse = UnityWebRequest.GetAssetBundle(token.URL, hash, token.crc);
					} else {
						contentResponse = UnityWebRequest.GetAssetBundle(token.URL, hash, 0);
					}
				} else {
#pragma warning disable CS0618 // Type or member is obsolete
					if (token.hasCRC) {
						contentResponse = UnityWebRequest.GetAssetBundle(token.URL, token.version, token.crc);
					} else {
						contentResponse = UnityWebRequest.GetAssetBundle(token.URL, token.version, 0);
					}
#pragma warning restore CS0618
				}

				contentResponse.Send();

				float lastProgress = -1, lastUpdateTime = Time.unscaledTime;
				bool shouldContinue;
				while (true) {
					CallAllListeners(listenerListKey, callback => callback.Progress(contentResponse.downloadProgress, token.contentSize), false);
					lastProgress = contentResponse.downloadProgress;

					if (!IsAssetBundleDownloadDone(contentResponse, cached))
						yield return new WaitForSeconds(0.1f);

					if (contentResponse.downloadProgress > lastProgress)
						lastUpdateTime = Time.unscaledTime;

					float timeSinceLastUpdate = Time.unscaledTime - lastUpdateTime;

					shouldContinue = !IsAssetBundleDownloadDone(contentResponse, cached) && timeSinceLastUpdate < timeout;
					if (shouldContinue)
						CallAllListeners(listenerListKey, callback => shouldContinue &= callback.ShouldContinue(timeSinceLastUpdate), false);
					if (!shouldContinue)
						break;
				}

				if (!IsAssetBundleDownloadDone(contentResponse, cached)) {
					contentResponse.Abort();
					CallAllListeners(listenerListKey, callback => callback.ContentNotRetrieved("Timeout downloading bundle for " + token), true);
					yield break;
				}
				if (!string.IsNullOrEmpty(contentResponse.error)) {
					CallAllListeners(listenerListKey, callback => callback.ContentNotRetrieved(contentResponse.error), true);
					yield break;
				}

				bundle = (contentResponse.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
			}
			if (bundle == null) {
				CallAllListeners(listenerListKey, callback => callback.ContentNotRetrieved("Response did not contain a valid asset bundle"), true);
				yield break;
			}

			SetTokenForContent(token, bundle, bucketName, contentName);

			CallAllListeners(listenerListKey, callback => callback.Progress(1.0f, token.contentSize), false);
			CallAllListeners(listenerListKey, callback => callback.ContentRetrieved(bundle, token), true);
		}
	}

	public class RemoteContentIdentifier
	{
		public readonly string BucketName;
		public readonly string ContentName;
		public readonly string BundleName;

		public RemoteContentIdentifier(JSONObject obj)
		{
			if (obj.ContainsKey("bucketName"))
				BucketName = obj.GetString("bucketName");
			if (obj.ContainsKey("contentName"))
				ContentName = obj.GetString("contentName");
			if (obj.ContainsKey("bundleName"))
				BundleName = obj.GetString("bundleName");
			else
				BundleName = ContentName;
		}

		public RemoteContentIdentifier(string bucketName, string contentName, string bundleName = null)
		{
			BucketName = bucketName;
			ContentName = contentName;
			BundleName = bundleName ?? ContentName;
		}

		public bool HasContent { get { return !string.IsNullOrEmpty(ContentName); } }

		public override string ToString()
		{
			return ToJSON().ToString();
		}

		public virtual JSONObject ToJSON(JSONObject obj = null)
		{
			if (obj == null)
				obj = new JSONObject();
			if (BucketName != null)
				obj["bucketName"] = BucketName;
			if (ContentName != null)
				obj["contentName"] = ContentName;
			if (BundleName != null && BundleName != ContentName)
				obj["bundleName"] = BundleName;
			return obj;
		}

		public override bool Equals(object obj)
		{
			var other = obj as RemoteContentIdentifier;
			return other != null 
				&& BucketName == other.BucketName
				&& ContentName == other.ContentName
				&& BundleName == other.BundleName;
		}

		public override int GetHashCode()
		{
			return (BucketName ?? "bucket").GetHashCode() ^ (ContentName ?? "content").GetHashCode() ^ (BundleName ?? "bundle").GetHashCode();
		}
	}

	/// <summary>
	/// Represents a token from a remote server which indicates that a certain asset bundle is available for download
	/// at the given URL.
	/// </summary>
	public sealed class RemoteContentToken {
		internal readonly string URL;
		internal readonly uint version;
		internal readonly uint crc;
		internal readonly bool hasCRC;
		internal readonly int contentSize;
		internal bool stale;

		RemoteContentToken(JSONObject jsonObj)
		{
			URL = jsonObj.GetString("contentURL");
			URL = URL.Replace("\\/", "/");
			URL = URL.Replace(" ", "+");
			if (jsonObj.ContainsKey("contentVersion"))
				version = (uint)jsonObj.GetNumber("contentVersion");
			hasCRC = jsonObj.ContainsKey("contentCRC");
			if (hasCRC)
				crc = (uint)jsonObj.GetNumber("contentCRC");
			contentSize = -1;
			if (jsonObj.ContainsKey("contentSize"))
				contentSize = (int)jsonObj.GetNumber("contentSize");
		}

		public static RemoteContentToken GenerateToken(string json, out string error)
		{
			JSONObject obj = JSONObject.Parse(json);
			return GenerateToken(obj, out error, json);
		}

		public static RemoteContentToken GenerateToken(JSONObject obj, out string error, string originalJSON = null)
		{
			error = null;
			if (obj == null) {
				error = "Invalid JSON: " + originalJSON;
				return null;
			}
			if (obj.ContainsKey("error")) {
				error = obj.GetString("error");
				return null;
			}

			if (!obj.ContainsKey("contentURL")) {
				error = "No URL returned";
				return null;
			}

			return new RemoteContentToken(obj);
		}

		public static RemoteContentToken TokenForLocalBundle(string path, string assetBundleName, out string error)
		{
			string fullName = Path.Combine(path, assetBundleName);
			if (!File.Exists(fullName)) {
				error = "File " + fullName + " does not exist";
				return null;
			}
			AssetBundleManifest manifest = AssetBundleLoader.GetAssetBundleManifest();
			if (manifest == null) {
				error = "Asset Bundle Manifest not loaded";
				return null;
			}

			var hash = manifest.GetAssetBundleHash(assetBundleName);
			if (!hash.isValid) {
				error = "Invalid hash " + hash.ToString();
				return null;
			}

			string url = "file://" + fullName;
			int version = 1;
			long contentSize = new FileInfo(fullName).Length;

			var obj = new JSONObject();
			obj["contentURL"] = url;
			obj["contentVersion"] = (long)version;
			obj["contentSize"] = contentSize;

			return GenerateToken(obj, out error, null);
		}

		public override bool Equals(object obj)
		{
			var other = obj as RemoteContentToken;
			return other != null
				&& URL.Equals(other.URL)
				&& version == other.version
				&& crc == other.crc
				&& hasCRC == other.hasCRC
				&& contentSize == other.contentSize;
		}

		public override int GetHashCode()
		{
			return URL.GetHashCode() ^ version.GetHashCode() ^ crc.GetHashCode() ^ hasCRC.GetHashCode() ^ contentSize.GetHashCode();
		}

		public override string ToString()
		{
			return ToJSON().ToString();
		}

		public JSONObject ToJSON(JSONObject obj = null)
		{
			if (obj == null)
				obj = new JSONObject();
			obj["contentURL"] = new JSONValue(URL);
			obj["contentVersion"] = new JSONValue((double)version);
			if (hasCRC)
				obj["contentCRC"] = new JSONValue((long)crc);
			if (contentSize >= 0)
				obj["contentSize"] = new JSONValue((long)contentSize);
			return obj;
		}

		public void ExpireToken()
		{
			stale = true;
		}

		public bool IsExpired {
			get {
				return stale;
			}
		}
	}

	/// <summary>
	/// Used to hold anti-tamper values when optimizing for speed is not important.
	/// Values are XOR'ed and offset with variously sized integers to make them harder to modify if they
	/// are, for instance, stored in a file somewhere.
	/// Note that this struct should be used even if it's the only thing in a class; because these
	/// fields are readonly, there is no risk of another script setting their value without using the
	/// object's methods (which we can guard against tampering).
	/// </summary>
	[System.Serializable]
	public struct SecureValue : System.Runtime.Serialization.ISerializable, IEquatable<SecureValue>
	{
		private const uint OffsetFrom = 12986697U;

		private const uint XorWith = 2720832070U;

		private const uint XorWith2 = 781539049U;

		private readonly uint encodedValue1, encodedValue2;


		bool IEquatable<SecureValue>.Equals(SecureValue other)
		{
			bool eq;
			try  {
				eq = (int)this == (int)other;
			} catch (InvalidOperationException) {
				eq = false;
			}
			return eq;
		}

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("v", (int)this);
		}

		public override string ToString()
		{
			int val;
			string str;
			try {
				val = (int)this;
				str = val.ToString();
			} catch (InvalidOperationException) {
				str = "<corrupt>";
			}
			return str;
		}

		public bool Validate()
		{
			int value;
			try {
				value = (int)this;
				return true;
			} catch (InvalidOperationException) {
				return false;
			}
		}

		public bool HasNontrivialData()
		{
			bool nontrivial;
			try {
				nontrivial = (int)this != 0;
			} catch (InvalidOperationException) {
				nontrivial = false;
			}
			return nontrivial;
		}

		public bool HasNontrivialData(object trivialValue)
		{
			int val;
			try {
				val = (int)this;
			} catch (InvalidOperationException) {
				return false;
			}
			int tv = 0;
			if (trivialValue is SecureValue) {
				try {
					tv = (int)(SecureValue)trivialValue;
				} catch (InvalidOperationException) {
				}
			} else {
				try {
					tv = (int)Convert.ChangeType(trivialValue, typeof(int));
				} catch (Exception) {
				}
			}
			return val != tv;
		}

		public SecureValue(int unencodedValue) {
			encodedValue1 = (uint)(OffsetFrom - (unencodedValue ^ XorWith));
			uint effectiveValue2aa = (uint)(unencodedValue ^ XorWith2);
			encodedValue2 = effectiveValue2aa << 14 | effectiveValue2aa >> 18;
		}

		public static implicit operator SecureValue(int unencodedValue)
		{
			return new SecureValue(unencodedValue);
		}

		//Converts the value back out. Throws InvalidOperationException if the value is corrupt.
		public static implicit operator int(SecureValue value)
		{
			int ef = (int)(OffsetFrom - value.encodedValue1 ^ XorWith);
			int ef2 = (int)((value.encodedValue2 << 18 | value.encodedValue2 >> 14) ^ XorWith2);
			if (ef != ef2)
				throw new InvalidOperationException("Memory value is corrupt");
			return ef;
		}

		public SecureValue(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			var v = (SecureValue)(int)info.GetValue("v", typeof(int));
			encodedValue1 = v.encodedValue1;
			encodedValue2 = v.encodedValue2;
		}
	}
}
