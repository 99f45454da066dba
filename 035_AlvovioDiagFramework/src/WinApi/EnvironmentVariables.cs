/*
 * Expands environment-variable references in a string through the Win32 ExpandEnvironmentStrings
 * call in two passes: one to learn the buffer size and one to fill a buffer of that size. A zero
 * return from either pass raises a Win32Exception.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ComponentModel;

namespace Alvovio.Diag.Framework.WinApi
{
	public class EnvironmentVariables
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int ExpandEnvironmentStrings([MarshalAs(UnmanagedType.LPTStr)]
            string source, [Out]StringBuilder destination, int size);

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public static string ExpandEnvironmentStrings(string source)
		{
			// With a null buffer and size 0, the call returns the characters needed, terminator
			// included.
			int size = ExpandEnvironmentStrings(source, null, 0);
			if (size == 0)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			StringBuilder sb = new StringBuilder(size);
			if( ExpandEnvironmentStrings(source, sb, size) == 0 )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}

			return sb.ToString();
		}
	}
}
