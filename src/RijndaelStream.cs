using System;
using System.Linq;
using System.Security.Cryptography;

namespace ZenraTra.Encryption
{
    /// <summary>
    /// Password encryption of whole buffers (AES, the standard form of Rijndael)
    /// </summary>
    /// The encrypted buffer is a random salt followed by the cipher text; key and IV are derived
    /// from the password and the salt with PBKDF2.
    public static class RijndaelStream
    {
        private const int cSaltBytes = 16;
        private const int cIterations = 100000;
        /// <summary>
        /// Encrypt a buffer with a password
        /// </summary>
        /// <param name="bufIn">The plain bytes</param>
        /// <param name="sPassword">The password</param>
        /// <param name="bThrowOnFailure">False: a failure gives back an empty buffer instead of throwing</param>
        /// <returns>Salt and cipher text</returns>
        public static byte[] EncryptOnce(byte[] bufIn, string sPassword, bool bThrowOnFailure)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(cSaltBytes);
            return salt.Concat(Transform(bufIn, salt, sPassword, true, bThrowOnFailure)).ToArray();
        }
        /// <summary>
        /// Decrypt a buffer made by EncryptOnce with the same password
        /// </summary>
        /// <param name="bufIn">Salt and cipher text</param>
        /// <param name="sPassword">The password</param>
        /// <param name="bThrowOnFailure">False: a wrong password gives back an empty buffer instead of throwing</param>
        /// <returns>The plain bytes</returns>
        public static byte[] DecryptOnce(byte[] bufIn, string sPassword, bool bThrowOnFailure)
        {
            return Transform(bufIn[cSaltBytes..], bufIn[..cSaltBytes], sPassword, false, bThrowOnFailure);
        }
        private static byte[] Transform(byte[] bufIn, byte[] salt, string sPassword, bool bEncrypt, bool bThrowOnFailure)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    byte[] keyIV = Rfc2898DeriveBytes.Pbkdf2(sPassword, salt, cIterations, HashAlgorithmName.SHA256, 32 + 16);
                    aes.Key = keyIV[..32];
                    return bEncrypt ? aes.EncryptCbc(bufIn, keyIV[32..]) : aes.DecryptCbc(bufIn, keyIV[32..]);
                }
            }
            catch (CryptographicException)
            {
                if (bThrowOnFailure)
                    throw;
                return new byte[0];
            }
        }
    }//END: RijndaelStream
}
