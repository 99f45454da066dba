using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class that represents a directory object (collection of files) in a set of input paths for SMR to examine.
    /// </summary>
    public class SmrDirectoryTarget : SymBase
    {
        /// <summary>
        /// object interface for all SDS calls relative to this class
        /// </summary>
        private CSymBase<VDirectoryTarget> _obj;

        /// <summary>
        /// internal constructor for creating a target object based on an existing SMR instance
        /// </summary>
        /// <param name="inst">instance being wrapped up by this object</param>
        internal SmrDirectoryTarget(IntPtr inst) : base(new CSymBase<VDirectoryTarget>(inst))
        {
            _obj = (CSymBase<VDirectoryTarget>)_inst;
        }

        /// <summary>
        /// get the first file in this directory
        /// </summary>
        /// <returns>first file in this directory, or null</returns>
        public SmrFileTarget GetFirstFile()
        {
            // The native result is passed straight to SmrFileTarget.Create without a null check
            // here.
            return SmrFileTarget.Create(_obj._vtbl.GetFirstFile(Instance));
        }

        /// <summary>
        /// get the next sequential file in this directory in the sequence
        /// </summary>
        public SmrFileTarget GetNextFile()
        {
            // Each call moves the native cursor forward, so files come in sequence after
            // GetFirstFile.
            return SmrFileTarget.Create(_obj._vtbl.GetNextFile(Instance));
        }

        public string FileSystemPath
        {
            get
            {
                return (string)new SmrString(_obj._vtbl.GetFileSystemPath(Instance));
            }
        }
    }
}
