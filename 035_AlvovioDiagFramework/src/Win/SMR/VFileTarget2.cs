using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table for a COM object that subclasses IFileTarget2. Its only slot is GetFileSystemPath.
    /// </summary>
    struct VFileTarget2
    {
        // Note that the base methods are intentionally omited here.
        // VFileTarget2 is assumed to be the first member of some 
        // other struct, such as vmt_FileTarget that declares itself 
        // a subclass of this type.
        IntPtr _GetFileSystemPath;

        /// <summary>
        /// Wraps GetFileSystemPath
        /// </summary>
        public IntPtr GetFileSystemPath(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            // The path pointer is returned only after Check passes.
            Invoke.HResult(_GetFileSystemPath, inst, out ret).Check();
            return ret;
        }
    }
}
