using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table for a COM object that subclasses IFileTarget. The fields must keep native slot
    /// order.
    /// </summary>
    struct VFileTarget
    {
        // Note that the base methods are intentionally omited here.
        // VFileTarget is assumed to be the first member of some 
        // other struct, such as vmt_FileTarget that declares itself 
        // a subclass of VFileTarget.

        IntPtr _GetFileHash;
        IntPtr _GetFileHandle;
        IntPtr _GetReputationInformation;

        /// <summary>
        /// Wraps GetFileHash
        /// </summary>
        public SmrReturnCode GetFileHash(
            IntPtr inst,
            HashAlgorithm algorithm,
            byte[] buffer)
        {
            Smr.Log(inst, algorithm, buffer);
            // The buffer length is passed so that the native side writes at most buffer.Length
            // bytes. A null buffer throws here, before the native call.
            return Invoke.HResult(_GetFileHash, inst, (int)algorithm, buffer, buffer.Length).Check();
        }

        /// <summary>
        /// Wraps GetFileHandle.
        /// </summary>
        public IntPtr GetFileHandle(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            // Returns the native handle pointer unchanged.
            Invoke.HResult(_GetFileHandle, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps GetReputationInformation
        /// </summary>
        public IntPtr GetReputationInformation(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetReputationInformation, inst, out ret).Check();
            return ret;
        }
    }
}
