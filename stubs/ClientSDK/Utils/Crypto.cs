// Stand-in for the maker's ClientSDK.Utils.Crypto (outside library, not to be had): holds the app's key, with which the
// SDK signs the bodies of its web requests (header X-Signature, HMAC-SHA256).
using System;
using System.Security.Cryptography;
using System.Text;

namespace ClientSDK.Utils
{
    public static class Crypto
    {
        static byte[] s_key;

        public static void Init(string key)
        {
            s_key = string.IsNullOrEmpty(key) ? null : Encoding.UTF8.GetBytes(key);
        }

        internal static string Sign(string text)
        {
            if (s_key == null) return null;
            using (var hmac = new HMACSHA256(s_key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }
    }
}
