/*
 * Reads every entry of one section of an INI file into a string array through the Win32
 * GetPrivateProfileSection call and an unmanaged buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Os
{
    public class IniReader
    {
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileSection", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetPrivateProfileSection([In, MarshalAs(UnmanagedType.LPStr)] string strSectionName, [In] IntPtr pReturnedString, [In] uint nSize, [In, MarshalAs(UnmanagedType.LPStr)] string strFileName);

        public static string[] GetAllKeysInIniFileSection(string strSectionName, string strIniFileName)
        {
            IntPtr pReturnedString;

            // The same 32767 is passed as the buffer size, so the call writes no more than was
            // allocated.
            pReturnedString = Marshal.AllocHGlobal(32767);
            string[] lines = new string[0];
            uint x;

            x = GetPrivateProfileSection(strSectionName, pReturnedString, 32767, strIniFileName);

            // The pointer is read as a 64-bit value, so this walk works in 32-bit and 64-bit
            // processes.
            long ptr = pReturnedString.ToInt64();
            // x is the count of characters copied, without the final terminator; each entry ends
            // in a NUL, so the loop walks entries until that count is used up.
            long endPtr = ptr + x;

            while (ptr < endPtr)
            {
                int Counter = lines.Length;
                // The array grows by one slot per entry, so it ends with exactly as many elements
                // as entries read.
                Array.Resize<string>(ref lines, Counter + 1);
                string line = Marshal.PtrToStringAnsi(new IntPtr(ptr));
                lines[Counter] = line;
                // Steps past the string and its NUL: for "a=1", ptr moves by 4.
                ptr += line.Length + 1;
            }

            Marshal.FreeHGlobal(pReturnedString);
            pReturnedString = IntPtr.Zero;

            return lines;
        }


    }
}
