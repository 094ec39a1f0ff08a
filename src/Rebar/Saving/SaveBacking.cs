/*
 * The abstract storage backend for save data. The whole save is read, written and wiped as one
 * string. It also declares syncing and identity providers, and reports sync results through the
 * two events.
 */
using System;
using UnityEngine;

namespace Rebar.Saving
{
	public abstract class SaveBacking
	{
		public event EventHandler<SyncSucceededEventArgs> SyncSucceeded;
		
		public event EventHandler<SyncFailedEventArgs> SyncFailed;
		
		public ConflictHandler ConflictHandler { get; set; }
		
		public abstract void RemoveIdentityProvider(IdentityProvider provider);
		
		public abstract void AddIdentityProvider(IdentityProvider provider);
		
		protected void OnSyncSucceeded(SyncSucceededEventArgs args)
		{
			// Copies the event into a local before the null check, so a handler that unsubscribes
			// in between cannot cause a null call.
			EventHandler<SyncSucceededEventArgs> syncSucceeded = this.SyncSucceeded;
			if (syncSucceeded != null)
			{
				syncSucceeded(this, args);
			}
		}
		
		/// <summary>
		/// Same pattern as OnSyncSucceeded, but for failures.
		/// </summary>
		protected void OnSyncFailed(SyncFailedEventArgs args)
		{
			EventHandler<SyncFailedEventArgs> syncFailed = this.SyncFailed;
			if (syncFailed != null)
			{
				syncFailed(this, args);
			}
		}
		
		public abstract int ProviderCount { get; }
		
		public abstract void WipeData();
		
		public abstract string GetData();
		
		public abstract void PutData(string toWrite);

        public abstract bool CanSync { get; }

		public abstract void Synchronize(bool wait);

        public abstract bool HasUnsynchronizedData { get; }

        public abstract bool Supported { get; }
        public abstract bool SupportsSyncing { get; }

		/// <summary>
		/// Has an empty body, so messages passed here are discarded.
		/// </summary>
		public static void DebugLog(string message)
		{
		}
	}
}
