using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table for a COM object that subclasses IDirectoryTarget. Files are enumerated by calling
    /// GetFirstFile once and then GetNextFile repeatedly.
    /// </summary>
    struct VDirectoryTarget
    {
        // Note that the base methods are intentionally omited here.
        // VDirectoryTarget is assumed to be the first member of some 
        // other struct, such as vmt_DirectoryTarget that declares itself 
        // a subclass of this type.
        IntPtr _GetFirstFile;
        IntPtr _GetNextFile;
        IntPtr _GetFileSystemPath;

        /// <summary>
        /// Wraps GetFirstFile
        /// </summary>
        public IntPtr GetFirstFile(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            // Call this before GetNextFile so that enumeration starts from the first file.
            Invoke.HResult(_GetFirstFile, inst, out ret).Check();
            return ret;
        }


        /// <summary>
        /// Wraps GetNextFile
        /// </summary>
        public IntPtr GetNextFile(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            // Each call advances one file. Any failing result code is raised by Check.
            Invoke.HResult(_GetNextFile, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps GetFileSystemPath
        /// </summary>
        public IntPtr GetFileSystemPath(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetFileSystemPath, inst, out ret).Check();
            return ret;
        }
    }
}
