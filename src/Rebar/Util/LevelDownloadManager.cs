/*
 * Decides whether a level can be used now and, if not, starts getting it, either from a local
 * asset bundle or from RemoteBundleManager. IsLevelReady checks a cached set of known level names,
 * and EnsureLevelReady builds on it. Requests are keyed by content name in Downloaders, so
 * repeated calls share one LevelDownloadDelegate. Each entry is removed when the delegate reports
 * success or failure.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using System.Linq;
using Rebar.Sauron;
using System.IO;
using UnityEngine.Analytics;
using UnityEngine;

namespace Rebar.Util
{
	public class LevelDownloadDelegate : GetContentSimpleDelegate
	{
		public bool Disallowed=false;

		public LevelDownloadStatus Status
		{
			get 
			{
				// Checked first because a disallowed request is also reported as failed, with an
				// empty error.
				if (Disallowed) return LevelDownloadStatus.NotDownloading;
				if (DownloadedBundle != null) return LevelDownloadStatus.Success;
				if (!String.IsNullOrEmpty (Error)) return LevelDownloadStatus.Failed;
				if (Canceled) return LevelDownloadStatus.Canceled;
				// TotalSizeInBytes only becomes positive after a Progress call, so this means
				// bytes have been reported.
				if (TotalSizeInBytes>0) return LevelDownloadStatus.Downloading;
				return LevelDownloadStatus.NotStarted;
			}
		}
	}

	public abstract class LevelDownloadManager<TLevel>
	{
		const float GetContentTimeout = 30f;
		
		#region Level-Type Specific

		protected abstract bool IsLocal(TLevel level);
		protected abstract bool IsLocalDeferred(TLevel level);
		protected abstract string LevelIdentifyingAsset(TLevel level);
		protected abstract string BundleName(TLevel level);		
		protected abstract string ContentName(TLevel level);
		protected abstract bool LevelsAreScenes();

		#endregion

		#region Loading and Downloading

		HashSet<string> LoadedLevels = new HashSet<string>();

		public bool IsLevelReady(TLevel level) {
			if (IsLocal (level))
				return true;

			string asset = LevelIdentifyingAsset(level).ToLower ();
			if (LoadedLevels.Contains(asset)) return true;

			// On a miss the set is refilled from PrefabLoader, so each check for an absent level
			// queries it again.
			if (LevelsAreScenes()) {
				LoadedLevels.UnionWith (PrefabLoader.GetScenes().Select(e=>Path.GetFileNameWithoutExtension(e)));
			} else {
				LoadedLevels.UnionWith(PrefabLoader.GetPrefabs().Select(e=>Path.GetFileNameWithoutExtension(e)));
			}

			return LoadedLevels.Contains (asset);
		}

		Dictionary<string,LevelDownloadDelegate> Downloaders = new Dictionary<string, LevelDownloadDelegate>();

		public LevelDownloadDelegate EnsureLevelReady(TLevel level, LevelDownloadAllowance allowance) 
		{
			if (IsLevelReady(level)) {
				return null;
			}

			string content = ContentName (level);

			//Already downloading; don't start a new download
			if (Downloaders.ContainsKey(content)) {
				return Downloaders[content];
			}

			var callback = new LevelDownloadDelegate();
			// Removing the entry when the request ends lets a later call start a new request for
			// the same content.
			EventHandler<LevelDownloadDelegate.RetrievalEventArgs> cleanup = (sender, args) => {
				Downloaders.Remove(content);
			};
			callback.OnContentRetrieved += cleanup;
			callback.OnContentNotRetrieved += cleanup;

			Downloaders[content] = callback;

			if(IsLocalDeferred(level)) {
				LoadLocalDeferredLevel(BundleName(level),callback);
			} else {
				var token = new RemoteContentIdentifier(null,content, BundleName(level));
				// Download if already cached, if always allowed, or if WifiOnly and the network is
				// reachable over a local area network.
				bool download = RemoteBundleManager.Instance.IsCached(token) || allowance==LevelDownloadAllowance.Always
					//Only download if we've got wifi
					|| (allowance == LevelDownloadAllowance.WifiOnly && ApplicationUtils.InternetReachability == NetworkReachability.ReachableViaLocalAreaNetwork);
				if(download) {
					RemoteBundleManager.Instance.GetContentAsync(token, callback, GetContentTimeout);
				} else {
					// ContentNotRetrieved runs cleanup right away, so a refused request is not
					// kept in Downloaders.
					callback.Disallowed=true;
					callback.ContentNotRetrieved(string.Empty);
				}
			}
			return callback;
		}

		private void LoadLocalDeferredLevel(string assetBundleName, LevelDownloadDelegate callback) {
			// Only the load's success path calls back, so cleanup runs only when the bundle loads.
			ThreadingUtil.Instance.RunLater(AssetBundleLoader.LoadAssetBundle(assetBundleName, null, delegate(AssetBundle bundle) {
				callback.ContentRetrieved(bundle,null);
			}), 0f);
		}

		#endregion
	}
}
