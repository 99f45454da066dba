/*
 * Reads RCDATA resources out of a native module file by loading it with LoadLibraryEx as a data
 * file, so none of its code runs. Callers Open a file and call GetRCData once for each numeric
 * resource ID. They then Close or Dispose to free the single module handle held in _hMod.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Alvovio.Help
{
    class Win32ResourceLoader : IDisposable
    {
        IntPtr _hMod;

        const uint LOAD_LIBRARY_AS_DATAFILE = 2;
        const int RT_RCDATA = 10;

        #region DLL Import
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LoadLibraryEx(
            string lpFileName,
            IntPtr hFile,
            uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hModule);

        //in kernel32.dll
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr FindResource(
            IntPtr hModule, //moudle whose EXE file contains the resource
            Int32 lpName, //pointer to resource name start as 1
            Int32 lpType); //pointer to resource type

        //in kernel32.dll
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadResource(
            IntPtr hModule, //identifies the module that contains the resource
            IntPtr hResInfo); //resource handle return by FindResource

        //in kernel32.dll
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint SizeofResource(
            IntPtr hModule,
            IntPtr hResInfo);
        #endregion

        public virtual void Dispose()
        {
            Close();
        }

        public bool Open(string dllFile)
        {
            // A file that can't be loaded makes Open return false instead of throwing, and
            // SetLastError keeps the Win32 error for Marshal.GetLastWin32Error.
            _hMod = LoadLibraryEx(dllFile, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (IntPtr.Zero == _hMod)
                return false;
            return true;
        }

        /// <summary>
        /// Resetting _hMod to zero means a second Close or Dispose does nothing.
        /// </summary>
        public void Close()
        {
            if (IntPtr.Zero != _hMod)
            {
                FreeLibrary(_hMod);
                _hMod = IntPtr.Zero;
            }
        }

        public MemoryStream GetRCData(int resourceId)
        {
            // Open must have succeeded first; a zero handle means Open failed or Close has already
            // run.
            if (IntPtr.Zero == _hMod)
                throw new Exception("Handle to module not valid");

            IntPtr result = FindResource(_hMod, resourceId, RT_RCDATA);

            uint nSize = SizeofResource(_hMod, result);

            IntPtr buffer = LoadResource(_hMod, result);

            // The resource bytes are copied into a managed array, so the returned stream stays
            // usable after Close frees the module.
            Byte[] parameters = new Byte[nSize];

            Marshal.Copy(buffer, parameters, 0, (int)nSize);

            MemoryStream st = new MemoryStream(parameters); ;

            return st;
        }




    }
}
