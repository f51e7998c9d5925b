// Stand-in for the maker's ClientSDK.Utils.GZip (outside library, not to be had): text gzipped into base64 and back.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ClientSDK.Utils
{
    public static class GZip
    {
        public static string Compress(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decompress(string compressed)
        {
            using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
