using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// A secret (password) kept out of plain managed strings; the Windows implementation is
    /// Alvovio.Diag.Framework.WinApi.SdSecureString.
    /// </summary>
    public abstract class SdSecureStringBase : ISecureString
    {
        public abstract int Length { get; }

        public bool IsEmpty
        {
            get { return Length == 0; }
        }

        public static bool IsNullOrEmpty(SdSecureStringBase value)
        {
            return value == null || value.Length == 0;
        }

        public abstract string GetStringInsecure();
        public abstract IUnmanagedMemoryBlock GetAnsiStrForPInvoke();
        public abstract IUnmanagedMemoryBlock GetUnicodeStrForPInvoke();
        public abstract ISecureString Clone();
        public abstract void Dispose();
    }
}
