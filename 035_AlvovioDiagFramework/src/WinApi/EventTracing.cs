using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// Event Tracing for Windows (ETW) sessions: the product WPP logging writes its providers into a
    /// trace file through these calls.
    /// </summary>
    public static class EventTracing
    {
        /// <summary>ETW trace levels (TRACE_LEVEL_*).</summary>
        public enum TraceLevel : byte
        {
            NONE = 0,
            CRITICAL = 1,
            ERROR = 2,
            WARNING = 3,
            INFORMATION = 4,
            VERBOSE = 5,
            Information = INFORMATION,
            Verbose = VERBOSE,
            TRACE_LEVEL_INFORMATION = INFORMATION,
        }

        /// <summary>EVENT_TRACE_FILE_MODE_* flags.</summary>
        [Flags]
        public enum LoggingMode : uint
        {
            NEWFILE = 0x00000008,
        }

        /// <summary>EVENT_TRACE_CONTROL_* codes.</summary>
        public enum TraceControl : uint
        {
            QUERY = 0,
            STOP = 1,
        }

        /// <summary>EVENT_TRACE_PROPERTIES without the names that follow it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct EVENT_TRACE_PROPERTIES
        {
            // WNODE_HEADER
            public uint WnodeBufferSize;
            public uint ProviderId;
            public ulong HistoricalContext;
            public long TimeStamp;
            public Guid Guid;
            public uint ClientContext;
            public uint WnodeFlags;

            public uint BufferSize;
            public uint MinimumBuffers;
            public uint MaximumBuffers;
            public uint MaximumFileSize;
            public LoggingMode LogFileMode;
            public uint FlushTimer;
            public uint EnableFlags;
            public int AgeLimit;
            public uint NumberOfBuffers;
            public uint FreeBuffers;
            public uint EventsLost;
            public uint BuffersWritten;
            public uint LogBuffersLost;
            public uint RealTimeBuffersLost;
            public IntPtr LoggerThreadId;
            public uint LogFileNameOffset;
            public uint LoggerNameOffset;
        }

        public class PropertiesHeader
        {
            public EVENT_TRACE_PROPERTIES t;
        }

        /// <summary>The session properties and names, laid out in native memory for each call.</summary>
        public sealed class Properties : IDisposable
        {
            private const int NameChars = 1024;
            private IntPtr m_buffer;

            public Properties()
            {
                Header = new PropertiesHeader();
            }

            public PropertiesHeader Header { get; private set; }
            public string LogFileName { get; set; }
            public string LoggerName { get; set; }

            internal IntPtr ToNative()
            {
                int size = Marshal.SizeOf(typeof(EVENT_TRACE_PROPERTIES));
                int total = size + 2 * NameChars * 2;
                if (m_buffer == IntPtr.Zero)
                    m_buffer = Marshal.AllocHGlobal(total);
                for (int i = 0; i < total; i++)
                    Marshal.WriteByte(m_buffer, i, 0);

                EVENT_TRACE_PROPERTIES t = Header.t;
                t.WnodeBufferSize = (uint)total;
                t.WnodeFlags = WNODE_FLAG_TRACED_GUID;
                t.ClientContext = 1; // query performance counter clock
                t.LoggerNameOffset = (uint)size;
                t.LogFileNameOffset = (uint)(size + NameChars * 2);
                Marshal.StructureToPtr(t, m_buffer, false);
                WriteName(LoggerName, size);
                WriteName(LogFileName, size + NameChars * 2);
                return m_buffer;
            }

            private void WriteName(string name, int offset)
            {
                if (string.IsNullOrEmpty(name))
                    return;
                char[] chars = name.ToCharArray(0, Math.Min(name.Length, NameChars - 1));
                Marshal.Copy(chars, 0, new IntPtr(m_buffer.ToInt64() + offset), chars.Length);
            }

            public void Dispose()
            {
                if (m_buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(m_buffer);
                m_buffer = IntPtr.Zero;
            }
        }

        public static WinError StartTrace(ref ulong session_handle, string session_name, Properties properties)
        {
            return (WinError)_StartTrace(out session_handle, session_name, properties.ToNative());
        }

        public static WinError EnableTrace(Guid provider, ulong session_handle, TraceLevel level)
        {
            return (WinError)_EnableTrace(1, 0, (uint)level, ref provider, session_handle);
        }

        public static WinError DisableTrace(Guid provider, ulong session_handle)
        {
            return (WinError)_EnableTrace(0, 0, 0, ref provider, session_handle);
        }

        public static WinError ControlTrace(ulong session_handle, Properties properties, TraceControl control)
        {
            return (WinError)_ControlTrace(session_handle, null, properties.ToNative(), (uint)control);
        }

        public static WinError ControlTrace(string session_name, Properties properties, TraceControl control)
        {
            return (WinError)_ControlTrace(0, session_name, properties.ToNative(), (uint)control);
        }

        /// <summary>Throw a Win32Exception for any result other than success.</summary>
        public static void ThrowIfNotSuccess(this WinError error)
        {
            if (error != WinError.ERROR_SUCCESS)
                throw new Win32Exception((int)error);
        }

        private const uint WNODE_FLAG_TRACED_GUID = 0x00020000;

        [DllImport("advapi32.dll", EntryPoint = "StartTraceW", CharSet = CharSet.Unicode)]
        private static extern uint _StartTrace(out ulong session_handle, string session_name, IntPtr properties);

        [DllImport("advapi32.dll", EntryPoint = "ControlTraceW", CharSet = CharSet.Unicode)]
        private static extern uint _ControlTrace(ulong session_handle, string session_name, IntPtr properties, uint control);

        [DllImport("advapi32.dll", EntryPoint = "EnableTrace")]
        private static extern uint _EnableTrace(uint enable, uint enable_flag, uint enable_level, ref Guid control_guid, ulong session_handle);
    }
}
