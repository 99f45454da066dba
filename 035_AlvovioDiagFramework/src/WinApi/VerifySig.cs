using System;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>Checks the embedded Authenticode signature of a file (WinVerifyTrust).</summary>
    public static class VerifySig
    {
        public static SigStatusType CheckFile(string path)
        {
            return CheckFile(path, SystemView.Native);
        }

        /// <summary>The signature status; for the native view a 32-bit caller checks the native System32 file.</summary>
        public static SigStatusType CheckFile(string path, SystemView view)
        {
            if (string.IsNullOrEmpty(path))
                return SigStatusType.ErrorDuringCheck;

            var file = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = path };
            IntPtr pfile = Marshal.AllocHGlobal(Marshal.SizeOf(file));
            IntPtr old = IntPtr.Zero;
            bool redirect_off = false;
            try
            {
                Marshal.StructureToPtr(file, pfile, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pfile,
                };
                redirect_off = view != SystemView.Wow64 && Process.IsWow64Process(null) && Wow64DisableWow64FsRedirection(out old);
                uint result = WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);
                switch (result)
                {
                    case 0: return SigStatusType.Valid;
                    case TRUST_E_NOSIGNATURE: return SigStatusType.NotPresent;
                    case TRUST_E_SUBJECT_FORM_UNKNOWN: return SigStatusType.NotSupported;
                    case ERROR_FILE_NOT_FOUND_HRESULT: return SigStatusType.ErrorDuringCheck;
                    default: return SigStatusType.Invalid;
                }
            }
            catch (Exception)
            {
                return SigStatusType.ErrorDuringCheck;
            }
            finally
            {
                if (redirect_off)
                    Wow64RevertWow64FsRedirection(old);
                Marshal.DestroyStructure(pfile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pfile);
            }
        }

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint TRUST_E_NOSIGNATURE = 0x800B0100;
        private const uint TRUST_E_SUBJECT_FORM_UNKNOWN = 0x800B0003;
        private const uint ERROR_FILE_NOT_FOUND_HRESULT = 0x80070002;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref WINTRUST_DATA data);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr old_value);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr old_value);
    }
}
