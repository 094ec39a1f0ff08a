using System;
using Rebar.Testing.Saving;

namespace Rebar.Saving
{

	/// <summary>
	/// Controls saving and loading of game saves.
	/// </summary>
	/// <remarks>
	/// This is the central entry point for saving and loading in Rebar.
	/// </remarks>
	public abstract class AbstractSaveManager
	{
		/// <summary>
		/// Only set by derived classes, since the constructor here leaves it untouched.
		/// </summary>
		protected static AbstractSaveManager abstractInstance;

		/// <summary>
		/// Backing for save data.
		/// </summary>
		public abstract SaveBacking Backing { get; protected set; }

		/// <summary>
		/// The save game the manager is currently working with, exposed through the base interface.
		/// </summary>
		public abstract ISaveGameBase CurrentSaveGameBase { get; }

		/// <summary>
		/// An enum representing the result of a save operation.
		/// </summary>
		public enum SaveResult
		{
			/// <summary>
			/// The save operation was successful.
			/// </summary>
			Success,
		
			/// <summary>
			/// The save operation failed.
			/// </summary>
			Error,
		
			/// <summary>
			/// The save operation was not run.
			/// </summary>
			/// <remarks>
			/// This will happen if no local changes are detected by the save. It may also be possible if a change is in progress.
			/// In either case, you can force a change if you believe it's still necessary.
			/// </remarks>
			NotRequired
		}
	
		/// <summary>
		/// An enum representing the result of a sync operation.
		/// </summary>
		public enum SyncResult
		{
			/// <summary>
			/// The sync operation was successful and local and remote are in sync.
			/// </summary>
			Success,

			/// <summary>
			/// The sync operation failed because there was a conflict. The listener provided will contain more details.
			/// </summary>
			Conflict,

			/// <summary>
			/// The sync failed for an unknown reason and could not be resolved.
			/// </summary>
			Failed,

			/// <summary>
			/// An error occured while syncing the remote data. Local data was preserved as a last recovery point.
			/// </summary>
			Error
		}

		/// <summary>
		/// Returns NotRequired when no local changes are found; pass force as true to save anyway.
		/// The sync outcome, including Conflict details, is reported through syncListener.
		/// </summary>
		public abstract SaveResult SaveData(bool synchronize, bool force = false, bool wait = false,
											Action<SyncResult> syncListener = null);

		/// <summary>
		/// Loads recovery data.
		/// </summary>
		/// <param name="data">The encoded data obtained from GetDataForWeb</param>
		/// <param name="forSupport">When true, the data loaded in this way will be treated as the freshest version of the save.</param>
		public abstract Error LoadRecoveryData(string data, bool forSupport);

		/// <summary>
		/// Protected so only a derived save manager can be created.
		/// </summary>
		protected AbstractSaveManager()
		{
			
		}
		
		/// <summary>
		/// Returns whatever a derived class last put in abstractInstance, and null until one does
		/// so.
		/// </summary>
		public static AbstractSaveManager AbstractInstance
		{
			get { return abstractInstance; }
		}
	}

}
