using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table for a COM object that subclasses IString. The three slots must keep native order.
    /// </summary>
    struct VString
    {
        // Note that the base methods are intentionally omited here.
        // VString is assumed to be the first member of some other struct, 
        // such as vmt_String that declares itself a subclass of this type.

        IntPtr _SetString;
        IntPtr _GetLength;
        IntPtr _GetString;

        /// <summary>
        /// Wraps SetString
        /// </summary>
        public bool SetString(IntPtr inst, String s)
        {
            Smr.Log(inst, s);
            return Invoke.Bool(_SetString, inst, s);
        }

        /// <summary>
        /// Wraps SetString
        /// </summary>
        public bool SetString(IntPtr inst, SdSecureString s)
        {
            Smr.Log(inst, s);
            // A null secure string is sent as a null pointer rather than an empty string.
            if (s == null)
            {
                return Invoke.Bool(_SetString, inst, IntPtr.Zero);
            }
            // The unmanaged copy lives only inside this using block, so the native call must
            // finish before the copy is released.
            using (var s_w = s.GetUnicodeStrForPInvoke())
            {
                return Invoke.Bool(_SetString, inst, s_w.Ptr);
            }
        }

        /// <summary>
        /// Wraps GetLength
        /// </summary>
        public int GetLength(IntPtr inst)
        {
            Smr.Log(inst);
            // Returns the length as reported natively.
            return Invoke.Int(_GetLength, inst);
        }

        /// <summary>
        /// Wraps GetString
        /// </summary>
        public IntPtr GetString(IntPtr inst)
        {
            Smr.Log(inst);
            // Returns the raw pointer without checking it. Any failure shows up only as a zero
            // pointer.
            return Invoke.Ptr(_GetString, inst);
        }
    }
}
