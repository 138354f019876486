// Stand-in for the Chilkat library (Chilkat.Http, Chilkat.Rsa): only the members the parts call.
// Rsa imports an RSA private key from .NET's XML form and decrypts hex (or base64) text with
// .NET's RSA; a key that is not RSA key XML throws on import.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    public class Http
    {
    }

    public class Rsa
    {
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        public string Charset { get; set; } = "utf-8";

        public string EncodingMode { get; set; } = "base64";

        public bool ImportPrivateKey(string xml)
        {
            rsa.FromXmlString(xml);
            return true;
        }

        public string DecryptStringENC(string encoded, bool usePrivateKey)
        {
            byte[] data = EncodingMode == "hex" ? FromHex(encoded) : Convert.FromBase64String(encoded);
            return Encoding.GetEncoding(Charset).GetString(rsa.Decrypt(data, false));
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
