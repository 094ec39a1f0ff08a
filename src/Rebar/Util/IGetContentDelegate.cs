using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Listener of one remote content download (RemoteBundleManager.GetContentAsync).
	/// </summary>
	public interface IGetContentDelegate
	{
		/// <summary>
		/// Asked while the download waits; false stops it.
		/// </summary>
		bool ShouldContinue( float timeSinceLastUpdate );
		void ContentRetrieved( AssetBundle bundle, RemoteContentToken cacheToken );
		void ContentNotRetrieved( string error );
		void Progress( float percent, int totalSizeInBytes );
	}
}
