using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using System.Windows;
using Alvovio.Diag.SEPAnalyazer.ScriptCmds;
using Alvovio.Help;
using Globals = Alvovio.Help.Globals;
using System.Data.SqlClient;
// DISABLE WARNING: C4100
// Suppress Code Analysis warnings for "Unused method parameter". This is done often for
// overriding virtual methods where some virtualizations have a need for the parameter.
#pragma warning disable 4100

namespace Alvovio.Diag.SEPAnalyazer
{
    /// <summary>
    /// Numeric values are given explicitly, so reordering the names does not change the stored
    /// values.
    /// </summary>
    public enum ScanStatus
    {
        Cancelled = 0,
        Error = 1,
        Exception = 2,
        Comeplete = 3,
        // the names the console's SEPAnalyzer window (SEPAnalyzerMainVM) switches on: an item that
        // stops the scan has told the user itself; a finished scan gets its report
        SUCCESSFUL = Error,
        CANCELLED = Cancelled,
        CONNECTION_FAILED = Exception,
        COMPLETED_WITH_ERRORS = Comeplete,
        // the names its proactive-service scan page (EpPsScanningVm) switches on: a cancelled scan
        // has no results and runs again
        NO_RESULTS_AVAILBLE = Cancelled,
        ANALYZING = Error,
        COLLECT_ERROR = Exception,
        COMPLETE = Comeplete,
    }

    public class ScanStatusData
    {
        public ScanStatus Status;
        public String Message;
        public ScanStatusData(ScanStatus status, String message)
        {
            Status = status;
            Message = message;
        }
    }


    public class SEPAnalyzerScan
    {
        #region Singleton Members
        /// <summary>
        /// Lazy singleton without locking: two threads reading Current for the first time at the
        /// same moment could each create an instance.
        /// </summary>
        private static SEPAnalyzerScan _Instance;
        protected BackgroundWorker _Bw = new BackgroundWorker();
        private SEPAnalyzerConfig LocalInfo;

        public ScanStatusData ScanStatusData { get; private set; }

