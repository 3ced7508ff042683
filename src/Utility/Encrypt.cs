using System;
using System.Security.Cryptography;
using System.Text;

namespace TelvoDex.Utility
{
    /// <summary>
    /// Turns a password into the form sent in configuration requests: the Base64 SHA-256 digest of
    /// its UTF-8 bytes, so the plain text does not travel; the recorder compares digests.
    /// </summary>
    public static class Encrypt
    {
        public static string EncryptString(string str)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(str ?? "")));
            }
        }
    }
}
