/*
 * Returns a random hex salt followed by the hex SHA-256 digest of salt plus input, through one
 * shared instance.
 */
using System.Security.Cryptography;
using System.Text;

namespace PandoraSS
{
    public class PandoraSS
    {
        private static PandoraSS instance = null;

        public static PandoraSS GetInstance()
        {
            // Created on the first call, then reused.
            if(instance == null)
            {
                instance = new PandoraSS();
            }
            return instance;
        }

        public string Hash(string unhashed)
        {
            string salt = GetRandomSalt();
            // Yields 128 lowercase hex characters: 64 of salt, then 64 of digest, so equal inputs
            // give different results on each call.
            string hashed = salt + Sha256Hex(salt + unhashed);
            return hashed;
        }


        private string GetRandomSalt()
        {
            RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
            // 32 bytes become 64 hex characters.
            byte[] saltInBytes = new byte[32];
            rngCsp.GetBytes(saltInBytes);
            return BytesToHex(saltInBytes);
        }

        private string BytesToHex(byte[] toConvert)
        {
            StringBuilder result = new StringBuilder(toConvert.Length * 2);
            // "x2" gives two lowercase digits per byte, e.g. 10 becomes "0a".
            foreach (byte b in toConvert) result.Append(b.ToString("x2"));
            return result.ToString();
        }

        private string Sha256Hex(string toHash)
        {
            SHA256Managed sha = new SHA256Managed();
            byte[] inBytes = Encoding.UTF8.GetBytes(toHash);
            return BytesToHex(sha.ComputeHash(inBytes));
        }
    }
}
