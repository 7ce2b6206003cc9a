using System;
using System.IO;
using System.Security.Cryptography;

namespace SourceBuilderTool.Builder
{
    public static class StrongNameKeyHelper
    {
        /// <summary>
        /// Returns null when the file does not exist. The result holds the hex public key token and
        /// the whole public key as hex.
        /// </summary>
        public static PublicKeys GetPublicKeyToken(string SNKPath)
        {
            if (!File.Exists(SNKPath))
            {
                return null;
            }

            using (FileStream fs = File.Open(SNKPath, FileMode.Open, FileAccess.Read))
            {
                var snkPair = new System.Reflection.StrongNameKeyPair(fs);
                string tokenName = StrongNameKeyHelper.GetPublicKeyTokenName(snkPair);
                var result = new PublicKeys(tokenName, GetPublicKeyToken(snkPair));
                Logger.Instance.AddText(string.Format("Public key token: {0}", tokenName), TextItemStatus.Info);
                return result;
            }
        }

        static string GetPublicKeyTokenName(System.Reflection.StrongNameKeyPair k)
        {
            return ByteArrayToString(GetPublicKeyToken(k.PublicKey));
        }        

        static string GetPublicKeyToken(System.Reflection.StrongNameKeyPair snkPair)
        {
            return ByteArrayToString(snkPair.PublicKey);
        }

        /// <summary>
        /// Lowercase hex with no separators; for example, bytes 0x0A 0xFF give "0aff".
        /// </summary>
        static string ByteArrayToString(byte[] ba)
        {
            var res = BitConverter.ToString(ba);
            // Remove the hyphens 
            return res.Replace("-", "").ToLower();
        }

        /// <summary>
        /// The token is the last 8 bytes of the SHA-1 hash of the public key, in reverse order:
        /// result[0] is hash[19] and result[7] is hash[12].
        /// </summary>
        static byte[] GetPublicKeyToken(byte[] publicKey)
        {
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {

                byte[] hash = sha1.ComputeHash(publicKey);
                byte[] result = new byte[8];

                for (int i = 0; i < 8; i++)
                {
                    result[i] = hash[hash.Length - i - 1];
                }

                return result;
            }
        }
    }

    public class PublicKeys
    {
        string _publicKeyName;
        string _publicKeyToken;
        public PublicKeys(string publicKeyName, string publicKeyToken)
        {
            _publicKeyName = publicKeyName;
            _publicKeyToken = publicKeyToken;
        }

        public string PublicKeyName
        {
            get { return _publicKeyName; }
        }

        public string PublicKeyToken
        {
            get { return _publicKeyToken; }
        }
    }
}
