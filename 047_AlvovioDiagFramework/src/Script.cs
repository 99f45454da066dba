using System;
using System.IO;
using System.Xaml;
using System.ComponentModel;


using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Database;



namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Contains collectors and reports.
    /// </summary>
    public class ScriptRoot : CmdNode
    {
        private NodeCollection<Collector> _Collectors;
        private NodeCollection<AddReport> _AddReports;
        private NodeCollection<Reporter> _RptTestSectionReporters;
        private NodeCollection<ReporterBase> _Reporters;
        private NodeCollection<DataFormatter> _DataFormatters;

        /// <summary>
        /// The script item lookup is keyed by string and is shared by reference through
        /// GetScriptItemList.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, ScriptItem> _ScriptItemList = new System.Collections.Generic.Dictionary<string, ScriptItem>();

        public string ShortName { get; internal set; }
        public string ForProduct { get; internal set; }

        public string ScanGuid { get; set; }
        internal bool IsDcAutoError { get; set; }

        private System.Collections.Generic.Dictionary<string, object> _Resources;
        public System.Collections.Generic.Dictionary<string, object> Resources
        {
            get { return _Resources; }

            set
            {
                // Do not set to null.
                if (value != null)
                {
                    _Resources = value;
                }
            }
        }
        public NodeCollection<Collector> Collectors
        {
            get { return _Collectors; }
        }

        public NodeCollection<AddReport> AddReports
        {
            get { return _AddReports; }
        }

        public NodeCollection<Reporter> RptTestSectionReporters
        {
            get { return _RptTestSectionReporters; }
        }

        public NodeCollection<ReporterBase> Reporters
        {
            get { return _Reporters; }
        }

        public NodeCollection<DataFormatter> DataFormatters
        {
            get { return _DataFormatters; }
        }
       

        /// <summary>
        /// Initializes an instance of ScriptRoot class.
        /// </summary>
        public ScriptRoot()
        {
            IsDcAutoError = false;
            ScanGuid = string.Empty;
            _Collectors = new NodeCollection<Collector>(this);
            _Reporters = new NodeCollection<ReporterBase>(this);
            _DataFormatters = new NodeCollection<DataFormatter>(this);
            _AddReports = new NodeCollection<AddReport>(this);
            _RptTestSectionReporters = new NodeCollection<Reporter>(this);
            _Resources = new System.Collections.Generic.Dictionary<string, object>();
        }

        /// <summary>
        /// Gets the script items list.
        /// </summary>
        /// <returns>The list of script items.</returns>
        public System.Collections.Generic.Dictionary<string, ScriptItem> GetScriptItemList()
        {
            return _ScriptItemList;
        }

        /// <summary>
        /// Gets the script resources list.
        /// </summary>
        /// <returns>The list of script resources.</returns>
        public System.Collections.Generic.Dictionary<string, object> GetResources()
        {
            return _Resources;
        }
    }

    /// <summary>
    /// Extends script root with actions to run the script.
    /// </summary>
    public class Script : ScriptRoot
    {
        private bool IsDeleteMode;

        public Script()
        {
        }

        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="worker">The worker.</param>
        public void Run(BackgroundWorker worker, string resourceName, string shortName, string forProduct, string scanGuid, bool run_if_reports_only)
        {
            Source = new ObjectName(resourceName);
            ShortName = shortName;
            ForProduct = forProduct;
            ScanGuid = scanGuid;

            // only run script if there is a reporter OR run_if_reports_only is false
            if ( (Reporters.Count > 0) || (run_if_reports_only == false) )
            {
                // Order matters: collectors produce the data, formatters shape it, and reporters
                // read it.
                RunCollectors(worker);

                // Formatters are skipped after a collector auto-error, but reporters still run so
                // the failure can be reported.
                if (IsDcAutoError == false)
                {
                    RunDataFormatters(worker);
                }

                RunReporters(worker);
            }
        }

        public void DeleteFromDb(BackgroundWorker worker, string resourceName, string shortName, string forProduct, string scanGuid)
        {
            Source = new ObjectName(resourceName);
            ShortName = shortName;
            ForProduct = forProduct;
            ScanGuid = scanGuid;

            // The flag stays set on this instance, so every later run of the same object only
            // deletes.
            IsDeleteMode = true;

            RunCollectors(worker);

            if (IsDcAutoError == false)
            {
                RunDataFormatters(worker);
            }

            RunReporters(worker);

           
        }

        /// <summary>
        /// Runs a type of the statements at the root from the script.
        /// </summary>
        /// <param name="worker">The worker. Can be passed null.</param>
        /// <param name="statements">The type of statements to run.</param>
        private void RunStatements<T>(BackgroundWorker worker, NodeCollection<T> statements)
            where T : ScriptCmd
        {

            foreach (T statement in statements)
            {
                ScriptCmd cmd = statement;

                if (worker != null)
                {
                    // Cancellation is checked before each statement, so a cancelled scan stops
                    // between statements.
                    worker.CheckForCancel();
                }

                // Be rugged. Do not let a failure prevent the running of the other statements.
                try
                {
                    // Disk space is checked before every statement; in silent mode low space
                    // throws and ends the whole run.
                    CheckForDiskSpace();

                    // Note BackgroundWorker applies only to Collectors at the moment.
                    cmd.BackgroundWorker = worker;

                    if (IsDeleteMode == false)
                    {
                        cmd.Execute();
                    }
                    else
                    {
                        // Statements marked DoNotDelete keep their rows when the script runs in
                        // delete mode.
                        if (cmd.DoNotDelete == false)
                        {
                            cmd.ExecuteDeleteFromDb();
                        }
                    }
                }
                // This is required to handle ScriptEngine.Cancel RunWorkerAsync execution. Otherwise the exception is handled at App.xaml.cs.
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Check if we have less then 200MB, 100MB, 0MB for Alvovio.Diag.dll-s temp 
        /// folder and notify UI and/or abort Scan accordingly
        /// </summary>
        private void CheckForDiskSpace()
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(ScGlobal.PrivateTempDir);
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

            long freeSpaceInMega = 0;
            DiskSpace lastDiskError = DiskSpace.None;
            foreach (System.IO.DriveInfo d in drives)
            {
                // Only the drive that holds the private temp folder is checked, matched by root
                // name such as "C:\".
                if (d.RootDirectory.Name == dir.Root.Name) //check only Alvovio Diag.dll-s temp folder drive
                {
                    // Bytes are converted to whole MB, so 1,572,864,000 bytes gives 1500 MB;
                    // values of 200 or below raise a warning and values of 100 or below are the
                    // worse case.
                    freeSpaceInMega = d.AvailableFreeSpace/1048576;
                    if (freeSpaceInMega > 100 && freeSpaceInMega <= 200)
                    {
                        lastDiskError = DiskSpace.SpaceLessThan200MB;
                    }
                    else if (freeSpaceInMega <= 100)
                    {
                        lastDiskError = DiskSpace.SpaceLessThan100MB;
                    }

                    if (lastDiskError != DiskSpace.None)
                    {
                        if (ScGlobal.IsSilentMode == false)
                        {
                            // In interactive mode the UI is told and the scan goes on; resetting
                            // the value stops a second notification in this loop.
                            ScriptEngine.Current.OnDiskError(lastDiskError);
                            lastDiskError = DiskSpace.None; //do not raise for the same error as already raise.
                        }
                        else
                        {
                            using (Db sdb = ScGlobal.Sdb.OpenDb())
                            {
                                // The reason is saved before throwing so the cancelled scan can
                                // report why it stopped.
                                DbVar.Set(sdb, "ScanCancelationReason", "Scan aborted due to low disk space");
                            }
                            throw new OperationCanceledException("Scan aborted due to low disk space");
                        }
                    }
                }
            }
        }

        private void RunCollectors(BackgroundWorker worker)
        {
            RunStatements(worker, this.Collectors);
        }

        private void RunDataFormatters(BackgroundWorker worker)
        {
            RunStatements(worker, this.DataFormatters);
        }

        private void RunReporters(BackgroundWorker worker)
        {
            RunStatements(worker, this.Reporters);
        }

        private void RunDataDocs()
        {

        }
    }

    public class WordScript : Script
    {
        private readonly NodeCollection<WordElement> _WordElements;
        public NodeCollection<WordElement> WordElements
        {
            get { return _WordElements; }
        }

        public WordScript()
        {
            // This collection is created without a parent node, unlike the collections in
            // ScriptRoot.
            _WordElements = new NodeCollection<WordElement>();
        }
    }

}
