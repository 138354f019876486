using System;
using Chilkat;

namespace BraraZo
{
    public class chilKatUtilities
    {
        /// <summary>
        /// Takes hex-encoded RSA ciphertext and returns UTF-8 text using the embedded private key.
        /// Returns an empty string when any step throws.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        public static string decryptString(string source)
        {
            string returnString = "";
            try
            {
                Rsa dec = new Rsa();
                Rsa rsaDecryptor = new Rsa();
                //  Setup the RSA object for decryption.                
                rsaDecryptor.Charset = "utf-8";
                rsaDecryptor.EncodingMode = "hex";

                string privateKeyXml = "<RSAKeyValue>YOUR_RSA_PRIVATE_KEY_XML</RSAKeyValue>";
                rsaDecryptor.ImportPrivateKey(privateKeyXml);



                //  To decrypt, we can use any domain-specific routine....
                bool usePrivateKey = true;

                //  Decrypt the string....
                returnString = rsaDecryptor.DecryptStringENC(source, usePrivateKey);
            }
            catch (Exception e)
            {
            }
            return returnString;
        }

    }
}
