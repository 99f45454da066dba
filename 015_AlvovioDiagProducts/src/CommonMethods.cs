/*
 * Helpers for the product checks: matching an icon path against a list of processes, removing a
 * leading GUID from a path, and unpacking a binary registry value into id/value pairs.
 * CheckIconInProcess calls GetRelativePath so that a path that starts with a GUID is compared by
 * its remaining tail. ParseValueData walks fixed-size records and decodes each text field through
 * ReadRot13.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Text.RegularExpressions;

using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public static class CommonMethods
    {
        /// <summary>
        /// Stops at the first process whose file name equals the icon's file name and whose native
        /// path ends with the icon path minus any leading GUID. An empty list returns false.
        /// </summary>
        public static bool CheckIconInProcess(string iconpath, List<FileInfo> processes)
        {
            bool found = false;
            foreach (FileInfo f in processes)
            {
                if (f.Name == System.IO.Path.GetFileName(iconpath) && f.NativePath.EndsWith(GetRelativePath(iconpath)))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        public static string GetRelativePath(string strTargetString)
        {
            // The pattern is anchored with ^, so only a GUID at the very start is removed, with or
            // without braces; a GUID later in the string is left in place.
            string tempPattern = @"^(\{){0,1}[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}(\}){0,1}";
            Regex tempRegex = new Regex(tempPattern, RegexOptions.Singleline);
            string tempNewString = "";

            return (tempRegex.Replace(strTargetString, tempNewString));
        }

        public static List<KeyValuePair<string, string>> ParseValueData(byte[] data)
        {
            List<KeyValuePair<string, string>> res = new List<KeyValuePair<string, string>>();
            //heading size is 0x14
            if (data != null && data.Length > 0x14)
            {
                // Records follow the 0x14-byte heading at a stride of 1640 bytes, and integer
                // division drops a partial trailing record: 3300 bytes gives (3300 - 20) / 1640 =
                // 2 records.
                int count = (data.Length - 0x14) / 1640;
                for (int i = 0; i < count; i++)
                {
                    int off = 0x14 + 1640 * i;
                    // Each record has an id of up to 260 two-byte characters at its start and a
                    // value of up to 256 characters 536 bytes in. Records with an empty id are
                    // skipped.
                    string id = ReadRot13(data, off, 260);
                    string val = ReadRot13(data, off + 536, 256);
                    if (!string.IsNullOrEmpty(id))
                        res.Add(new KeyValuePair<string, string>(id, val));
                }
            }
            return res;
        }

        private static string ReadRot13(byte[] b, int offset, int max_chars)
        {
            StringBuilder sb = new StringBuilder(max_chars);
            for (int i = 0; i < max_chars; i++)
            {
                // Takes two bytes per character until a zero character or max_chars. Letters A–M
                // and a–m move forward 13 and N–Z and n–z move back 13, so 'a' becomes 'n' and 'n'
                // becomes 'a'; all other characters pass through unchanged.
                ushort c = BitConverter.ToUInt16(b, offset + i * 2);
                if (c == 0)
                    break;
                else if (c >= 'a' && c <= 'm' || c >= 'A' && c <= 'M')
                    c += 13;
                else if (c >= 'n' && c <= 'z' || c >= 'N' && c <= 'Z')
                    c -= 13;
                sb.Append((char)c);
            }
            return sb.ToString();
        }
    }
}
