using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table structure for a COM object that subclasses IFileStream
    struct VFileStream
    {
        // Note that the base methods are intentionally omited here.
        // VFileStream is assumed to be the first member of some 
        // other struct that declares itself a subclass of VFileStream.

        IntPtr _SetFile;

        /// <summary>
        /// Wraps IFileStream::SetFile
        /// </summary>
        public SmrReturnCode SetFile(IntPtr inst, IntPtr handle)
        {
            Smr.Log(inst, handle);
            // Passes the handle through unchanged. Its lifetime stays with the caller.
            return Invoke.HResult(_SetFile, inst, handle).Check();
        }
    }
}
