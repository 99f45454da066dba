using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// MD5 of a text (UTF-8) as lower-case hex, e.g. to key the same fault in the same place.
    /// </summary>
    public class SdMd5
    {
        public string ComputeHash(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }
    }
}
