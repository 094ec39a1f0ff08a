using System;
using UnityEngine;
using Rebar.Sauron;

namespace Rebar.Util
{
	/// <summary>
	/// A GetContentDelegate that doesn't apply any constraints on content caching or updating.
	/// Therefore, all content retrieved through this delegate is not version-controlled and
	/// potentially stale. Use with caution!
	/// 
	/// Posts notifications upon retrieving content through the NotificationCenter system
	/// </summary>
	public class GetContentSimpleDelegate : IGetContentDelegate
	{
		public event EventHandler<RetrievalEventArgs> OnContentRetrieved;
		public event EventHandler<RetrievalEventArgs> OnContentNotRetrieved;
		public event EventHandler<RetrievalEventArgs> OnProgress;

		public const string ContentRetrievedNotification = "GetContentRetrieved";
		public const string ContentNotRetrievedNotification = "GetContentNotRetrieved";
		
		#region IGetContentDelegate Implemenetation
		
		/// <summary>
		/// Set when content has been successfully retrieved.
		/// </summary>
		public AssetBundle DownloadedBundle { get; private set; }

		/// <summary>
		/// Token that identifies the retrieved content.
		/// </summary>
		public RemoteContentToken Token { get; private set; }

		/// <summary>
		/// Set when content retrieval fails.
		/// </summary>
		public string Error { get; private set; }

		/// <summary>
		/// Progress update for content retrieval.
		/// </summary>
		public float PercentComplete { get; private set; }

		public int TotalSizeInBytes { get; private set; }

		/// <summary>
		/// Request cancellation (if implementer respects cancellation). Will cause 
		/// ShouldContinue() to return False.
		/// </summary>
		public void Cancel() {
			this.Canceled = true;
		}
		public bool Canceled { get; private set; }

		/// <summary>
		/// Assume that everything's good unless we are canceled; this prevents UI elements that
		/// wait for completion from disabling if they were unused.
		/// </summary>
		/// <param name="timeSinceLastUpdate"></param>
		/// <returns></returns>
		public virtual bool ShouldContinue(float timeSinceLastUpdate) {
			// Elapsed time is ignored here; only Cancel makes this return false.
			return !Canceled;
		}

		/// <summary>
		/// Called when content has been successfully retrieved.
		/// </summary>
		/// <param name="bundle">AssetBundle of retrieved content.</param>
		/// <param name="cacheToken">Token with which the content was cached.</param>
		public virtual void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken) 
		{
			// State is set before the event is raised so handlers can read it through
			// RetrievalEventArgs.Downloader.
			this.DownloadedBundle = bundle;
			this.Token = cacheToken;
			OnContentEvent(this.OnContentRetrieved, ContentRetrievedNotification);
		}

		/// <summary>
		/// Requested content could not be retrieved.
		/// </summary>
		/// <param name="error">Error description.</param>
		public virtual void ContentNotRetrieved(string error) 
		{
			this.Error = error;
			OnContentEvent(this.OnContentNotRetrieved, ContentNotRetrievedNotification);
		}

		/// <summary>
		/// Progress update for requested content retrieval.
		/// </summary>
		/// <param name="percent">Percent of content retrieved thus far. [0.0-1,0]</param>
		/// <param name="totalSizeInBytes">Total size of content, in bytes.</param>
		public virtual void Progress(float percent, int totalSizeInBytes) 
		{
			this.PercentComplete = percent;
			this.TotalSizeInBytes = totalSizeInBytes;
			// Progress passes no notification name, so subscribers stay attached between updates.
			OnContentEvent(this.OnProgress, null);
		}

		#endregion

		/// <summary>
		/// Raises the C# event, then, for the two terminal notifications only, drops every
		/// subscriber of all three events before posting to NotificationCenter. Handlers therefore
		/// fire at most once per subscription, and a later ContentRetrieved or ContentNotRetrieved
		/// call reaches only notification observers.
		/// </summary>
		void OnContentEvent(EventHandler<RetrievalEventArgs> callback, string notificationName)
		{
			if (callback != null)
				callback(this, new RetrievalEventArgs(this));
			
			if (notificationName != null) {
				OnContentRetrieved = null;
				OnContentNotRetrieved = null;
				OnProgress = null;
				
				NotificationCenter.DefaultCenter.PostNotification(notificationName, this);
			}
		}

		public class RetrievalEventArgs : EventArgs {
			public readonly GetContentSimpleDelegate Downloader;
			public RetrievalEventArgs(GetContentSimpleDelegate downloader) {
				Downloader = downloader;
			}
		}

	}
}
