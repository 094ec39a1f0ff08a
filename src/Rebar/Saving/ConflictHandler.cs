namespace Rebar.Saving
{
	public enum ConflictResolutionType
	{
		/// <summary>
		/// Nothing is chosen; the conflict stays open.
		/// </summary>
		Cancel,
		Local,
		Remote,
		/// <summary>
		/// The save string in ConflictResolution.NewData wins.
		/// </summary>
		NewData
	}

	/// <summary>
	/// Called by a syncing backing when its remote save and the local one both changed. The save
	/// manager answers it later with the key, through ResolveConflict.
	/// </summary>
	public delegate void ConflictHandler(string resolutionKey, string localData, string remoteData);
}
