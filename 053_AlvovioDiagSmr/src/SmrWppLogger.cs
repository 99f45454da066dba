using System.Collections.Generic;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.WinApi.EventTracing;
using System.IO;
using Alvovio.Diag;
using Alvovio.Diag.Os;
using Alvovio.Help;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// <para>Provides SMR specific options for the binary file trace logging facility, started / stopped from the smr linked dll</para>
    /// </summary>
    public class SmrWppLogger : Alvovio.Diag.Os.WppLogger
    {
        /// <summary>
        /// <para>Recommended product short name, SMR for Sonar Management Runtime.</para>
        /// </summary>
        public override string ProductShortName { get { return "SMR"; } }
        /// <summary>
        /// Provides the session name (spec'd by the uninstall team + the smr dll) to the sym diag wpp logger
        /// </summary>
        public override string SessionId { get { return "BrileRoSmrWpp"; } }

        /// <summary>
        /// Provides a directory that can be dedicated to the storage of smr output logs
        /// </summary>
        public override string OutputDirectory
        {
            get
            {
                //  App.MyPrivateDocsDir is no good because we don't "use" com (which initializes it)
                string docs_dir = Path.GetDirectoryName(App.Current.PrivateTempDir);
                // The folder sits beside the private temp directory, not inside it.
                string output_dir = Path.Combine(docs_dir, "symdiag_etl");
                // This is repeated on every read. CreateDirectory does nothing when the folder
                // already exists.
                Directory.CreateDirectory(output_dir);
                return output_dir;
            }
        }

        /// <summary>
        /// <para>Provides a list of the providers that should be turned on automatically for sm.dll</para>
        /// </summary>
        public override System.Collections.Generic.List<Alvovio.Diag.Os.Provider> ProviderList
        {
            get
            {
                // Each read builds a new list with the single provider.
                return new List<Alvovio.Diag.Os.Provider>() { new Alvovio.Diag.Os.Provider("BE4171F1-8285-41B8-A4AB-7D6E73BD8712") };
            }
        }

        /// <summary>
        /// Passes through the op/session info and essentially copies the base constructor behavior - DO NOT change max_size_mb without an across the board review of the implications!
        /// </summary>
        /// <param name="op"></param>
        public SmrWppLogger(string op)
        {
            // The name prefix must stay in step with the "SmrTrace_*.etl" pattern in Collect, or
            // the traces are not picked up.
            this.base_filename = "SmrTrace_" + op + "_";
            this.max_size_mb = 100;
            this.LogTraceLevel = TraceLevel.Verbose;
        }

        /// <summary>
        /// Sets up rules for collecting the logs for later retrieval after a logging run
        /// </summary>
        /// <param name="isProgressDisplayed"></param>
        public void Collect(bool isProgressDisplayed)
        {
            if (isProgressDisplayed)
            {
                App.Current.ProgressSubItem.Reset(ProgressModeType.Indeterminate, new LtStringEx("CollectingDebugLogs_LT"), null,1);
            }
            ScBinaryFiles bWppLogs = new Alvovio.Diag.Os.ScBinaryFiles();
            // The matched trace files are removed once collected.
            ScBinaryFile wpp_log_file = new ScBinaryFile()
            {
                Path = Path.Combine(OutputDirectory, "SmrTrace_*.etl"),
                SystemView = SystemView.User,
                DeleteAfterCollecting = true
            };
            // The file item and the view are linked only by this shared group name, so both must
            // change together.
            wpp_log_file.Groups.Add("WppLogs");

            ViewBinaryFileList wpp_logs_vf = new ViewBinaryFileList()
            {
                Path = @"\\WppLogs_LT"
            };
            wpp_logs_vf.Groups.Add("WppLogs");

            bWppLogs.Items.Add(wpp_log_file);
            bWppLogs.Views.Add(wpp_logs_vf);

            // The serial number gives each collection its own command name.
            bWppLogs.DirectCmd(new ObjectName(), "SmrWpp" + ThreatScan.SerialNum());
        }
    }
}
