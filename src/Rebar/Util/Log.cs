namespace Rebar.Util
{
	public static class Log
	{
		/// <summary>
		/// Logs a warning.
		/// </summary>
		public static void W( string message )
		{
			UnityEngine.Debug.LogWarning( message );
		}
	}
}
