using System;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// A reference to an object of the native engine; disposing releases it.
    /// </summary>
    public class SymBase : IDisposable
    {
        internal CSymBase _inst;

        internal SymBase(CSymBase inst)
        {
            _inst = inst;
        }

        /// <summary>The native interface pointer.</summary>
        public IntPtr Instance
        {
            get { return _inst._inst; }
        }

        /// <summary>The same object seen as a string; throws COMException if it is none.</summary>
        public SmrString AsString()
        {
            return new SmrString(QueryInterface(IID.String));
        }

        /// <summary>The same object as a program, in the latest interface version it has.</summary>
        public SmrProgram AsProgram()
        {
            IntPtr p;
            if (TryQueryInterface(IID.Program2, out p))
                return new SmrProgram(p, 2);
            return new SmrProgram(QueryInterface(IID.Program), 1);
        }

        /// <summary>The same object as a file target, in the latest interface version it has.</summary>
        public SmrFileTarget AsFileTarget()
        {
            IntPtr p;
            if (TryQueryInterface(IID.FileTarget2, out p))
                return new SmrFileTarget(p, 2);
            return new SmrFileTarget(QueryInterface(IID.FileTarget), 1);
        }

        public SmrSideEffect AsSideEffect()
        {
            return new SmrSideEffect(QueryInterface(IID.SideEffect));
        }

        private IntPtr QueryInterface(Guid iid)
        {
            return _inst.QueryInterface(ref iid);
        }

        private bool TryQueryInterface(Guid iid, out IntPtr p)
        {
            try
            {
                p = _inst.QueryInterface(ref iid);
                return true;
            }
            catch (COMException)
            {
                p = IntPtr.Zero;
                return false;
            }
        }

        public void Dispose()
        {
            _inst.Dispose();
        }
    }

    /// <summary>
    /// A native interface pointer and the shared part of its vtable (QueryInterface, AddRef, Release).
    /// </summary>
    internal class CSymBase : IDisposable
    {
        internal IntPtr _inst;
        internal VSymBase _vsymbase;

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        public CSymBase(IntPtr instance)
        {
            if (instance == IntPtr.Zero)
                SmrReturnCode.E_NoInterface.Check();
            _inst = instance;
            _vsymbase = (VSymBase)Marshal.PtrToStructure(Marshal.ReadIntPtr(instance), typeof(VSymBase));
        }

        /// <summary>Create an object through the engine's factory for its object id.</summary>
        internal static IntPtr GetInstance(ref Guid objid, ref Guid iid)
        {
            using (var factory = new CSymFactory(ref objid))
                return factory.CreateInstance(ref iid);
        }

        public IntPtr QueryInterface(ref Guid iid)
        {
            return _vsymbase.QueryInterface(_inst, ref iid);
        }

        public void Dispose()
        {
            if (_inst != IntPtr.Zero)
                _vsymbase.Release(_inst);
            _inst = IntPtr.Zero;
        }
    }
}
