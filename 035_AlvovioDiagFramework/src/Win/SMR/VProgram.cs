using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table for a COM object that subclasses IProgram
    struct VProgram
    {
        // Note that the base methods are intentionally omited here.
        // VProgram is assumed to be the first member of some other struct, 
        // such as vmt_Program, that declares itself a subclass of VProgram.

        IntPtr _GetType;
        /// <summary>
        /// The field order is fixed by the native table. Each cast below assumes the native integer
        /// matches the managed enum value.
        /// </summary>
        IntPtr _GetDisposition;
        IntPtr _GetReason;
        IntPtr _GetRecommendedAction;
        IntPtr _GetAction;
        IntPtr _SetAction;
        IntPtr _GetTarget;
        IntPtr _GetSideEffects;

        /// <summary>
        /// Wraps GetType
        /// </summary>
        public ProgramType GetType(
            IntPtr inst)
        {
            Smr.Log(inst);
            // The native integer is cast straight to the enum. A value with no defined member
            // still passes through as an unnamed number.
            return (ProgramType)Invoke.Int(_GetType, inst);
        }

        /// <summary>
        /// Wraps GetDisposition
        /// </summary>
        public ProgramDisposition GetDisposition(
            IntPtr inst)
        {            
            Smr.Log(inst);
            return (ProgramDisposition)Invoke.Int(_GetDisposition, inst);
        }

        /// <summary>
        /// Wraps GetReason
        /// </summary>
        public SmrReason GetReason(
            IntPtr inst)
        {            
            Smr.Log(inst);
            return (SmrReason)Invoke.Int(_GetReason, inst);
        }

        /// <summary>
        /// Wraps GetRecommendedAction
        /// </summary>
        public RecommendedAction GetRecommendedAction(
            IntPtr inst)
        {            
            Smr.Log(inst);
            return (RecommendedAction)Invoke.Int(_GetRecommendedAction, inst);
        }

        /// <summary>
        /// Wraps GetAction. Returns the action currently chosen for this program.
        /// </summary>
        public SmrAction GetAction(
            IntPtr inst)
        {
            Smr.Log(inst);
            return (SmrAction)Invoke.Int(_GetAction, inst);
        }

        /// <summary>
        /// Wraps SetAction. The action is passed as its integer value, and a rejected value
        /// surfaces through Check.
        /// </summary>
        public SmrReturnCode SetAction(
            IntPtr inst,
            SmrAction action)
        {
            Smr.Log(inst, action);
            return Invoke.HResult(_SetAction, inst, (int)action).Check();
        }

        /// <summary>
        /// Wraps GetTarget. The pointer is returned only when the call succeeds.
        /// </summary>
        public IntPtr GetTarget(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetTarget, inst, out ret).Check();
            return ret;
        }

        /// <summary>
        /// Wraps GetSideEffects. The pointer is returned only when the call succeeds.
        /// </summary>
        public IntPtr GetSideEffects(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetSideEffects, inst, out ret).Check();
            return ret;
        }
    }
}
