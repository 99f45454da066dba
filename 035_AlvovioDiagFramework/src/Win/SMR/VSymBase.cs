using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// V-Table structure for a COM object that subclasses ISymBase
    ///
    /// Provides QueryInterface, AddRef and Release methods.  
    /// This struct must be the first member of all V-Table structures.
    /// Because this structure exactly mimics the view of the vtable from 
    /// a C++ client, you can define additional methods following it in 
    /// any structure whose first member is an inst of VSymBase, and 
    /// everything should work just fine. Even though the structures have 
    /// different metadata names, the assembler underneath will not know,
    /// or care.
    /// </summary>
    struct VSymBase
    {
        /// <summary>
        /// These fields are read straight from native memory, so their order must match the native
        /// table slot for slot. If you reorder or insert a field, every later wrapper calls the
        /// wrong function.
        /// </summary>
        IntPtr _QueryInterface;
        IntPtr _AddRef;
        IntPtr _Release;

        /// <summary>
        /// Wraps QueryInterface
        /// </summary>
        /// <remarks>
        /// Returns an interface pointer of the specified type for
        /// the this object
        /// </remarks>
        public IntPtr QueryInterface(IntPtr inst, ref System.Guid iid)
        {
            // Logging happens before the native call, so a call that then fails still leaves a
            // trace.
            Smr.Log(inst, iid);
            IntPtr vtable;
            // Check handles a failing result code here, so the returned pointer comes only from a
            // successful query.
            Invoke.HResult(_QueryInterface, inst, ref iid, out vtable).Check();
            return vtable;
        }
 
        /// <summary>
        /// Wraps AddRef
        /// </summary>
        /// <remarks>
        /// Increments the this object's ref count.  You should never need
        /// this method.  It exists solely to comform to COM's requirements.
        /// </remarks>
        public Int32 AddRef(IntPtr inst)
        {
            Smr.Log(inst);
            // The count is returned unchanged and nothing here tracks it. Each AddRef must be
            // balanced by a Release.
            return Invoke.Int(_AddRef, inst);
        }

        /// <summary>
        /// Wraps Release
        /// </summary>
        /// <remarks>
        /// Decrements the this object's ref count. You should never need
        /// this method.  It exists solely to comform to COM's requirements.
        /// </remarks>
        public Int32 Release(IntPtr inst)
        {
            Smr.Log(inst);
            return Invoke.Int(_Release, inst);
        }
    }

}
