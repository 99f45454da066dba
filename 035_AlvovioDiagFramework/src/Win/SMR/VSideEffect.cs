/*
 * Wraps three native calls on a side effect object through pointers held in field order, and logs
 * each call through Smr.Log first.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    struct VSideEffect
    {
        IntPtr _GetType;
        IntPtr _GetTarget;
        IntPtr _IsPresent;

        /// <summary>
        /// Wraps GetType
        /// </summary>
        public SideEffectType GetType(IntPtr inst)
        {
            Smr.Log(inst);
            // The raw int is cast to SideEffectType with no range check and no HRESULT Check.
            return (SideEffectType)Invoke.Int(_GetType, inst);
        }

        /// <summary>
        /// Wraps GetTarget
        /// </summary>
        public IntPtr GetTarget(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetTarget, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps IsPresent
        /// </summary>
        public Boolean IsPresent(IntPtr inst)
        {
            Smr.Log(inst);
            Boolean ret = false;
            // Presence comes back through the out argument, while the HRESULT only goes through
            // Check.
            Invoke.HResult(_IsPresent, inst, out ret).Check();
            return ret;
        }
    }
}
