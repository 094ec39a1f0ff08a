using System.Security.Cryptography;

namespace Rebar.Config
{
	/// <summary>
	/// The check is the SHA-256 digest of the content. It finds a changed or cut file; no signing
	/// key comes with this code, so it does not tell who made the file.
	/// </summary>
	public class DigestConfigurationFileValidator : IConfigurationFileValidator
	{
		readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
		byte[] digest;

		public int SignatureLength
		{
			get { return 32; }
		}

		public void AddData(byte[] data, int offset, int count, bool last)
		{
			hash.AppendData(data, offset, count);
			if (last)
			{
				digest = hash.GetHashAndReset();
			}
		}

		public bool IsValid(byte[] data, int signatureStart)
		{
			if (digest == null || signatureStart < 0 || data.Length - signatureStart != digest.Length)
			{
				return false;
			}
			for (int i = 0; i < digest.Length; i++)
			{
				if (data[signatureStart + i] != digest[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
