using System;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table structure for a COM object that subclasses IDefinitions
    struct VDefinitions
    {
        /// <summary>
        /// These three fields must stay in native slot order.
        /// </summary>
        IntPtr _GetBuildDate;        
        IntPtr _GetSequenceNumber;
        IntPtr _GetModuleName;

        /// <summary>
        /// Wraps GetBuildDate
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME GetBuildDate(IntPtr inst)
        {
            Smr.Log(inst);
            // Returns the raw FILETIME structure without converting it to DateTime.
            return Invoke.Filetime(_GetBuildDate, inst);
        }

        /// <summary>
        /// Wraps GetSequenceNumber
        /// </summary>
        public UInt64 GetSequenceNumber(IntPtr inst)
        {
            Smr.Log(inst);
            // The 64-bit native value is reinterpreted as unsigned.
            return (ulong)Invoke.Long(_GetSequenceNumber, inst);
        }

        /// <summary>
        /// Wraps GetModuleName
        /// </summary>
        public IntPtr GetModuleName(IntPtr inst)
        {
            Smr.Log(inst);
            IntPtr ret;
            Invoke.HResult(_GetModuleName, inst, out ret).Check();
            return ret;
        }
    }
}
