using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Captures the debug strings that processes send with OutputDebugString (the DBWIN_BUFFER
    /// shared section) and writes each as "pid: text" to a log file, from Start until Stop.
    /// </summary>
    public static class OutputDebugStringMonitor
    {
        const uint PAGE_READWRITE = 0x04, FILE_MAP_READ = 0x0004;
        const int BufferSize = 4096;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CreateEvent(IntPtr attributes, bool manualReset, bool initialState, string name);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetEvent(IntPtr handle);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CreateFileMapping(IntPtr file, IntPtr attributes, uint protect, uint sizeHigh, uint sizeLow, string name);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr MapViewOfFile(IntPtr mapping, uint access, uint offsetHigh, uint offsetLow, UIntPtr bytes);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool UnmapViewOfFile(IntPtr view);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        static readonly object _Lock = new object();
        static Thread _Thread;
        static volatile bool _Stop;

        /// <summary>
        /// Raised for each debug string as it is written to the log.
        /// </summary>
        public static event OnOutputDebugStringHandler OnOutputDebugString;

        public static void Start(string logFile)
        {
            lock (_Lock)
            {
                if (_Thread != null)
                    return;
                IntPtr bufferReady = CreateEvent(IntPtr.Zero, false, false, "DBWIN_BUFFER_READY");
                IntPtr dataReady = CreateEvent(IntPtr.Zero, false, false, "DBWIN_DATA_READY");
                IntPtr mapping = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, 0, BufferSize, "DBWIN_BUFFER");
                IntPtr view = mapping == IntPtr.Zero ? IntPtr.Zero : MapViewOfFile(mapping, FILE_MAP_READ, 0, 0, new UIntPtr(BufferSize));
                if (bufferReady == IntPtr.Zero || dataReady == IntPtr.Zero || view == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    Close(bufferReady, dataReady, mapping, view);
                    throw new System.ComponentModel.Win32Exception(error);
                }
                _Stop = false;
                _Thread = new Thread(() => Listen(logFile, bufferReady, dataReady, mapping, view)) { IsBackground = true, Name = "OutputDebugStringMonitor" };
                _Thread.Start();
            }
        }

        public static void Stop()
        {
            Thread thread;
            lock (_Lock)
            {
                thread = _Thread;
                _Thread = null;
                _Stop = true;
            }
            if (thread != null)
                thread.Join();
        }

        static void Listen(string logFile, IntPtr bufferReady, IntPtr dataReady, IntPtr mapping, IntPtr view)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(logFile, true))
                {
                    SetEvent(bufferReady);
                    while (!_Stop)
                    {
                        // wakes every half second to see whether Stop was called
                        if (WaitForSingleObject(dataReady, 500) != 0)
                            continue;
                        // the section holds the sender's process id, then its text (ANSI, null-terminated)
                        int pid = Marshal.ReadInt32(view);
                        string text = Marshal.PtrToStringAnsi(IntPtr.Add(view, sizeof(int))) ?? string.Empty;
                        SetEvent(bufferReady);
                        writer.WriteLine("{0}: {1}", pid, text.TrimEnd('\r', '\n'));
                        writer.Flush();
                        OnOutputDebugStringHandler handler = OnOutputDebugString;
                        if (handler != null)
                            handler(pid, text);
                    }
                }
            }
            finally
            {
                Close(bufferReady, dataReady, mapping, view);
            }
        }

        static void Close(IntPtr bufferReady, IntPtr dataReady, IntPtr mapping, IntPtr view)
        {
            if (view != IntPtr.Zero) UnmapViewOfFile(view);
            if (mapping != IntPtr.Zero) CloseHandle(mapping);
            if (dataReady != IntPtr.Zero) CloseHandle(dataReady);
            if (bufferReady != IntPtr.Zero) CloseHandle(bufferReady);
        }
    }
}
