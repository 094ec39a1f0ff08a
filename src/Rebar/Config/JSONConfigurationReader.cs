/*
 * Turns raw config file bytes into a dictionary. The JSON reader treats the bytes as UTF-8 JSON
 * followed by a signature, and the gzip reader decompresses input before passing it to any wrapped
 * reader. The signature's offset comes from the validator's SignatureLength.
 */
using System.Collections.Generic;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using Rebar.Util;

namespace Rebar.Config
{
    public class JSONConfigurationFileReader : IConfigurationFileReader
    {
        public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
        {
            // The signature is the last SignatureLength bytes, so a 100-byte input with a 32-byte
            // signature gives a start of 68.
            signatureStart = input.Length - validator.SignatureLength;
            return input;
        }

        public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
        {
            // Hashes only the payload, leaving out the trailing signature.
            validator.AddData(data, 0, data.Length - validator.SignatureLength, true);
        }

        public Dictionary<string, object> ReadDictionary(byte[] data)
        {
            var obj = JSONObject.Parse(Encoding.UTF8.GetString(data));
            if (obj != null)
            {
                return obj.ToDictionary();
            }
            else
                return null;
        }

        public string FileExtension
        {
            get
            {
                return "json";
            }
        }
    }

    public class GZippedConfigurationFileReader : IConfigurationFileReader
    {
        private IConfigurationFileReader WrappedReader;

        public GZippedConfigurationFileReader(IConfigurationFileReader wrapped)
        {
            WrappedReader = wrapped;
        }

        public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
        {
            this.WrappedReader.AddDataToHash(data, validator);
        }

        public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
        {
            return WrappedReader.GetData(GZipUtil.Decompress(input), validator, out signatureStart);
        }

        public Dictionary<string, object> ReadDictionary(byte[] data)
        {
            return this.WrappedReader.ReadDictionary(data);
        }

        public string FileExtension
        {
            get
            {
                // Adds to the inner reader's extension, so "json" becomes "json.gz".
                return this.WrappedReader.FileExtension + ".gz";
            }
        }
    }
}
