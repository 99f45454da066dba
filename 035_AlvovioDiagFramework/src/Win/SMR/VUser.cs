using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table for a COM object that subclasses IUser. The two SetUser slots are listed as 2 and
    /// then 1, which is the native slot order.
    /// </summary>
    struct VUser
    {
        // Note that the base methods are intentionally omited here.
        // VUser is assumed to be the first member of some other struct, 
        // such as vmt_SMR that declares itself a subclass of this type.

        IntPtr _SetUser2;
        IntPtr _SetUser1;
        IntPtr _GetSid;
        IntPtr _GetToken;

        /// <summary>
        /// Sets the user from a token, through the second slot.
        /// </summary>
        public void SetUser(IntPtr inst, IntPtr token)
        {
            Smr.Log(inst, token);
            Invoke.HResult(_SetUser1, inst, token).Check();
        }

        /// <summary>
        /// Sets the user from a SID string, through the first slot.
        /// </summary>
        public void SetUser(IntPtr inst, String sid)
        {
            Smr.Log(inst, sid);
            Invoke.HResult(_SetUser2, inst, sid).Check();
        }

        /// <summary>
        /// Wraps GetSid. The pointer is returned only when the call succeeds.
        /// </summary>
        public IntPtr GetSid(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr sid;
            Invoke.HResult(_GetSid, inst, out sid).Check();
            return sid;
        }

        /// <summary>
        /// Wraps GetToken. The pointer is returned only when the call succeeds.
        /// </summary>
        public IntPtr GetToken(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr token;
            Invoke.HResult(_GetToken, inst, out token).Check();
            return token;
        }
    }
}
