using System;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework.Win;
using Newtonsoft.Json;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// base class for representing and interacting with a SymBase object implemented in C++. 
    /// </summary>
    /// <typeparam name="V"></typeparam>
    internal class CSymBase<V> : CSymBase where V : struct
    {
        /// <summary>
        /// This holds the interface-specific function table, which is read once at construction.
        /// Later changes to the native vtable are not seen.
        /// </summary>
        internal V _vtbl;

        public CSymBase(IntPtr instance) : base(instance)
        {
            ReadVTbl();
        }

        public CSymBase(ref Guid objid, ref Guid iid)
            : base(GetInstance(ref objid, ref iid))
        {
            ReadVTbl();
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        private void ReadVTbl()
        {
            // The first pointer-sized word of a native object is its vtable pointer.
            IntPtr vtbl = Marshal.ReadIntPtr(_inst);
            // The interface slots start right after the shared SymBase slots, so the read is
            // offset by the size of _vsymbase.
            _vtbl = (V)Marshal.PtrToStructure(new IntPtr(vtbl.ToInt64() + Marshal.SizeOf(_vsymbase)), typeof(V));
        }
    }

    /// <summary>
    /// This wraps an object whose vtable holds a second interface directly after the first, as used
    /// by the v2 program and file objects.
    /// </summary>
    internal class CSymBase<V1, V2> : CSymBase<V1>, IDisposable where V1 : struct where V2 : struct
    {
        internal V2 _vtbl2;

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        public CSymBase(IntPtr instance) : base(instance)
        {
            IntPtr vtbl = Marshal.ReadIntPtr(instance);
            // The V2 table begins after both the SymBase slots and the V1 slots. For example, with
            // 3 and 6 pointer slots on x64 the offset is (3+6)*8 = 72 bytes.
            _vtbl2 = (V2)Marshal.PtrToStructure(new IntPtr(vtbl.ToInt64() + Marshal.SizeOf(_vsymbase) + Marshal.SizeOf(_vtbl)), typeof(V2));
        }

        /// <summary>
        /// The instance is created before the chained constructor reads both tables from it.
        /// </summary>
        public CSymBase(ref Guid objid, ref Guid iid) : this(GetInstance(ref objid, ref iid))
        {
        }
    }

    /// <summary>
    /// represents a factory for creating SymBase objects implemented in C++
    /// </summary>
    internal class CSymFactory : CSymBase<VSymFactory>
    {
        [DllImport("SmrDll.dll")]
        private static extern SmrReturnCode GetFactory(ref Guid objectId, out IntPtr pFactory);

        public CSymFactory(ref Guid objid) : base(GetFactory(ref objid))
        {
        }

        /// <summary>
        /// create an instance of a SymBase object
        /// </summary>
        /// <param name="iid">IID of the interface to instantiate</param>
        /// <returns>created instance, or an exception is thrown</returns>
        public IntPtr CreateInstance(ref Guid iid)
        {
            return _vtbl.CreateInstance(_inst, ref iid);
        }

        /// <summary>
        /// create a factory instance
        /// </summary>
        /// <param name="objectId">OID of the factory to create</param>
        /// <returns>IntPtr to a alvovio::IFactory, or null if object doesn't exist</returns>
        static private IntPtr GetFactory(ref Guid objectId)
        {
            IntPtr p;
            // A failing return code throws. A successful call that still yields a null pointer is
            // reported as E_NoInterface, so callers never receive a zero factory.
            GetFactory(ref objectId, out p).Check();
            if (p.ToInt64() == 0)
            {
                SmrReturnCode.E_NoInterface.Check();
            }
            return p;
        }
    }
}
