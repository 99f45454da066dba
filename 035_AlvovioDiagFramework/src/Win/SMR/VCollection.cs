using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table structure for a COM object that subclasses ICollection
    /// </summary>
    struct VCollection
    {
        // Note that Release and QueryInterface are omitted here because
        // VCollection is assumed to be the first entry in some other 
        // structure such as vmt_Collection which declares itself to be
        // a subclass of VCollection.

        IntPtr _GetCount;
        /// <summary>
        /// The getter and setter slots are grouped by type in native order: Ptr, Qword, Dword,
        /// Bool. The overloads below pick a slot by value type, not by position.
        /// </summary>
        IntPtr _GetKeyAtIndex;
        IntPtr _GetExists; 
        IntPtr _GetType; 
        IntPtr _Remove; 
        IntPtr _RemoveAll; 
        IntPtr _SetPtr; 
        IntPtr _SetQword; 
        IntPtr _SetDword; 
        IntPtr _SetBool; 
        IntPtr _GetPtr; 
        IntPtr _GetQword; 
        IntPtr _GetDword; 
        IntPtr _GetBool;

        /// <summary>
        /// Wraps GetCount
        /// </summary>
        public int GetCount(IntPtr inst)
        {
            Smr.Log(inst);
            // Returns the item count as reported natively. Valid indexes for GetKeyAtIndex
            // presumably run from 0 to count minus 1.
            return Invoke.Int(_GetCount, inst);
        }

        /// <summary>
        /// Wraps GetKeyAtIndex
        /// </summary>
        public bool GetKeyAtIndex(IntPtr inst, Int32 index, out Int32 key)
        {
            Smr.Log(inst, index);
            // Returns false when the lookup fails. In that case the value of key is not
            // meaningful.
            return Invoke.Bool(_GetKeyAtIndex, inst, index, out key);
        }

        /// <summary>
        /// Wraps GetExists
        /// </summary>
        public bool GetExists(IntPtr inst, Int32 key)
        {
            Smr.Log(inst, key);
            return Invoke.Bool(_GetExists, inst, key);
        }

        /// <summary>
        /// Wraps GetType
        /// </summary>
        public bool GetType(
            IntPtr inst, 
            Int32 key, 
            out ItemType type)
        {
            Smr.Log(inst, key);
            int itemtmp;
            // The type comes back as an int and is then cast to ItemType. That cast happens even
            // when the lookup fails.
            bool ret = Invoke.Bool(_GetType, inst, key, out itemtmp);
            type = (ItemType)itemtmp;
            return ret;
        }

        /// <summary>
        /// Wraps Remove
        /// </summary>
        public bool Remove(IntPtr inst, Int32 key)
        {
            Smr.Log(inst, key);
            return Invoke.Bool(_Remove, inst, key);
        }

        /// <summary>
        /// Wraps RemoveAll
        /// </summary>
        public void RemoveAll(IntPtr inst)
        {
            Smr.Log(inst);
            // Nothing is returned, so there is no failure to check.
            Invoke.Void(_RemoveAll, inst);
        }

        /// <summary>
        /// Wraps SetBool
        /// </summary>
        public Boolean Set(IntPtr inst, Int32 key, Boolean value)
        {
            Smr.Log(inst, key, value);
            // Overload resolution picks the slot. A bool argument goes to SetBool, not SetDword.
            return Invoke.Bool(_SetBool, inst, key, value);
        }

        /// <summary>
        /// Wraps SetDword
        /// </summary>
        public Boolean Set(IntPtr inst, Int32 key, Int32 value)
        {
            Smr.Log(inst, key, value);
            return Invoke.Bool(_SetDword, inst, key, value);
        }

        /// <summary>
        /// Wraps SetQword
        /// </summary>
        public Boolean Set(IntPtr inst, Int32 key, Int64 value)
        {
            Smr.Log(inst, key, value);
            // The 64-bit value is passed by reference, unlike the Dword and Bool setters.
            return Invoke.Bool(_SetQword, inst, key, ref value);
        }
        
        /// <summary>
        /// Wraps SetPtr
        /// </summary>
        public Boolean Set(IntPtr inst, Int32 key, IntPtr value)
        {
            Smr.Log(inst, key, value);
            // Stores the pointer only. Nothing here changes the lifetime of the object it points
            // to.
            return Invoke.Bool(_SetPtr, inst, key, value);
        }
                
        /// <summary>
        /// Wraps GetBool
        /// </summary>
        public Boolean Get(IntPtr inst, Int32 key, out Boolean value)
        {
            Smr.Log(inst, key);
            return Invoke.Bool(_GetBool, inst, key, out value);
        }

        /// <summary>
        /// Wraps GetDword
        /// </summary>
        public Boolean Get(IntPtr inst, Int32 key, out Int32 value)
        {
            Smr.Log(inst, key);
            return Invoke.Bool(_GetDword, inst, key, out value);
        }

        /// <summary>
        /// Wraps GetQword
        /// </summary>
        public Boolean Get(IntPtr inst, Int32 key, out Int64 value)
        {
            Smr.Log(inst, key);
            // The value must be assigned before it can be passed by ref. It stays 0 if the native
            // side writes nothing.
            value = 0;
            return Invoke.Bool(_GetQword, inst, key, ref value);
        }

        /// <summary>
        /// Wraps GetPtr
        /// </summary>
        public Boolean Get(IntPtr inst, Int32 key, out IntPtr value)
        {
            Smr.Log(inst, key);
            return Invoke.Bool(_GetPtr, inst, key, out value);
        }
    }
}
