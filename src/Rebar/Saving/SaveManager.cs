using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Rebar.Saving.SerializationReflection;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
	/// <summary>
	/// Keeps the current save game of a game with its own data types: loads it from the backing at
	/// start (or starts a new one), writes it on request and when the app pauses or shuts down,
	/// and settles a remote copy (recovery data, or a syncing backing's remote save) against it,
	/// asking the player through PresentConflictToUser when both hold game progress.
	/// </summary>
	/// <remarks>
	/// A save is the MainData's serialized bytes (see SaveDataFormatter) as base 64 text. This is
	/// also the form recovery data takes.
	/// </remarks>
	public abstract class SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : AbstractSaveManager
		where TMainData : MainDataBase<TGameData, TMergedTransactionData>
		where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
		where TGameData : GameDataBase
		where TMergedTransactionData : MergedTransactionDataBase
		where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		/// <summary>
		/// Messages the manager shows through DisplayMessage or ReportIncompatibleVersion.
		/// </summary>
		public enum Message
		{
			/// <summary>
			/// The saved data needs a newer app; the argument is the version that wrote it.
			/// </summary>
			IncompatibleVersion,
			/// <summary>
			/// The saved data could not be read, and a new game was started.
			/// </summary>
			CorruptData,
			/// <summary>
			/// A signed-in account could not be restored.
			/// </summary>
			RestoreLoginError
		}

		public const string DataDidReloadNotification = "SaveManagerDataDidReload";

		private class PendingConflict
		{
			public TMainData Local;
			public TMainData Remote;
		}

		private readonly int currentAppVersion;
		private readonly int minAppVersion;
		private bool incompatibleDataInBacking;
		private readonly Dictionary<string, PendingConflict> pendingConflicts = new Dictionary<string, PendingConflict>();
		private readonly List<Action<SyncResult>> syncListeners = new List<Action<SyncResult>>();
		private readonly List<IdentityProvider> linkedProviders = new List<IdentityProvider>();

		/// <summary>
		/// With useCloudSave, saves are synchronized through the backing when asked. Only the local
		/// file backing exists here, and it answers every sync as offline.
		/// </summary>
		protected SaveManager(bool useCloudSave, int currentAppVersion, int minAppVersion)
		{
			this.currentAppVersion = currentAppVersion;
			this.minAppVersion = minAppVersion;
			abstractInstance = this;
			Instance = this;

			Backing = new LocalFileSaveBacking();
			Backing.ConflictHandler = HandleConflict;
			Backing.SyncSucceeded += OnSyncSucceeded;
			Backing.SyncFailed += OnSyncFailed;

			LoadFromBacking();

			Aragog.Instance.RunOnPause(SaveForPause);
			Aragog.Instance.RunOnShutdown(SaveForShutdown);
		}

		public static SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> Instance { get; private set; }

		public override SaveBacking Backing { get; protected set; }

		public TSaveGame CurrentSaveGame { get; private set; }

		public override ISaveGameBase CurrentSaveGameBase
		{
			get { return CurrentSaveGame; }
		}

		/// <summary>
		/// When a sync last succeeded; DateTime.MinValue if never.
		/// </summary>
		public DateTime LastSync { get; private set; }

		// game hooks

		protected abstract TSaveGame CreateNewSaveGame();

		protected abstract TMainData CreateDataFromSaveGame(TSaveGame game, Metadata metadata);

		protected abstract TSaveGame CreateSaveGameFromData(TMainData data);

		/// <summary>
		/// Whether the player must choose between the two (else their transactions are merged into
		/// the local game).
		/// </summary>
		protected abstract bool ConflictResolutionRequiresUserAction(TMainData local, TMainData remote);

		/// <summary>
		/// Shows the choice; the answer comes back through ResolveConflict with resolutionKey.
		/// </summary>
		protected abstract void PresentConflictToUser(TMainData local, TMainData remote, string resolutionKey);

		/// <summary>
		/// True when the data holds no progress that merging would keep (then a remote copy simply
		/// replaces it).
		/// </summary>
		protected abstract bool IsNonmergeableDataTrivial(TMainData data);

		protected abstract bool ShouldReplaceCurrentGameWithGame(TSaveGame currentGame, TSaveGame newGame);

		/// <summary>
		/// Called after CurrentSaveGame was replaced by another save.
		/// </summary>
		protected virtual void DataDidReload()
		{
		}

		/// <summary>
		/// Lets the game reload from the replaced (or kept) save, then tells observers through
		/// DataDidReloadNotification.
		/// </summary>
		private void ReloadData()
		{
			DataDidReload();
			NotificationCenter.DefaultCenter.PostNotification(DataDidReloadNotification, this);
		}

		/// <summary>
		/// Called after a save was loaded and became current.
		/// </summary>
		protected virtual void DidLoadGame()
		{
		}

		protected virtual void WillSaveForPause()
		{
		}

		protected virtual void DisplayMessage(Message message, params object[] formatArguments)
		{
			Debug.LogWarning(GetMessageTitle(message, formatArguments) + ": " + GetMessage(message, formatArguments));
		}

		protected virtual void ReportIncompatibleVersion(Message message, params object[] formatArguments)
		{
			DisplayMessage(message, formatArguments);
		}

		protected virtual string GetMessage(Message message, params object[] formatArguments)
		{
			switch (message)
			{
				case Message.IncompatibleVersion:
					return "Your saved game was made by a newer version of this app. Please upgrade to the latest version to keep your progress.";
				case Message.CorruptData:
					return "Your saved game could not be read, so a new game was started.";
				case Message.RestoreLoginError:
					return "We could not sign you back in. Please sign in again to keep your progress saved.";
				default:
					return message.ToString();
			}
		}

		protected virtual string GetMessageTitle(Message message, params object[] formatArguments)
		{
			switch (message)
			{
				case Message.IncompatibleVersion:
					return "Upgrade Required";
				case Message.CorruptData:
					return "Saved Game Error";
				case Message.RestoreLoginError:
					return "Sign In Error";
				default:
					return "Error";
			}
		}

		// saving

		public override SaveResult SaveData(bool synchronize, bool force = false, bool wait = false, Action<SyncResult> syncListener = null)
		{
			// Saved data from a newer app is never written over.
			if (CurrentSaveGame == null || incompatibleDataInBacking)
			{
				return SaveResult.Error;
			}
			TSaveGame game = CurrentSaveGame;
			TMainData data = CreateDataFromSaveGame(game, new Metadata(currentAppVersion, minAppVersion, GameTime.Now));
			if (!force && game.LastSaveData != null && IdenticalExceptMetadata(data, game.LastSaveData))
			{
				return SaveResult.NotRequired;
			}
			string encoded;
			try
			{
				encoded = Encode(data);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return SaveResult.Error;
			}
			Backing.PutData(encoded);
			game.LastSaveData = data;
			if (synchronize)
			{
				if (syncListener != null)
				{
					syncListeners.Add(syncListener);
				}
				Backing.Synchronize(wait);
			}
			return SaveResult.Success;
		}

		/// <summary>
		/// Only the manager in charge saves, so that one replaced by a newer manager never writes
		/// its old game over the new one.
		/// </summary>
		private void SaveForPause()
		{
			if (abstractInstance == this)
			{
				WillSaveForPause();
				SaveData(false, false, true);
			}
		}

		private void SaveForShutdown()
		{
			if (abstractInstance == this)
			{
				SaveData(false, false, true);
			}
		}

		// loading

		private void LoadFromBacking()
		{
			TSaveGame game = null;
			string data = Backing.GetData();
			if (!string.IsNullOrEmpty(data))
			{
				TMainData main = null;
				try
				{
					main = Decode(data);
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
				if (main == null)
				{
					DisplayMessage(Message.CorruptData);
				}
				else if (main.Metadata == null || main.Metadata.MinAppVersion > currentAppVersion)
				{
					incompatibleDataInBacking = true;
					ReportIncompatibleVersion(Message.IncompatibleVersion, main.Metadata != null ? main.Metadata.AppVersion : 0);
				}
				else
				{
					game = CreateSaveGameFromData(main);
					if (!game.Validate())
					{
						game = null;
						DisplayMessage(Message.CorruptData);
					}
				}
			}

			if (game != null)
			{
				CurrentSaveGame = game;
				game.BecomeCurrentGameBase();
				DidLoadGame();
			}
			else
			{
				CurrentSaveGame = CreateNewSaveGame();
				CurrentSaveGame.BecomeCurrentGameBase();
				SaveData(false, true);
			}
		}

		/// <summary>
		/// Loads save data from elsewhere (a recovery link, or support). Data from a newer app, or
		/// from another account than the signed-in one, is refused. forSupport data replaces the
		/// current game; other data is settled against it as a remote copy.
		/// </summary>
		public override Error LoadRecoveryData(string data, bool forSupport)
		{
			TMainData remote;
			try
			{
				remote = Decode(data);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return new Error(ErrorCode.CorruptData);
			}
			if (remote.Metadata == null || remote.Metadata.MinAppVersion > currentAppVersion)
			{
				return new Error(ErrorCode.IncompatibleData);
			}
			IdentityData remoteIdentity = remote.IdentityData;
			if (!string.IsNullOrEmpty(remoteIdentity.ID) && remoteIdentity.ID != CurrentSaveGame.Identity.ID)
			{
				return new Error(ErrorCode.InvalidUser, new Dictionary<string, object>() { { "requiredUser", remoteIdentity.IdentityName ?? remoteIdentity.ID } });
			}
			TSaveGame remoteGame = CreateSaveGameFromData(remote);
			if (!remoteGame.Validate())
			{
				return new Error(ErrorCode.CorruptData);
			}
			if (forSupport)
			{
				ReplaceCurrentGame(remoteGame);
			}
			else
			{
				SettleRemote(remote, remoteGame);
			}
			return Error.NoError;
		}

		private void SettleRemote(TMainData remote, TSaveGame remoteGame)
		{
			TMainData local = CreateDataFromSaveGame(CurrentSaveGame, new Metadata(currentAppVersion, minAppVersion, GameTime.Now));
			if (IdenticalExceptMetadata(local, remote))
			{
				return;
			}
			if (IsNonmergeableDataTrivial(local))
			{
				TakeRemote(remoteGame);
			}
			else if (!ConflictResolutionRequiresUserAction(local, remote))
			{
				CurrentSaveGame.Merge(remoteGame);
				SaveData(false, true);
			}
			else
			{
				string resolutionKey = Guid.NewGuid().ToString("N");
				pendingConflicts[resolutionKey] = new PendingConflict() { Local = local, Remote = remote };
				PresentConflictToUser(local, remote, resolutionKey);
			}
		}

		/// <summary>
		/// The remote game with the local transactions joined in becomes current, if its game data
		/// differs; else the remote transactions are joined into the local game.
		/// </summary>
		private void TakeRemote(TSaveGame remoteGame)
		{
			if (ShouldReplaceCurrentGameWithGame(CurrentSaveGame, remoteGame))
			{
				remoteGame.Merge(CurrentSaveGame);
				ReplaceCurrentGame(remoteGame);
			}
			else
			{
				CurrentSaveGame.Merge(remoteGame);
				SaveData(false, true);
			}
		}

		private void ReplaceCurrentGame(TSaveGame game)
		{
			if (CurrentSaveGame != null)
			{
				CurrentSaveGame.ResignCurrentGameBase();
			}
			CurrentSaveGame = game;
			game.BecomeCurrentGameBase();
			SaveData(false, true);
			ReloadData();
			DidLoadGame();
		}

		/// <summary>
		/// The player's answer to a conflict shown by PresentConflictToUser. Cancel keeps the
		/// conflict open and the local game current. Every answer returns to the game through
		/// DataDidReload.
		/// </summary>
		public void ResolveConflict(string resolutionKey, ConflictResolution resolution)
		{
			PendingConflict conflict;
			if (!pendingConflicts.TryGetValue(resolutionKey, out conflict))
			{
				Debug.LogWarning("No conflict is waiting under " + resolutionKey);
				return;
			}
			switch (resolution.Type)
			{
				case ConflictResolutionType.Local:
					pendingConflicts.Remove(resolutionKey);
					CurrentSaveGame.Merge(CreateSaveGameFromData(conflict.Remote));
					SaveData(false, true);
					ReloadData();
					break;
				case ConflictResolutionType.Remote:
					pendingConflicts.Remove(resolutionKey);
					TSaveGame remoteGame = CreateSaveGameFromData(conflict.Remote);
					remoteGame.Merge(CurrentSaveGame);
					ReplaceCurrentGame(remoteGame);
					break;
				case ConflictResolutionType.NewData:
					pendingConflicts.Remove(resolutionKey);
					ReplaceCurrentGame(CreateSaveGameFromData(Decode(resolution.NewData)));
					break;
				default:
					ReloadData();
					break;
			}
		}

		/// <summary>
		/// Called by a syncing backing when the remote save and this one both changed.
		/// </summary>
		private void HandleConflict(string resolutionKey, string localData, string remoteData)
		{
			TMainData remote;
			try
			{
				remote = Decode(remoteData);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return;
			}
			TSaveGame remoteGame = CreateSaveGameFromData(remote);
			if (remoteGame.Validate())
			{
				SettleRemote(remote, remoteGame);
			}
		}

		// accounts and syncing

		/// <summary>
		/// Gives the current save the signed-in provider's identity and adds the provider to the
		/// backing, then saves and syncs.
		/// </summary>
		public void LinkAccount(IdentityProvider provider, Action<SyncResult> syncListener)
		{
			IdentityData identity = CurrentSaveGame.Identity;
			identity.ID = provider.Identity;
			identity.IdentityName = provider.IdentityName;
			identity.Provider = provider.ProviderKey;
			Backing.AddIdentityProvider(provider);
			if (!linkedProviders.Contains(provider))
			{
				linkedProviders.Add(provider);
			}
			SaveData(true, true, false, syncListener);
		}

		/// <summary>
		/// Signs out of the accounts linked to the save, forgets the saved data and starts a new game
		/// in its place.
		/// </summary>
		public void SignOutAndResetGame()
		{
			foreach (IdentityProvider provider in linkedProviders)
			{
				Backing.RemoveIdentityProvider(provider);
				provider.Logout(null);
			}
			linkedProviders.Clear();
			if (CurrentSaveGame != null)
			{
				CurrentSaveGame.ResignCurrentGameBase();
			}
			Backing.WipeData();
			incompatibleDataInBacking = false;
			CurrentSaveGame = CreateNewSaveGame();
			CurrentSaveGame.BecomeCurrentGameBase();
			SaveData(false, true);
			ReloadData();
		}

		private void OnSyncSucceeded(object sender, SyncSucceededEventArgs args)
		{
			LastSync = GameTime.Now;
			CallSyncListeners(SyncResult.Success);
		}

		private void OnSyncFailed(object sender, SyncFailedEventArgs args)
		{
			CallSyncListeners(SyncResult.Failed);
		}

		private void CallSyncListeners(SyncResult result)
		{
			List<Action<SyncResult>> listeners = new List<Action<SyncResult>>(syncListeners);
			syncListeners.Clear();
			foreach (Action<SyncResult> listener in listeners)
			{
				listener(result);
			}
		}

		// encoding

		private static string Encode(TMainData data)
		{
			return Convert.ToBase64String(SaveDataFormatter.Serialize(data));
		}

		/// <summary>
		/// Throws when the text is not a save of this game.
		/// </summary>
		private static TMainData Decode(string data)
		{
			TMainData main = SaveDataFormatter.Deserialize(Convert.FromBase64String(data)) as TMainData;
			if (main == null)
			{
				throw new SerializationException("The data is not a saved game");
			}
			main.DeserializeAll();
			return main;
		}

		/// <summary>
		/// Compares everything the two write except their metadata.
		/// </summary>
		private static bool IdenticalExceptMetadata(TMainData data1, TMainData data2)
		{
			Dictionary<string, object> entries1 = Entries(data1);
			Dictionary<string, object> entries2 = Entries(data2);
			if (entries1.Count != entries2.Count)
			{
				return false;
			}
			foreach (KeyValuePair<string, object> entry in entries1)
			{
				object other;
				if (!entries2.TryGetValue(entry.Key, out other))
				{
					return false;
				}
				byte[] bytes1 = entry.Value as byte[];
				byte[] bytes2 = other as byte[];
				if (bytes1 != null && bytes2 != null ? !((ReadOnlySpan<byte>)bytes1).SequenceEqual(bytes2) : !object.Equals(entry.Value, other))
				{
					return false;
				}
			}
			return true;
		}

		private static Dictionary<string, object> Entries(TMainData data)
		{
			SerializationInfo info = new SerializationInfo(data.GetType(), new FormatterConverter());
			((ISerializable)data).GetObjectData(info, new StreamingContext(StreamingContextStates.Persistence));
			Dictionary<string, object> entries = new Dictionary<string, object>();
			foreach (SerializationEntry entry in info)
			{
				if (entry.Name != "Metadata")
				{
					entries[entry.Name] = entry.Value;
				}
			}
			return entries;
		}
	}
}
