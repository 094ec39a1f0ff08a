/*
 * Wraps the game save for persistence and adds the player preferences, which are held either as a
 * PreferencesData object or as its serialized bytes. The deserialization constructor starts with
 * bytes only, and the save-game constructor with the object only. The PreferencesBytes and
 * PreferencesData properties convert on demand through base class helpers that receive the target
 * field by reference.
 */
using System;
using System.Runtime.Serialization;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// Represents the data that should be persisted between gameplay
/// sessions.
/// </summary>
[Serializable]
public class MainData : MainDataBase<GameData, MergedTransactionDataBase>, ISerializable
{
    private PreferencesData preferencesData;
    private byte[] preferencesBytes;

    public MainData(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        preferencesBytes = (byte[])info.GetValue("PreferencesBytes", typeof(byte[]));
    }

    public MainData(SaveGame game, Metadata meta)
        : base(game.Identity, meta, game.GameData, game.Transactions)
    {
        preferencesData = game.PreferencesData;
    }

    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // Preferences are written as bytes under "PreferencesBytes", the same key the
        // deserialization constructor reads.
        info.AddValue("PreferencesBytes", PreferencesBytes, typeof(byte[]));
    }

    public byte[] PreferencesBytes
    {
        get { return ObjectToBytes(preferencesData, ref preferencesBytes); }
    }

    public PreferencesData PreferencesData
    {
        get { return BytesToObject(preferencesBytes, ref preferencesData); }
    }

    public override void DeserializeAll()
    {
        base.DeserializeAll();
        BytesToObject(preferencesBytes, ref preferencesData);
    }

    public override void ClearDataForDiff()
    {
        base.ClearDataForDiff();

        // Checks the field, not the property, so the bytes must already exist before the object is
        // dropped; otherwise the preferences would be lost.
        if (preferencesBytes == null)
        {
            throw new InvalidOperationException("Clearing data will result in an invalid object without data or bytes for one or more of: preferences");
        }
        preferencesData = null;
    }

    public bool DataIdenticalExceptMetadata(MainData other)
    {
        if (other == null || !(base.DataIdenticalExceptMetadata(other)))
        {
            return false;
        }

        // Preferences are compared by their serialized bytes.
        return compareBytes(PreferencesBytes, other.PreferencesBytes);
    }
}
