using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvovio.Diag.Framework
{
    public static class SdGuid
    {
        /// <summary>
        /// A new guid as text, e.g. "3f2504e0-4f89-11d3-9a0c-0305e82c3301".
        /// </summary>
        public static string Guid()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A 64 bit id made from the text, the same for the same text in every run.
        /// </summary>
        public static long Id(string text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                return BitConverter.ToInt64(hash, 0);
            }
        }
    }
}
