using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table for a COM object that subclasses IProgram2
    struct VProgram2
    {
        // Note that the base methods are intentionally omited here.
        // VProgram2 is assumed to be the first member of some other struct, 
        // such as vmt_Program2, that declares itself a subclass of VProgram2.
        IntPtr _GetVIDs;

        /// <summary>
        /// Wraps GetVIDs
        /// </summary>
        public IntPtr GetVIDs(IntPtr inst)
        {
            // The pointer is returned only after Check passes.
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetVIDs, inst, out ret).Check();
            return ret;
        }
    }
}
