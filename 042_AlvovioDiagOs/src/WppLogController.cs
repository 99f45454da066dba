/*
 * Starts and stops ETW trace sessions for WPP providers, and keeps the started sessions in a
 * static list. StartTrace builds an EtwSession named product|trace id, starts it with a
 * timestamped file name, and adds it to open_sessions only if Start succeeds. StopTrace finds a
 * session again by the same two names, StopPriorTrace stops one by name alone, and
 * CloseAllOpenTraceSessions stops them all. Dispose and the finalizer stop a session and remove it
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
    public class EtwSession : IDisposable
    {
        internal String product { get; private set; }
        internal String script_name { get; private set; }
        public String session_name { get; private set; }
        public String filename { get; private set; }
        /// <summary>
        /// Nonzero only while a started session is active; Stop resets it to 0, so a second Stop
        /// skips the ETW calls.
        /// </summary>
        private UInt64 session_handle;
        private ICollection<Guid> enabled_guids = new List<Guid>();

        private EventTracing.Properties Properties;
        private EventTracing.TraceLevel traceLvel;

        internal EtwSession(String product, String script_name, EventTracing.TraceLevel traceLvl)
        {
            this.product = product;
            this.script_name = script_name;
            // For example, product Diag and script Net1 give Diag|Net1, the same name that
            // StopPriorTrace builds.
            this.session_name = product + "|" + script_name;
            this.traceLvel = traceLvl;
        }

        ~EtwSession()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (session_handle != 0)
                Stop();

            WppLogController.RemoveTrace(this);
        }

        internal void Start(String filename, UInt32 max_filesize_mb, ICollection<Guid> provider_guids)
        {
            Properties = new EventTracing.Properties();
            // NEWFILE mode starts a new file each time MaximumFileSize is reached, which is why
            // the file name carries _%d.
            Properties.Header.t.LogFileMode = EventTracing.LoggingMode.NEWFILE;
            Properties.LogFileName = filename;
            Properties.LoggerName = session_name;
            Properties.Header.t.MaximumFileSize = max_filesize_mb;

            // If this throws, filename stays null, no provider is enabled, and
            // WppLogController.StartTrace does not add the session to open_sessions.
            EventTracing.StartTrace(ref session_handle, session_name, Properties).ThrowIfNotSuccess();
            this.filename = filename;

            // A GUID is recorded only after it is enabled, so Stop disables exactly those; a
            // failure partway leaves the earlier GUIDs enabled on a session that is not in
            // open_sessions.
            foreach (Guid guid in provider_guids)
            {
                EventTracing.EnableTrace(guid, session_handle, traceLvel).ThrowIfNotSuccess();
                enabled_guids.Add(guid);
            }
        }

        public void Stop()
        {
            if (session_handle != 0)
            {
                foreach (Guid id in enabled_guids)
                {
                    EventTracing.DisableTrace(id, session_handle);
                }
                enabled_guids.Clear();

                try
                {
                    EventTracing.ControlTrace(session_handle, Properties, EventTracing.TraceControl.STOP);
                }
                catch (Exception)
                {
                    // Logman might already have stopped the session.
                }
            }

            // Disposes Properties if it is set, and skips a null; a second Stop therefore disposes
            // nothing.
            using (Properties) { }
            Properties = null;
            session_handle = 0;
        }
    }

    public static class WppLogController
    {
        /// <summary>
        /// Shared by all callers; a successful start adds a session, while StopTrace, RemoveTrace
        /// and CloseAllOpenTraceSessions remove them.
        /// </summary>
        private static List<EtwSession> open_sessions = new List<EtwSession>();

        public static void StartTrace(String trace_id, IWppParameters settings, EventTracing.TraceLevel traceLvl)
        {
            EtwSession session = new EtwSession(settings.ProductName, trace_id, traceLvl);

            // A Win32Exception is reported and not rethrown, and any other exception propagates;
            // in both cases the session is never added.
            try
            {
                session.Start(CreateFilename(settings), settings.MaxFilesizeMB, settings.ProviderGuids);
                open_sessions.Add(session);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                App.Current.ExceptionMessage(new ObjectName(),
                    ex, "Error enabling WPP logging.\nCode " + ex.NativeErrorCode + ": ");
            }
        }

        public static void StopTrace(String product_name, String trace_id)
        {
            // Only the first session matching both names is stopped; the break is needed because
            // removing from the list inside foreach would make the next iteration throw.
            foreach (EtwSession session in open_sessions)
            {
                if ((session.product == product_name) &&
                    (session.script_name == trace_id))
                {
                    session.Stop();
                    open_sessions.Remove(session);
                    break;
                }
            }
        }

        public static void StopPriorTrace(String product_name, String trace_id)
        {
            // Built the same way as EtwSession.session_name, so it reaches a session by name even
            // when open_sessions does not hold it; the ControlTrace result is ignored.
            String session_name = product_name + "|" + trace_id;
            using (EventTracing.Properties p = new EventTracing.Properties())
            {
                EventTracing.ControlTrace(session_name, p, EventTracing.TraceControl.STOP);
            }
        }

        internal static void RemoveTrace(EtwSession session)
        {
            open_sessions.Remove(session);
        }

        private static String CreateFilename(IWppParameters settings)
        {
            String filename = Path.Combine(settings.OutputDirectory, settings.BaseFilename);
            // No separator comes before the timestamp: a base name of trace gives
            // traceYYYYMMDD_HHMMSS_%d.etl in OutputDirectory.
            filename += DateTime.Now.ToString("yyyyMMdd_HHmmss");

            //The "_%d" is part of the filename format required by WPP logging.
            return filename + "_%d.etl";
        }

        /// <summary>Stops all open WPP trace sessions.</summary>
        ///
        /// <remarks>This is intended as a safety measure and would commonly
        /// be called in an App class reset method.</remarks>
        public static void CloseAllOpenTraceSessions()
        {
            // Stop, unlike Dispose, leaves the list untouched, so this enumeration does not throw;
            // the list is cleared afterwards.
            foreach (EtwSession session in open_sessions)
            {
                session.Stop();
            }
            open_sessions.Clear();
        }
    }
}
