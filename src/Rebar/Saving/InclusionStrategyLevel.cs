namespace Rebar.Saving
{
	/// <summary>
	/// Which members of one kind (fields or properties) a SerializationInclusionStrategy takes in.
	/// </summary>
	public enum InclusionStrategyLevel
	{
		/// <summary>
		/// Every member of the kind, public or not.
		/// </summary>
		All,

		/// <summary>
		/// Only the public members of the kind.
		/// </summary>
		Public,

		/// <summary>
		/// Only members marked [Serialize].
		/// </summary>
		None
	}
}
