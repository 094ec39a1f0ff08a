using System.Collections.Generic;

namespace Rebar.Saving
{
	public enum ErrorCode
	{
		NoError,
		/// <summary>
		/// The data needs a newer version of the app.
		/// </summary>
		IncompatibleData,
		/// <summary>
		/// The data belongs to another account; UserInfo["requiredUser"] names it.
		/// </summary>
		InvalidUser,
		/// <summary>
		/// The data could not be read, or failed validation.
		/// </summary>
		CorruptData
	}

	/// <summary>
	/// The outcome of loading save data that did not come from this device's backing.
	/// </summary>
	public class Error
	{
		public Error(ErrorCode code, Dictionary<string, object> userInfo = null)
		{
			Code = code;
			UserInfo = userInfo ?? new Dictionary<string, object>();
		}

		public ErrorCode Code { get; private set; }

		public Dictionary<string, object> UserInfo { get; private set; }

		public static Error NoError
		{
			get { return new Error(ErrorCode.NoError); }
		}
	}
}

namespace Rebar.Testing.Saving
{
}
