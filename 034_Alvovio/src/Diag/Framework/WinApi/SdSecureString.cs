using System;
using System.Runtime.InteropServices;
using System.Security;
using Alvovio.Help;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// A secret held in a SecureString; a native copy is made only for the length of a native call.
    /// </summary>
    public class SdSecureString : SdSecureStringBase
    {
        private SecureString m_value;

        public SdSecureString() : this((string)null) { }

        public SdSecureString(string value)
        {
            m_value = new SecureString();
            if (value != null)
                foreach (char c in value)
                    m_value.AppendChar(c);
        }

        /// <summary>Take over a value detached from another SdSecureString.</summary>
        /// <param name="keep_null_terminator">Unused here: SecureString holds no terminator.</param>
        public SdSecureString(SecureString value, bool keep_null_terminator)
        {
            m_value = value ?? new SecureString();
        }

        /// <summary>A copy of another secret (which keeps its own).</summary>
        public SdSecureString(SdSecureString value)
        {
            m_value = value == null ? new SecureString() : value.m_value.Copy();
        }

        public override int Length
        {
            get { return m_value.Length; }
        }

        /// <summary>Hand the value over to the caller; this object is empty afterwards.</summary>
        public SecureString Detach()
        {
            var value = m_value;
            m_value = new SecureString();
            return value;
        }

        public override string GetStringInsecure()
        {
            IntPtr p = Marshal.SecureStringToGlobalAllocUnicode(m_value);
            try { return Marshal.PtrToStringUni(p); }
            finally { Marshal.ZeroFreeGlobalAllocUnicode(p); }
        }

        /// <summary>A zero-terminated copy for a native call; disposing wipes and frees it.</summary>
        public override IUnmanagedMemoryBlock GetAnsiStrForPInvoke()
        {
            return new HGlobalMemoryBlock(Marshal.SecureStringToGlobalAllocAnsi(m_value), m_value.Length + 1);
        }

        public override IUnmanagedMemoryBlock GetUnicodeStrForPInvoke()
        {
            return new HGlobalMemoryBlock(Marshal.SecureStringToGlobalAllocUnicode(m_value), 2 * (m_value.Length + 1));
        }

        public override ISecureString Clone()
        {
            return new SdSecureString(m_value.Copy(), false);
        }

        public override void Dispose()
        {
            m_value.Dispose();
        }
    }
}
