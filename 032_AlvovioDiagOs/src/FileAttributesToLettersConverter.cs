/*
 * Turns a boxed int holding FileAttributes bits into one letter per set flag, always in the fixed
 * order A C D E H N I O R L P S T. For example, 0x21 (Archive 0x20 plus ReadOnly 0x1) gives "AR".
 * A value that is not a boxed int, such as a long or uint, gives "".
 */
using System;
using System.Text;
using System.IO;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class FileAttributesToLettersConverter : IFieldConverter
    {
        #region IFieldConverter Members

        public string Convert(object attributes)
        {
            // The is-int test fails for null and for every other boxed numeric type.
            if (!(attributes is int)) { return ""; }

            FileAttributes attr = (FileAttributes)((int)attributes);
            StringBuilder retval = new StringBuilder();

            if (HasFlag(attr, FileAttributes.Archive)            ) { retval.Append('A'); }
            if (HasFlag(attr, FileAttributes.Compressed)         ) { retval.Append('C'); }
            if (HasFlag(attr, FileAttributes.Directory)          ) { retval.Append('D'); }
            if (HasFlag(attr, FileAttributes.Encrypted)          ) { retval.Append('E'); }
            if (HasFlag(attr, FileAttributes.Hidden)             ) { retval.Append('H'); }
            if (HasFlag(attr, FileAttributes.Normal)             ) { retval.Append('N'); }
            if (HasFlag(attr, FileAttributes.NotContentIndexed)  ) { retval.Append('I'); }
            if (HasFlag(attr, FileAttributes.Offline)            ) { retval.Append('O'); }
            if (HasFlag(attr, FileAttributes.ReadOnly)           ) { retval.Append('R'); }
            if (HasFlag(attr, FileAttributes.ReparsePoint)       ) { retval.Append('L'); }
            if (HasFlag(attr, FileAttributes.SparseFile)         ) { retval.Append('P'); }
            if (HasFlag(attr, FileAttributes.System)             ) { retval.Append('S'); }
            if (HasFlag(attr, FileAttributes.Temporary)          ) { retval.Append('T'); }

            return retval.ToString();
        }

        #endregion

        /// <summary>
        /// Returns true only if every bit of flag is set in bitfield; each flag tested here is a
        /// single bit.
        /// </summary>
        private static bool HasFlag(FileAttributes bitfield, FileAttributes flag)
        {
            return (bitfield & flag) == flag;
        }
    }
}
