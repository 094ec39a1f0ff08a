using System;
using System.Runtime.Serialization;
using Rebar.Saving.SerializationReflection;

namespace Rebar.Saving
{
	/// <summary>
	/// What one save writes: metadata, then identity, game data and transactions, each held as an
	/// object, as its serialized bytes, or both. The accessors turn one into the other on demand,
	/// so data read from disk is only deserialized when used, and data being saved is serialized
	/// once. Comparing two saves compares the bytes.
	/// </summary>
	[Serializable]
	public abstract class MainDataBase<TGameData, TMergedTransactionData> : ISerializable
		where TGameData : GameDataBase
		where TMergedTransactionData : MergedTransactionDataBase
	{
		private IdentityData identityData;
		private byte[] identityBytes;
		private TGameData gameData;
		private byte[] gameBytes;
		private TMergedTransactionData transactionData;
		private byte[] transactionBytes;

		protected MainDataBase(SerializationInfo info, StreamingContext context)
		{
			Metadata = (Metadata)info.GetValue("Metadata", typeof(Metadata));
			identityBytes = (byte[])info.GetValue("IdentityBytes", typeof(byte[]));
			gameBytes = (byte[])info.GetValue("GameBytes", typeof(byte[]));
			transactionBytes = (byte[])info.GetValue("TransactionBytes", typeof(byte[]));
		}

		protected MainDataBase(IdentityData identity, Metadata metadata, TGameData game, TMergedTransactionData transactions)
		{
			Metadata = metadata;
			identityData = identity;
			gameData = game;
			transactionData = transactions;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The keys have to match the ones read in the deserializing constructor.
			info.AddValue("Metadata", Metadata, typeof(Metadata));
			info.AddValue("IdentityBytes", IdentityBytes, typeof(byte[]));
			info.AddValue("GameBytes", GameBytes, typeof(byte[]));
			info.AddValue("TransactionBytes", TransactionBytes, typeof(byte[]));
		}

		public Metadata Metadata { get; private set; }

		public IdentityData IdentityData
		{
			get { return BytesToObject(identityBytes, ref identityData); }
		}

		public TGameData GameData
		{
			get { return BytesToObject(gameBytes, ref gameData); }
		}

		public TMergedTransactionData TransactionData
		{
			get { return BytesToObject(transactionBytes, ref transactionData); }
		}

		public byte[] IdentityBytes
		{
			get { return ObjectToBytes(identityData, ref identityBytes); }
		}

		public byte[] GameBytes
		{
			get { return ObjectToBytes(gameData, ref gameBytes); }
		}

		public byte[] TransactionBytes
		{
			get { return ObjectToBytes(transactionData, ref transactionBytes); }
		}

		/// <summary>
		/// Serializes obj the first time only; later calls return the same bytes, even if obj has
		/// changed since.
		/// </summary>
		protected static byte[] ObjectToBytes<T>(T obj, ref byte[] bytes) where T : class
		{
			if (bytes == null && obj != null)
			{
				bytes = SaveDataFormatter.Serialize(obj);
			}
			return bytes;
		}

		/// <summary>
		/// Deserializes the bytes the first time only; later calls return the same object.
		/// </summary>
		protected static T BytesToObject<T>(byte[] bytes, ref T obj) where T : class
		{
			if (obj == null && bytes != null)
			{
				obj = (T)SaveDataFormatter.Deserialize(bytes);
			}
			return obj;
		}

		/// <summary>
		/// Builds every object now, so that bad data shows at load rather than at first use.
		/// </summary>
		public virtual void DeserializeAll()
		{
			BytesToObject(identityBytes, ref identityData);
			BytesToObject(gameBytes, ref gameData);
			BytesToObject(transactionBytes, ref transactionData);
		}

		/// <summary>
		/// Drops the objects and keeps only the bytes, so that the next read builds fresh copies
		/// from the data as saved.
		/// </summary>
		public virtual void ClearDataForDiff()
		{
			if (IdentityBytes == null || GameBytes == null || TransactionBytes == null)
			{
				throw new InvalidOperationException("Clearing data will result in an invalid object without data or bytes for one or more of: identity, game data, transactions");
			}
			identityData = null;
			gameData = null;
			transactionData = null;
		}

		public bool DataIdenticalExceptMetadata(MainDataBase<TGameData, TMergedTransactionData> other)
		{
			return other != null &&
				compareBytes(IdentityBytes, other.IdentityBytes) &&
				compareBytes(GameBytes, other.GameBytes) &&
				compareBytes(TransactionBytes, other.TransactionBytes);
		}

		protected static bool compareBytes(byte[] bytes1, byte[] bytes2)
		{
			if (bytes1 == null || bytes2 == null)
			{
				return bytes1 == bytes2;
			}
			if (bytes1.Length != bytes2.Length)
			{
				return false;
			}
			for (int i = 0; i < bytes1.Length; i++)
			{
				if (bytes1[i] != bytes2[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
