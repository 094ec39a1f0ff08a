using System.Collections.Generic;

namespace Rebar.Config
{
	/// <summary>
	/// Reads one format of configuration file. A file is its content followed by a check of
	/// IConfigurationFileValidator.SignatureLength bytes.
	/// </summary>
	public interface IConfigurationFileReader
	{
		/// <summary>
		/// The file's bytes ready for checking (e.g. decompressed); signatureStart is where the
		/// content ends and the check begins.
		/// </summary>
		byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart);

		/// <summary>
		/// Feeds the content (not the check) of GetData's bytes to the validator.
		/// </summary>
		void AddDataToHash(byte[] data, IConfigurationFileValidator validator);

		/// <summary>
		/// The content as a dictionary, or null when it does not parse.
		/// </summary>
		Dictionary<string, object> ReadDictionary(byte[] data);

		/// <summary>
		/// The file name's extension, e.g. "json.gz".
		/// </summary>
		string FileExtension { get; }
	}
}
