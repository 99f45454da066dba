/*
 * Loads one product script resource and runs it, after checking the database for earlier runs of
 * the same resource. IsDuplicateScriptFile looks for rows already marked HasRun with the same file
 * name and resource name, first across all products and then for this product alone. Run skips
 * loading when this product already ran the resource. Otherwise it loads the script, registers its
 * reporters in the report sequence, stamps the scan guid and runs it with the cross-product
 * duplicate flag. Both paths then mark the resource row HasRun.
 */
using System;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.ComponentModel;

namespace Alvovio.Diag.Framework
{
    using Reports;

    public class SeScriptFile : ScriptFileLoader
    {
        private string _ProductShortName;
        private ReportSequence _reportSequence;

        /// <summary>
        /// The product short name is passed on to Script.Run.
        /// </summary>
        internal SeScriptFile(SdProdScriptFile sdProdScriptFile, string productShortName) : base(sdProdScriptFile) { _ProductShortName = productShortName; }
        internal SeScriptFile(SdProdScriptFile sdProdScriptFile, string productShortName, ReportSequence reportSeq) : base(sdProdScriptFile) { _ProductShortName = productShortName; _reportSequence = reportSeq; }

        private bool IsDuplicateScriptFile(out bool dup_within_file)
        {
            using (var db = ScGlobal.Sdb.OpenDb())
            {
                Sql<SdProdScriptFileTbl> sql = new Sql<SdProdScriptFileTbl>(db);
                // Only the file name is compared, so the same resource file loaded from different
                // directories still matches.
                sql.Where.And<string>(SdProdScriptFileTbl.ResourceFile, SqlWhere.Operator.Equal, System.IO.Path.GetFileName(SdProdScriptFile.ResourceFile));
                sql.Where.And<string>(SdProdScriptFileTbl.ResourceName, SqlWhere.Operator.Equal, SdProdScriptFile.ResourceName);
                // Only rows already marked HasRun count.
                sql.Where.And<int>(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SdProdScanTbl.StatusType.HasRun);

                // A match from any product sets dup_file, which is passed to Script.Run rather
                // than stopping the run.
                bool dup_file = sql.RowCount() > 0;
                dup_within_file = false;

                if (dup_file)
                {
                    sql = new Sql<SdProdScriptFileTbl>(db);
                    // The second query adds this product's row id, so dup_within_file is true only
                    // when this same product has already run the resource.
                    sql.Where.And<long>(SdProdScriptFileTbl.ProdRowIdFK, SqlWhere.Operator.Equal, SdProdScriptFile.ProdRowId);
                    sql.Where.And<string>(SdProdScriptFileTbl.ResourceFile, SqlWhere.Operator.Equal, System.IO.Path.GetFileName(SdProdScriptFile.ResourceFile));
                    sql.Where.And<string>(SdProdScriptFileTbl.ResourceName, SqlWhere.Operator.Equal, SdProdScriptFile.ResourceName);
                    sql.Where.And<int>(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SdProdScanTbl.StatusType.HasRun);

                    dup_within_file = sql.RowCount() > 0;
                }

                return dup_file;
            }
        }

        internal void Run(BackgroundWorker worker, string scanGuid)
        {
            Script script = null;
            bool dup_within_file;

            bool dup_file = IsDuplicateScriptFile(out dup_within_file);

            // A repeat for the same product is logged, and the script is neither loaded nor run
            // again.
            if (dup_within_file)
            {
                WriteLogEntry(SdCmdLogTbl.EntryType.ScopeDuplicateScriptResource, "Resource Name: " + GetResourceName() + Environment.NewLine + 
                              "Resource: " + SdProdScriptFile.ResourceName  + Environment.NewLine + "File: " + System.IO.Path.GetFileName(SdProdScriptFile.ResourceFile));
            }
            else
            {
                WriteLogEntry(SdCmdLogTbl.EntryType.ScopeRunningScriptResource, "Resource Name: " + GetResourceName() + Environment.NewLine + 
                              "Resource: " + SdProdScriptFile.ResourceName + Environment.NewLine + "File: " +  System.IO.Path.GetFileName(SdProdScriptFile.ResourceFile));

                // all exceptions here are outside of any scripts and therefore any failures here should be treated severely
                try
                {
                    // Load failures other than cancellation land in the catch below, which logs
                    // and pings them, and control still reaches the status update at the end.
                    script = LoadScript<Script>(SdProdScriptFile.ResourceFile, SdProdScriptFile.ResourceName, scanGuid, SdProdScriptFile.ResourceName);

                    if (script.Reporters.Count > 0)
                    {
                        foreach (var report in script.Reporters)
                        {
                            // Each reporter is registered with the product, its report sequence id
                            // and its type's full name.
                            _reportSequence.SequenceList.Add(new Diag.Reports.Products(SdProdScriptFile.ForProduct, report.ReportSequenceId, report.GetType().FullName));
                        }
                    }

                    if (script != null && script.CanRun)
                    {
                        try
                        {
                            var scripts = script.GetScriptRoot();
                            // The scan guid is stored on the script root when one is found;
                            // failures are ignored and the run continues.
                            scripts.ScanGuid = scanGuid;
                        }
                        catch (Exception) { }

                        if (script.AddReports.Count > 0)
                            AddReports(script, scanGuid, System.IO.Path.GetFileName(SdProdScriptFile.ResourceFile));

                        // dup_file tells the script whether any product, this one included,
                        // already ran this resource.
                        script.Run(worker, SdProdScriptFile.ResourceName, _ProductShortName, SdProdScriptFile.ForProduct, scanGuid, dup_file);
                    }
                    else if (script != null)
                        WriteLogEntry(SdCmdLogTbl.EntryType.ScopeScriptCanRunFalse, "CanRun=false");
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception e2) 
                {
                    WriteLogEntry(SdCmdLogTbl.EntryType.ScopeScriptException, e2.ToString());
                    ScanCmdError.SendPing(SdCmdTbl.Status.UnhandledFailure, scanGuid, "Load_Xaml_Exception",
                                          System.IO.Path.GetFileName(SdProdScriptFile.ResourceName), e2);
                }
                // The finished entry is written whether the script ran, was skipped by CanRun or
                // failed to load.
                WriteLogEntry(SdCmdLogTbl.EntryType.ScopeRunningScriptResourceFinished, GetLoggingName());
            }

            using (var db_update_status = ScGlobal.Sdb.OpenDb())
            {
                // Reached after both the duplicate and the normal path; a rethrown cancellation
                // skips it.
                SdProdScriptFile.UpdateStatus(db_update_status, SdProdScanTbl.StatusType.HasRun);
            }
        }
    }
}
