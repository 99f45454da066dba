/*
 * Collects the Volume Shadow Copy writers and providers into their database tables and registers a
 * grid view for each. ScVSSWriters and ScVSSProviders follow the same flow. Each opens a
 * transaction and, for an administrator, runs a native command with a 90-second timeout, inserts
 * one row per returned item and sets the status. The view is created only when the final status is
 * success, and then the transaction is closed. The two differ in error reporting and in the
 * columns written.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

using Alvovio.Diag.Framework.NativeApi.Cmd.VSSCore;
using System.Collections.Generic;

namespace Alvovio.Diag.Os
{

    /// <summary>
    /// Query VSS Writers and display a list with various information about them
    /// </summary>
    public class ScVSSWriters : Collector
    {
        /// <summary>
        /// Starts at INIT and is set to an error status by any caught exception; success is
        /// assigned afterwards only if it is still INIT.
        /// </summary>
        private SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.INIT;

        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);

            if (Framework.WinApi.OsApi.IsUserAnAdmin())
            {
                try
                {

                    List<VSSWriterDat> vssWriterList = null;
                    try
                    {
                        // The out argument replaces this list; on an exception the list is
                        // discarded, so no partial results are inserted.
                        vssWriterList = new List<VSSWriterDat>();
                        // 90 * 1000 is the timeout in milliseconds, 90 seconds.
                        new Framework.NativeApi.Cmd.GetVSSWriters().Run(out vssWriterList, 90 * 1000);
                    }
                    catch (Exception e)
                    {
                        // The exception is reported and also logged against this collector with
                        // its stack trace; the native-command error status suppresses the view.
                        e.ReportToAlvovio();
                        vssWriterList = null;
                        _CmdStatus = SdCmdTbl.Status.EXEC_NATIVECMD_ERROR;

                        Log(new CmdLogEntry(
                            new ObjectName(this),
                            SdCmdLogTbl.EntryType.ERROR,
                            "Exception Caught: " + e.ToString() + '\n' + e.StackTrace));
                    }

                    if (vssWriterList != null)
                    {
                        foreach (VSSWriterDat vssWriterItem in vssWriterList)
                        {
                            // Each row is inserted separately; a database error on one row is
                            // logged inside WriterToDB and the remaining writers are still
                            // inserted.
                            WriterToDB(Db, vssWriterItem);
                        }
                    }

                    // Per-row insert failures do not change the status, so reaching here with INIT
                    // means the native query succeeded.
                    if (_CmdStatus == SdCmdTbl.Status.INIT)
                    {
                        _CmdStatus = SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;
                    }
                }
                catch (Exception e)
                {
                    // Catches failures outside the native call, such as non-database exceptions
                    // while inserting rows; the view is skipped, but the transaction is still
                    // ended.
                    e.ReportToAlvovio();

                    _CmdStatus = SdCmdTbl.Status.EXEC_NATIVECMD_ERROR;

                    Log(new CmdLogEntry(
                        new ObjectName(this),
                        SdCmdLogTbl.EntryType.ERROR,
                        "Exception Caught: " + e.ToString() + '\n' + e.StackTrace));
                }
            }
            else
            {
                // A non-administrator run is logged as an error yet returns success, so the grid
                // view is still created although nothing was inserted.
                _CmdStatus = SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;

                Log(new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.ERROR,
                    "User Not Logged in as Administrator."));
            }

            if (_CmdStatus == SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS)
            {
                CreateWriterView();
            }

            Sql.TransactionEnd(Db);

            return _CmdStatus;
        }

        private void WriterToDB(Db db, VSSWriterDat vssWriterItem)
        {
            try
            {
                Sql<VSSWritersTbl> sql = new Sql<VSSWritersTbl>(db);

                sql.AddField(VSSWritersTbl.VSSWriterName_LTH, vssWriterItem.WriterName);
                sql.AddField(VSSWritersTbl.VSSWriterId_LTH, vssWriterItem.WriterId);
                sql.AddField(VSSWritersTbl.VSSInstId_LTH, vssWriterItem.InstanceId);
                // Error and state are each stored twice, as integer codes and as localized text
                // from Language.Append; the view shows only the text columns.
                sql.AddField(VSSWritersTbl.VSSWriterErrorI, (int)vssWriterItem.Error);
                sql.AddField(VSSWritersTbl.VSSWriterError_LTHD, Language.Append(vssWriterItem.Error));
                sql.AddField(VSSWritersTbl.VSSWriterStateI, (int)vssWriterItem.State);
                sql.AddField(VSSWritersTbl.VSSWriterState_LTHD, Language.Append(vssWriterItem.State));

                // ON_ERROR makes insert failures surface as DbException, which is caught below and
                // logged.
                sql.Insert(DbException.Throw.ON_ERROR);
            }
            catch (DbException e)
            {
                Log(new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.ERROR,
                    "Exception Caught: " + e.ToString() + '\n' +
                    e.StackTrace));
            }
        }

        private void CreateWriterView()
        {
            // Selects the name, the identifiers and the text forms of error and state, with no
            // ordering or filter.
            Sql WriterSql = new Sql(Db, VSSWritersTbl.ToString());

            WriterSql.AddFields(
                VSSWritersTbl.VSSWriterName_LTH,
                VSSWritersTbl.VSSWriterId_LTH,
                VSSWritersTbl.VSSInstId_LTH,
                VSSWritersTbl.VSSWriterError_LTHD,
                VSSWritersTbl.VSSWriterState_LTHD);

            new ScGridView(WriterSql, new ObjectName(this), "Os_LT\\VSS_LT\\Writers_LT").Write(Db);
        }
    }


    /// <summary>
    /// Query VSS Providers and display a list with various information about them
    /// </summary>
    public class ScVSSProviders : Collector
    {
        private SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.INIT;

        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);

            if (Framework.WinApi.OsApi.IsUserAnAdmin())
            {
                try
                {
                    List<VSSProviderDat> vssProviderList = null;
                    try
                    {
                        vssProviderList = new List<VSSProviderDat>();
                        new Framework.NativeApi.Cmd.GetVSSProviders().Run(out vssProviderList, 90 * 1000);
                    }
                    catch (Exception e)
                    {
                        // Unlike the writer collector, the native failure is reported to the
                        // native-error channel and the log file only, with no collector log entry;
                        // the error status still suppresses the view.
                        e.ReportTo(ReportException.To.NATIVE_ERROR | ReportException.To.LOG_FILE, this.Db);
                        vssProviderList = null;
                        _CmdStatus = SdCmdTbl.Status.EXEC_NATIVECMD_ERROR;
                    }

                    if (vssProviderList != null)
                    {
                        foreach (VSSProviderDat vssProviderItem in vssProviderList)
                        {
                            ProviderToDB(Db, vssProviderItem);
                        }
                    }
                    // Set only when no earlier result exists, so a failed provider query keeps its
                    // error status and no provider view is created.
                    if (_CmdStatus == SdCmdTbl.Status.INIT)
                    {
                        _CmdStatus = SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;
                    }
                }
                catch (Exception e)
                {
                    // Reports with the database and sets the error status, without a collector log
                    // entry.
                    e.ReportToAlvovio(Db);
                    _CmdStatus = SdCmdTbl.Status.EXEC_NATIVECMD_ERROR;
                }
            }
            else
            {
                // As with writers, a non-administrator run logs an error but returns success and
                // creates the view.
                _CmdStatus = SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;

                Log(new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.ERROR,
                    "User Not Logged in as Administrator."));
            }

            if (_CmdStatus == SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS)
            {
                CreateProviderView();
            }

            Sql.TransactionEnd(Db);

            return _CmdStatus;
        }

        private void ProviderToDB(Db db, VSSProviderDat vssProviderItem)
        {
            try
            {
                Sql<VSSProvidersTbl> sql = new Sql<VSSProvidersTbl>(db);

                sql.AddField(VSSProvidersTbl.VSSProviderName_LTH, vssProviderItem.ProviderName);
                sql.AddField(VSSProvidersTbl.VSSProviderId_LTH, vssProviderItem.ProviderID);
                // Type and version are stored as returned, with no localized text columns, unlike
                // the writer table.
                sql.AddField(VSSProvidersTbl.VSSProviderType_LTH, vssProviderItem.ProviderType);
                sql.AddField(VSSProvidersTbl.VSSProviderVersion_LTH, vssProviderItem.ProviderVer);

                sql.Insert(DbException.Throw.ON_ERROR);
            }
            catch (DbException e)
            {
                Log(new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.ERROR,
                    "Exception Caught: " + e.ToString() + '\n' +
                    e.StackTrace));
            }
        }

        private void CreateProviderView()
        {
            // The view lists all four stored columns in the order ProviderToDB writes them, with
            // no ordering or filter.
            Sql ProviderSql = new Sql(Db, VSSProvidersTbl.ToString());

            ProviderSql.AddFields(
                VSSProvidersTbl.VSSProviderName_LTH,
                VSSProvidersTbl.VSSProviderId_LTH,
                VSSProvidersTbl.VSSProviderType_LTH,
                VSSProvidersTbl.VSSProviderVersion_LTH);

            new ScGridView(ProviderSql, new ObjectName(this), "Os_LT\\VSS_LT\\Providers_LT").Write(Db);
        }

    }
}
