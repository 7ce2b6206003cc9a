/*
 * Reads a strong-name key file into a StrongNameKeyPair and returns its public key and public key
 * token as lowercase hex strings in a PublicKeys holder. The token is the last eight bytes of the
 * SHA-1 hash of the public key, taken in reverse order.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SourceBuilderTool.Builder
{
    public static class StrongNameKeyHelper
    {
        public static PublicKeys GetPublicKeys(string SNKPath)
        {
            // A missing file yields null rather than an exception, so callers must check the
            // result.
            if (!File.Exists(SNKPath))
            {
                return null;
            }

            using (FileStream fs = File.Open(SNKPath, FileMode.Open, FileAccess.Read))
            {
                var snkPair = new System.Reflection.StrongNameKeyPair(fs);
                string token = StrongNameKeyHelper.GetPublicKeyToken(snkPair);
                var result = new PublicKeys(token, GetPublicKey(snkPair));
                Logger.Instance.AddText(string.Format("Public key token: {0}", token), TextItemStatus.Info);
                return result;
            }
        }

        static string GetPublicKeyToken(System.Reflection.StrongNameKeyPair k)
        {
            return ByteArrayToString(GetPublicKeyToken(k.PublicKey));
        }        

        static string GetPublicKey(System.Reflection.StrongNameKeyPair snkPair)
        {
            return ByteArrayToString(snkPair.PublicKey);
        }

        /// <summary>
        /// BitConverter gives uppercase pairs joined by hyphens, so {0xAB, 0x01} becomes AB-01 and
        /// then ab01.
        /// </summary>
        static string ByteArrayToString(byte[] ba)
        {
            var res = BitConverter.ToString(ba);
            // Remove the hyphens 
            return res.Replace("-", "").ToLower();
        }

        static byte[] GetPublicKeyToken(byte[] publicKey)
        {
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {

                byte[] hash = sha1.ComputeHash(publicKey);
                byte[] result = new byte[8];

                // With the 20-byte SHA-1 hash, result[0] is hash[19] and result[7] is hash[12].
                for (int i = 0; i < 8; i++)
                {
                    result[i] = hash[hash.Length - i - 1];
                }

                return result;
            }
        }
    }

    /// <summary>
    /// Read-only pair of hex strings, set once in the constructor.
    /// </summary>
    public class PublicKeys
    {
        string _publicKeyToken;
        string _publicKey;
        public PublicKeys(string publicKeyToken, string publicKey)
        {
            _publicKeyToken = publicKeyToken;
            _publicKey = publicKey;
        }

        public string PublicKeyToken
        {
            get { return _publicKeyToken; }
        }

        public string PublicKey
        {
            get { return _publicKey; }
        }
    }
}
