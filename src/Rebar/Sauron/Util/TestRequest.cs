using System.Collections.Generic;

namespace Rebar.Sauron.Util
{
	/// <summary>
	/// Represents a test request.
	/// </summary>
	/// <remarks>
	/// Test requests are used by Sauron test routes to provide information to tests about what requests
	/// were received by the Sauron test server.
	/// </remarks>
	public class TestRequest
	{
		/// <summary>
		/// Stores the given references as they are, so a later change to the caller's array or
		/// dictionary shows up in this record.
		/// </summary>
		public TestRequest(string url, byte[] postData, Dictionary<string, string> headers)
		{
			URL = url;
			PostData = postData;
			Headers = headers;
		}

		public string URL { get; private set; }

		public byte[] PostData { get; private set; }

		public Dictionary<string, string> Headers { get; private set; }
	}
}
