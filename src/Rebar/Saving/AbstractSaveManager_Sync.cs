namespace Rebar.Saving {

	/// <summary>
	/// Emitted when our local save was updated by a sync operation
	/// </summary>
	public class SyncSucceededEventArgs : System.EventArgs {
		
	}

	/// <summary>
	/// Emitted when a sync fails to complete
	/// </summary>
	public class SyncFailedEventArgs : System.EventArgs {
		
	}
}
