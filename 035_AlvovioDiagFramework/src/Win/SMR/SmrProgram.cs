using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class representing a program on a system (file/directory/process)
    /// </summary>
    public class SmrProgram : SymBase
    {
         /// <summary>
        /// interface to access v1 program object
        /// </summary>
        private CSymBase<VProgram> _obj1;

        /// <summary>
        /// interface to access v2 program object
        /// </summary>
        private CSymBase<VProgram, VProgram2> _obj2;

        /// <summary>
        /// construct an SmrProgram by SMR object instance
        /// </summary>
        /// <param name="inst">SMR object instance</param>
        internal SmrProgram(IntPtr inst, int version) : base(version == 2 ? (CSymBase)new CSymBase<VProgram, VProgram2>(inst) : new CSymBase<VProgram>(inst))
        {
            switch (version)
            {
                case 2: _obj2 = (CSymBase<VProgram, VProgram2>)_inst; break;
                default: _obj1 = (CSymBase<VProgram>)_inst; break;
            }
        }

        #region properties
        /// <summary>
        /// get type of SMR program this is
        /// </summary>
        public ProgramType Type
        {
            get
            {
                // Both wrappers share the VProgram table, so whichever is set serves the v1 calls.
                return (_obj2 ?? _obj1)._vtbl.GetType(Instance);
            }
        }

        /// <summary>
        /// get disposition of this SMR program
        /// </summary>
        public ProgramDisposition Disposition
        {
            get
            {
                return (_obj2 ?? _obj1)._vtbl.GetDisposition(Instance);
            }
        }

        /// <summary>
        /// get reason SMR detected this program as suspicious or as a loadpoint
        /// </summary>
        public SmrReason Reason
        {
            get
            {
                return (_obj2 ?? _obj1)._vtbl.GetReason(Instance);
            }
        }

        /// <summary>
        /// get recommended action that should be taken on this program
        /// </summary>
        public RecommendedAction RecommendedAction
        {
            get
            {
                return (_obj2 ?? _obj1)._vtbl.GetRecommendedAction(Instance);
            }
        }

        /// <summary>
        /// get or set action to perform on this program
        /// </summary>
        public SmrAction Action
        {
            get
            {
                return (_obj2 ?? _obj1)._vtbl.GetAction(Instance);
            }
            set
            {
                (_obj2 ?? _obj1)._vtbl.SetAction(Instance, value);
            }
        }

        /// <summary>
        /// get the target of this procedure, i.e. the location of the program in the file system and the process id.
        /// </summary>
        public string Target
        {
            get
            {
                return (string)new SmrString((_obj2 ?? _obj1)._vtbl.GetTarget(Instance));
            }
        }

        /// <summary>
        /// get the keyed list of side effects associated with removing this SMR program
        /// </summary>
        public List<SmrSideEffect> GetSideEffects()
        {
            // Each wrapped item is converted to a side effect and its source wrapper is disposed,
            // so the returned list holds only the converted objects.
            using (SmrCollection coll = new SmrCollection((_obj2 ?? _obj1)._vtbl.GetSideEffects(Instance)))
            {
                List<SymBase> list = coll.ToList(ref IID.SideEffect);
                List<SmrSideEffect> ret = new List<SmrSideEffect>();
                foreach (var se in list)
                {
                    ret.Add(se.AsSideEffect());
                    se.Dispose();
                }
                return ret;
            }
        }

        /// <summary>
        /// get the keyed list of VIDs associated with this SMR program
        /// </summary>
        public List<uint> GetVIDs()
        {
            // v1 objects have no VID table, so they yield an empty list rather than null.
            if (_obj2 != null)
            {
                using (SmrCollection coll = new SmrCollection(_obj2._vtbl2.GetVIDs(Instance)))
                {
                    List<uint> ret = new List<uint>();
                    for (int i = 0; i < coll.Count; i++)
                    {
                        int key = coll.GetKeyAt(i);
                        // Entries that are not integers, or that fail to read, are skipped
                        // silently. Negative values are reinterpreted as unsigned.
                        if (coll.GetTypeOf(key) == ItemType.Int)
                        {
                            int val;
                            if (coll.TryGet(key, out val))
                            {
                                ret.Add((uint)val);
                            }
                        }
                    }
                    return ret;
                }
            }
            else
            {
                return new List<uint>();
            }
        }

        #endregion
    }
}
