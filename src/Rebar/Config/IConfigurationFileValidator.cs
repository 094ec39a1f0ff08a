namespace Rebar.Config
{
	/// <summary>
	/// Checks a configuration file's content against the check that trails it.
	/// </summary>
	public interface IConfigurationFileValidator
	{
		/// <summary>
		/// The length of the trailing check in bytes.
		/// </summary>
		int SignatureLength { get; }

		/// <summary>
		/// Adds count bytes of content from offset; last is set on the final part.
		/// </summary>
		void AddData(byte[] data, int offset, int count, bool last);

		/// <summary>
		/// True when the check at signatureStart matches the content added.
		/// </summary>
		bool IsValid(byte[] data, int signatureStart);
	}
}
