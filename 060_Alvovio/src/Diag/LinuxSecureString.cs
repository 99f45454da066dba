/*
 * ISecureString backed by a plain managed string, so Dispose has nothing to release and Clone
 * simply wraps the same value in a new instance.
 */
namespace Alvovio.Diag
{
    using System;
    using System.Security;
    using Alvovio.Diag.Framework;

	public class LinuxSecureString : ISecureString
	{
        private readonly string _SecureString;

        public LinuxSecureString(string str)
        {
            _SecureString = str;
        }
   
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the string exactly as it was given to the constructor, which may be null.
        /// </summary>
        public string GetStringInsecure()
        {
            return _SecureString;
        }

        public IUnmanagedMemoryBlock GetAnsiStrForPInvoke()
        {
            throw new NotImplementedException();
        }

        public IUnmanagedMemoryBlock GetUnicodeStrForPInvoke()
        {
            throw new NotImplementedException();
        }

        public ISecureString Clone()
        {
            return new LinuxSecureString(_SecureString);
        }
	}
}
