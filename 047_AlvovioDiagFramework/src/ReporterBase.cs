using System;
using System.Linq;
using Alvovio.Help;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;





namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Base class of all reporters classes.
    /// </summary>
    public abstract class ReporterBase : ScriptCmd, Alvovio.Help.AutoFix.IReporter
    {        
        /// <summary>
        /// Gets the title of the report.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Gets the category of the report.
        /// </summary>
        public abstract CategoryType Category { get; }

        /// <summary>
        /// Gets the short name of the report.
        /// </summary>
        public abstract string ShortName { get; }

        /// <summary>
        /// Performs initialization in the derived classes.
        /// </summary>
        /// <returns>The status.</returns>
        protected abstract SdCmdTbl.Status Init();

        /// <summary>
        /// Gets and sets the parent sequence id of the report.
        /// Used by to establish a single parent child relationship in a DOC output.
        /// </summary>
        public virtual int ReportSequenceId { get; set; }

        /// <summary>
        /// Gets whether the name of the script is required or not.
        /// </summary>
        protected virtual bool NameRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the report can be updated or not.
        /// </summary>
        protected internal virtual bool CanBeUpdated
        {
            get { return false; }
        }

        public string RptSource { get; set; }

        /// <summary>
        /// Gets the decorated source of the object.
        /// </summary>
        protected internal ObjectName DecoratedSource
        {
            get
            {

                // With AddNameToSource set, the script name is added to the source so sibling
                // reporters sharing one source stay distinct.
                if (AddNameToSource == false)
                {
                    return Source;
                }
                else
                {
                    return new ObjectName(Source.Name, Name);
                }
            }
        }

        /// <summary>
        /// Gets and sets the status of the object.
        /// </summary>
        public SdRptTbl.StatusType Status { get; set; }


        /// <summary>
        /// Initializes regular reporters instance.
        /// </summary>
        public ReporterBase()
        {
            // New reporters start as Pass; derived classes downgrade the status while they run.
            Status = SdRptTbl.StatusType.Pass;
            ScriptCmdType = ScriptType.Report;
        }

        /// <summary>
        /// Executes the report.
        /// </summary>
        protected override object OnExecute()
        {
            // Ignore if object name (id) is required but not present.
            if (NameRequired && string.IsNullOrEmpty(Name))
            {
                Done(SdCmdTbl.Status.IllegalArgument);
                return null;
            }

            try
            {
                // The database handle is stored on this instance for Init and the derived run to
                // use, and is disposed when the report finishes, including on failure.
                using (this.Db = ScGlobal.Sdb.OpenDb())
                {
                    // If init is sucessfull, execute report.
                    var initStatus = Init();
                    if (initStatus == SdCmdTbl.Status.RanOk)
                    {
                        // Runs the derived report only when Init succeeds; otherwise Done gets
                        // Init's status (CantRun: a script item is missing, the report is NA).
                        var ret = base.OnExecute();

                        // Info, Fix and Context results are informational, so only Pass, Fail,
                        // Warning and Error statuses send a ping.
                        if (Status != SdRptTbl.StatusType.Info && Status != SdRptTbl.StatusType.Fix && Status != SdRptTbl.StatusType.Context)
                        {
                            RptStatus.SendPing(Status, ShortName, DecoratedSource.Name);
                        }

                        // A status forced on the command line replaces the computed one after the
                        // ping, so the ping still carries the real result.
                        if (ScGlobal.CmdLine.AllStatusType != SdRptTbl.StatusType.None)
                        {
                            Status = ScGlobal.CmdLine.AllStatusType;
                        }

                        return ret;
                    }
                    else
                    {
                        // Done is skipped if the command already ran, so an existing status is not
                        // overwritten; any failure from Done is swallowed.
                        if (!HasRun)
                        {
                            try
                            {
                                Done(initStatus);
                            }
                            catch (Exception)
                            {  
                            }
                        }
                    }
                }
            }
                // This is required to handle ScriptEngine.Cancel RunWorkerAsync execution. Otherwise the exception is handled at App.xaml.cs.
            catch (OperationCanceledException)
            {
                // Cancellation must reach the script engine; every other exception is dropped so
                // the remaining statements still run.
                throw;
            }
            catch (Exception)
            {
                Status = SdRptTbl.StatusType.Error;
            } // Not rethrown. Regenerate will not run for the ongoing script if we rethrow for now.

            return null;
        }
        protected bool DidCollectorsRunOk()
        {
            try
            {
                // Any collector that did not finish with Success counts as a failure, and a lookup
                // error is treated the same way.
                if (GetScriptRoot().Collectors.Any(c => c.CmdStatus != SdCmdTbl.Status.Success))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    } // end of class

    // end of namespace
}
