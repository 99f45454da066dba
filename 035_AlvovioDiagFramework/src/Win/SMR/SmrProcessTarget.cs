using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class that represents a process object (frequently a dll) in a set of input paths for SMR to examine.
    /// </summary>
    public class SmrProcessTarget : SymBase
    {
        /// <summary>
        /// object interface for all SDS calls relative to this class
        /// </summary>
        private CSymBase<VProcessTarget> _obj;

        /// <summary>
        /// internal constructor for creating a target object based on an existing SMR instance
        /// </summary>
        /// <param name="inst">instance being wrapped up by this object</param>
        internal SmrProcessTarget(IntPtr inst) : base(new CSymBase<VProcessTarget>(inst))
        {
            _obj = (CSymBase<VProcessTarget>)_inst;
        }

        /// <summary>
        /// get the pid for this process target
        /// </summary>
        public Int32 PID
        {
            get
            {
                return _obj._vtbl.GetPID(Instance);
            }
        }

        /// <summary>
        /// get the process handle for this process target
        /// </summary>
        public IntPtr GetProcessHandle()
        {
            return _obj._vtbl.GetProcessHandle(Instance);
        }

        /// <summary>
        /// get collection of loaded modules
        /// </summary>
        public ICollection<string> GetLoadedModules()
        {
            // The native collection is copied into a managed list and then released.
            using (SmrCollection coll = new SmrCollection(_obj._vtbl.GetLoadedModules(Instance)))
            {
                return coll.ToStringList();
            }
        }
    }
}
