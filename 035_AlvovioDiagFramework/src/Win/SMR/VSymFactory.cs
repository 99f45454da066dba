using System;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table structure for a COM object that subclasses ISymFactory
    /// </summary>
    struct VSymFactory
    {
        // Note that the base methods are intentionally omited here.
        // VSmrFactory is assumed to be the first member of some
        // other struct, such as vmt_SMR that declares itself a
        // subclass of this class.

        IntPtr _CreateInstance;        

        /// <summary>
        /// Wraps CreateInstance
        /// </summary>
        /// <remarks>
        /// Returns an inst of the requested interface to a new object
        /// that implements that interface.
        /// </remarks>
        public IntPtr CreateInstance(IntPtr inst, ref Guid iid)
        {
            // Check runs before the pointer is returned, so a failed create never hands back the
            // out value.
            Smr.Log(inst, iid);
            IntPtr ret;
            Invoke.HResult(_CreateInstance, inst, ref iid, out ret).Check();
            return ret;
        }
    }
}
