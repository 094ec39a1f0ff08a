namespace Rebar.Saving
{
	/// <summary>
	/// Represents a conflict resolution.
	/// </summary>
	public struct ConflictResolution
	{
		/// <summary>
		/// Represents an untouched save.
		/// </summary>
		/// <remarks>
		/// If the player chooses to cancel his conflict resolution using this, he'll be kept in sync failure state.
		/// </remarks>
		public static ConflictResolution CancelResolution
		{
			// Cancel leaves the player in the sync failure state, so the conflict stays open.
			get { return new ConflictResolution() {Type = ConflictResolutionType.Cancel, NewData = null}; }
		}

		/// <summary>
		/// Represents a resolution where the local data is chosen to be correct.
		/// </summary>
		public static ConflictResolution LocalResolution
		{
			// Local and remote resolutions carry no data, as the choice alone picks which existing
			// copy wins.
			get { return new ConflictResolution() {Type = ConflictResolutionType.Local, NewData = null}; }	
		}

		/// <summary>
		/// Represents a resolution where the remote data is chosen to be correct.
		/// </summary>
		public static ConflictResolution RemoteResolution
		{
			get { return new ConflictResolution() {Type = ConflictResolutionType.Remote, NewData = null}; }
		}

		/// <summary>
		/// Creates a resolution with a custom value string.
		/// </summary>
		/// <param name="value">The save string which will be used as the newest version of the file.</param>
		public static ConflictResolution ResolutionWithValue(string value)
		{
			// Only the NewData type carries a string here, and every other preset leaves NewData
			// null.
			return new ConflictResolution() {Type = ConflictResolutionType.NewData, NewData = value};
		}

		/// <summary>
		/// The type of conflict being resolved.
		/// </summary>
		public ConflictResolutionType Type;

		/// <summary>
		/// The new conflict resolution value, used only with ResolutionWithValue
		/// </summary>
		public string NewData;
	}
}
