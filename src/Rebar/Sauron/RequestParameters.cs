namespace Rebar.Sauron
{
	/// <summary>
	/// Values sent with requests to the studio's servers. UserID 0 means no server user yet.
	/// </summary>
	public class RequestParameters
	{
		public static readonly RequestParameters Instance = new RequestParameters();

		public long UserID { get; set; }

		/// <summary>
		/// Set when a purchase fails its signature check.
		/// </summary>
		public bool IapFraud { get; set; }

		private RequestParameters()
		{
		}
	}
}
