using System;

namespace Rebar.Saving
{
	/// <summary>
	/// The account a save belongs to. All three are empty until the player signs in.
	/// </summary>
	[Serializable]
	public class IdentityData : ReflectionSerializable
	{
		[Optional]
		public string ID;

		[Optional]
		public string IdentityName;

		/// <summary>
		/// The key of the identity provider that signed in, e.g. "Facebook".
		/// </summary>
		[Optional]
		public string Provider;
	}
}
