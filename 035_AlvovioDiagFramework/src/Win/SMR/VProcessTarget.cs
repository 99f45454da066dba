using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table for a COM object that subclasses IProcessTarget. The fields must keep native slot
    /// order.
    /// </summary>
    struct VProcessTarget
    {
        // Note that the base methods are intentionally omited here.
        // VProcessTarget is assumed to be the first member of some 
        // other struct, such as vmt_FileTarget that declares itself 
        // a subclass of this type.
        IntPtr _GetPID;
        IntPtr _GetProcessHandle;
        IntPtr _GetLoadedModules;

        /// <summary>
        /// Wraps GetPID
        /// </summary>
        public Int32 GetPID(
            IntPtr inst)
        {
            Smr.Log(inst);
            // Returns the native integer directly. No result code is involved.
            return Invoke.Int(_GetPID, inst);
        }

        /// <summary>
        /// Wraps GetProcessHandle
        /// </summary>
        public IntPtr GetProcessHandle(
            IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            // Returns the native process handle pointer unchanged.
            Invoke.HResult(_GetProcessHandle, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps GetLoadedModules
        /// </summary>
        public IntPtr GetLoadedModules(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetLoadedModules, inst, out ret).Check();
            return ret;
        }
    }
}
