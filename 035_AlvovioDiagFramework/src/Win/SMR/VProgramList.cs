using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table structure for a COM object that subclasses IProgramList
    struct VProgramList
    {
        /// <summary>
        /// The fields follow the native slot order. GetCount must stay first.
        /// </summary>
        IntPtr _GetCount;
        IntPtr _Get;
        IntPtr _Merge;

        /// <summary>
        /// Wraps GetCount
        /// </summary>
        /// <remarks>
        /// Retrieves the number of programs stored in the object
        /// </remarks>
        public UInt32 GetCount(IntPtr inst)
        {
            Smr.Log(inst);
            // The signed native result is reinterpreted as unsigned, so a negative return shows up
            // as a very large count.
            return (uint)Invoke.Int(_GetCount, inst);
        }

        /// <summary>
        /// Wraps Get
        /// </summary>
        /// <remarks>
        /// Retrieves the program at the specified index
        /// </remarks>
        public bool Get(IntPtr inst, UInt32 index, out IntPtr value)
        {
            Smr.Log(inst, index);
            // index is narrowed to int for the call. Indexes above Int32.MaxValue wrap to negative
            // values.
            return Invoke.Bool(_Get, inst, (int)index, out value);
        }
        
        /// <summary>
        /// Wraps Merge
        /// </summary>
        /// <remarks>
        /// Merges the programs in the provided list into the this object.
        /// Will allocate new programs objects for each program in the
        /// source program list.  Last in, best dressed policy; that is,
        /// programs from the source list will always replace this objects
        /// programs of the same name.
        /// </remarks>
        public bool Merge(IntPtr inst, IntPtr source_list)
        {
            Smr.Log(inst, source_list);
            // Returns the native boolean directly. No result code is checked.
            return Invoke.Bool(_Merge, inst, source_list);
        }
    }
}