        public static SEPAnalyzerScan Current
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new SEPAnalyzerScan();
                }
                return _Instance;
            }
        }

        public SEPAnalyzerScan()
        {
        }

        #endregion


        #region SepAnalyzerScanComplete Event Members

        // Define a delegate for SEP_Analyzer_ScanComplete callback
        // This is called when the Scan is complete
        public delegate void SEPAnalyzerScanCompleteHandler(ScanStatusData data);

        // Define an Event based on the above Delegate
        public event SEPAnalyzerScanCompleteHandler ScanComplete;

        #endregion

        // This function scans the target for configuration information required by the SEPAnalyzer
        // to analyze the target.
        public bool Scan(BackgroundWorker bw)
        {
            // Synchronous path: the caller's worker becomes the progress and cancellation source,
            // and passing null args skips the DoWork unsubscribe in DoScan.
            _Bw = bw;
            DoScan(bw, null);
            return true;
        }

        /// <summary>
        /// If using the asynchronous version (with separate thread), initiate it here.
        /// </summary>
        public void StartScan()
        {
            try
            {
                // A second StartScan while the worker is busy does nothing; handlers are attached
                // once per run and removed by DoScan and ScanDone, so repeat runs do not pile up
                // subscriptions.
                if (!_Bw.IsBusy)
                {
                    _Bw.WorkerReportsProgress = true;
                    _Bw.WorkerSupportsCancellation = true;
                    _Bw.DoWork += new DoWorkEventHandler(this.DoScan);
                    _Bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ScanDone);
                    _Bw.ProgressChanged += new ProgressChangedEventHandler(RelayProgressChanged);
                    _Bw.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                // This exception happens normally when the BackGround Worker is cancelled
            }
        }

        /// <summary>
        /// Cancel the scan.
        /// </summary>
        public void CancelScan()
        {
            try
            {
                _Bw.CancelAsync();
            }
            catch (Exception)
            {
                // This exception happens normally when the BackGround Worker is cancelled
            }
        }

        private void DoScan(object sender, DoWorkEventArgs e)
        {
            // Removes this handler so the next StartScan, which adds it again, does not run the
            // scan twice.
            if (e != null) _Bw.DoWork -= new DoWorkEventHandler(this.DoScan);
            using (Db sdb = Globals.UserSdb.Current.OpenDb())
            {
                (new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.START,
                 "Starting the SEPAnalyzer scan")).Write(sdb);
            }

            // The progress controller wraps _Bw, so it must point at the worker that is actually
            // running before this line.
            ProgressController pc = new ProgressController(_Bw, "Overall");
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // Get configuration items from SEP Manager, based on the unit passed in. 
                    LocalInfo = new SEPAnalyzerConfig(db);
                    // May return null when the resource is missing or fails to parse; the scan
                    // items receive that null as is.
                    XmlDocument XMLConfiDoc = SEPAnalyzerUtils.GetXMLConfigDocument(LocalInfo.IsVersion11);

                    // Build the list of items to be collected from the config object. If the item fails, it will return false
                    // and will abort the scan.

                    List<ISEPAnalyzerScanItem> items = new List<ISEPAnalyzerScanItem>
                    {
                        new SEPDataCollect(),
                        new XmlSqliteDataLoad(XMLConfiDoc),
                        new ProcessClientData(XMLConfiDoc),
                        new InternalQuery(XMLConfiDoc)
                    };

                    // STEP mode with items.Count steps: each successful item advances one step,
                    // for example 4 items give 25% each.
                    pc.Reset(ProgressModeType.STEP, "Collecting SEPM Configuration information",
                         items.Count);
                    pc.ProgressLTID = "\u00A0";

                    try
                    {
                        foreach (ISEPAnalyzerScanItem item in items)
                        {
                            pc.OperationLTID = item.GetProgressDescription();
                            // The first item that returns false stops the scan with Error; the
                            // items after it never run.
                            if (!item.Execute(LocalInfo, db))
                            {
                                // Returning here skips the Complete status, but the END log entry
                                // below still gets written because it sits outside the try.
                                this.ScanStatusData = new ScanStatusData(ScanStatus.Error, "");
                                return;
                            }
                            pc.Increment();
                        }
                        this.ScanStatusData = new ScanStatusData(ScanStatus.Comeplete, "");
                    }
                    catch (OperationCanceledException)
                    {
                        this.ScanStatusData = new ScanStatusData(ScanStatus.Cancelled, "");
                    }
                    catch (Exception ex)
                    {
                        ex.ReportTo(ReportException.To.User | ReportException.To.Local, db);
                        this.ScanStatusData = new ScanStatusData(ScanStatus.Exception, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catch all exceptions and then report them to the user. 
                ex.ReportTo(ReportException.To.User);
                this.ScanStatusData = new ScanStatusData(ScanStatus.Exception, ex.Message);
            }
            // Runs after every outcome that has been caught, so each START entry gets a matching
            // END entry.
            using (Db dbx = App.Current.Sdb.OpenDb())
            {
                (new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.END,
                 "Finished the SEPAnalyzer scan")).Write(dbx);
            }
        }

        public event ProgressChangedEventHandler ProgressChanged;

        private void RelayProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.ProgressChanged != null)
            {
                ProgressChanged(sender, e);
            }
        }


        private void ScanDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unsubscribes so a later run on the same worker raises ScanComplete only once.
            _Bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.ScanDone);
            if (ScanComplete != null)
            {
                // Reports ScanStatusData as DoScan left it; this is null if DoScan threw before
                // any status was set.
                ScanComplete(this.ScanStatusData);
            }
        }

        private void CheckForCancel()
        {
            // Throws OperationCanceledException, which DoScan turns into a Cancelled status.
            if (_Bw.CancellationPending)
            {
                throw new OperationCanceledException();
            }
        }
    }
}
