using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class representing a list of programs serialized in an undo file, which are 
    /// either loadpoints discovered by the smr engine, or suspicious files/directories/processes.
    /// this is a read-only list of programs, i.e. you can't remove dispositions serialized in an undo file like this.
    /// </summary>
    public class SmrProgramList : SymBase, IEnumerable<SmrProgram>
    {
        /// <summary>
        /// object interface for all SDS calls relative to this class
        /// </summary>
        private CSymBase<VProgramList> _obj;

        /// <summary>
        /// construct a program list by SMR object instance
        /// </summary>
        /// <param name="inst"></param>
        internal SmrProgramList(IntPtr inst) : base(new CSymBase<VProgramList>(inst))
        {
            _obj = (CSymBase<VProgramList>)_inst;
        }

        /// <summary>
        /// Get the number of programs in the list
        /// </summary>
        public uint Count
        {
            get
            {
                // The count is fetched from native code on every access, including each loop step
                // of the enumerator.
                return _obj._vtbl.GetCount(Instance);
            }
        }

        /// <summary>
        /// grab a given program in the program list by index
        /// </summary>
        /// <param name="index">index of the program to get</param>
        /// <returns>object for the specified program</returns>
        public SmrProgram this[uint index]
        {
            get
            {
                IntPtr ret;
                // A false result from Get means the index was out of range for the native list.
                if (!_obj._vtbl.Get(Instance, index, out ret))
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    // Items are wrapped as version-1 programs and then converted by AsProgram.
                    return new SmrProgram(ret, 1).AsProgram();  // latest version
                }
            }
        }

        public bool Merge(SmrProgramList source)
        {
            return _obj._vtbl.Merge(Instance, source.Instance);
        }

        #region IEnumerable<SmrProgram> Members

        public IEnumerator<SmrProgram> GetEnumerator()
        {
            // Count is re-read each iteration, so a list that changes natively during enumeration
            // alters where the loop ends.
            for (uint i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
