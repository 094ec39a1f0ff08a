using System;
using System.Security.Cryptography;

namespace Rebar.Util
{
	public static class EncryptionUtil
	{
		/// <summary>
		/// The format of encrypted property lists is not in the code, so nothing is decrypted: the
		/// call refuses, and PropertyList falls back to reading the data as it is.
		/// </summary>
		public static byte[] DecryptThenDecompressData( byte[] data, string encryptionKey )
		{
			throw new NotSupportedException( "The encrypted data format is not available" );
		}

		/// <summary>
		/// Checks a Google Play billing signature: RSA PKCS#1 v1.5 with SHA-1 over data, against the
		/// app's public key given as DER X.509 SubjectPublicKeyInfo. False for any bad input.
		/// </summary>
		public static bool VerifyGPGIABSignature( byte[] data, byte[] signature, byte[] publicKey )
		{
			try
			{
				// SubjectPublicKeyInfo ::= SEQUENCE { algorithm SEQUENCE {...}, subjectPublicKey BIT STRING }
				ASN1Reader keyInfo = new ASN1Reader( publicKey );
				keyInfo.StartSequence();
				keyInfo.StartSequence();
				keyInfo.FinishSequence();
				byte[] rsaKey = keyInfo.ReadBitString();
				keyInfo.FinishSequence();
				if ( rsaKey == null )
				{
					return false;
				}

				// RSAPublicKey ::= SEQUENCE { modulus INTEGER, publicExponent INTEGER }
				ASN1Reader keyReader = new ASN1Reader( rsaKey );
				keyReader.StartSequence();
				byte[] modulus = keyReader.ReadIntegerBytes();
				byte[] exponent = keyReader.ReadIntegerBytes();
				keyReader.FinishSequence();
				if ( modulus == null || exponent == null )
				{
					return false;
				}

				using ( RSA rsa = RSA.Create() )
				{
					rsa.ImportParameters( new RSAParameters { Modulus = StripLeadingZeros( modulus ), Exponent = StripLeadingZeros( exponent ) } );
					return rsa.VerifyData( data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1 );
				}
			}
			catch ( Exception )
			{
				return false;
			}
		}

		private static byte[] StripLeadingZeros( byte[] integer )
		{
			int start = 0;
			while ( start < integer.Length - 1 && integer[start] == 0 )
			{
				start++;
			}
			byte[] result = new byte[integer.Length - start];
			Array.Copy( integer, start, result, 0, result.Length );
			return result;
		}
	}
}
