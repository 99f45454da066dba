/*
 * Reads the non-deleted information monitors from the DLP Oracle database into the local
 * DLPServerListTbl and registers a grid view of that table. Run opens Oracle through
 * Utils.TryGetDbOracle and branches on its status, all within one local transaction that is closed
 * in finally. ScDLPTelemetryInfoData later fills these rows with channel names, matched by ID.
 */
using System;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using System.Data;

namespace Alvovio.Diag.Products
{
    public class ScServerList : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status retval = SdCmdTbl.Status.ClearNotRequired;

            ResetProgress(ProgressModeType.Counter, "CollectServerList_LT");

            Framework.Sql.TransactionBegin(Db);

            try
            {
                DbOracle oracle;
                Result result = Utils.TryGetDbOracle(Db, out oracle);

                switch (result.Status)
                {
                    case Result.StatusType.NoError:
                        // The view is written whatever status the read returned.
                        retval = ReadServerListFromDb(oracle);
                        WriteViews();
                        break;
                    case Result.StatusType.Exception:
                        // An exception carried in the connection result is reported at Info level
                        // and gives Error; any other non-success status gives ReportFailure.
                        result.Exception.ReportTo(ReportException.To.Info, Db);
                        retval = SdCmdTbl.Status.Error;
                        break;
                    default:
                        retval = SdCmdTbl.Status.ReportFailure;
                        break;
                }

            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Info, Db);
                DebugLog.Current.Write(DebugLog.EntryType.Error, e.StackTrace);
                retval = SdCmdTbl.Status.Error;
            }
            finally
            {
                Framework.Sql.TransactionEnd(Db);
            }

            return retval;
        }

        private void WriteViews()
        {
            Framework.Sql table = new Framework.Sql(Db, DLPServerListTbl.ToString());

            table.AddFields(
                DLPServerListTbl.Name_LTH.ToString(),
                DLPServerListTbl.Host_LTH.ToString(),
                DLPServerListTbl.Port_LTH.ToString(),
                DLPServerListTbl.Channel_LTH.ToString());

            // The grid shows name, host, port and channel; the stored ID and version columns are
            // not shown.
            ScGridView view = new ScGridView(table, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EnforceView_LT\\ServerList_LT");
            view.Write(Db);
        }

        private SdCmdTbl.Status ReadServerListFromDb(DbOracle oracle)
        {
            SdCmdTbl.Status result = SdCmdTbl.Status.ClearNotRequired;

            try
            {
                result = SdCmdTbl.Status.Running;

                // Only monitors joined to a statuses row of the given type are kept, so a monitor
                // without such a row is left out. That status string is stored as the version.
                DataTable tap = oracle.ExecuteRows("SELECT im.informationmonitorid, im.monitorname, im.host, im.port, v.stringvalue "
                              + "FROM informationmonitor im "
                              + "INNER JOIN statuses v ON  im.informationmonitorid=v.observedentityid AND v.type=16 where isdeleted=0");

                // With no rows the table is not created and the status stays Running.
                if (tap != null && tap.Rows.Count > 0)
                {
                    DLPServerListTbl procRow = new DLPServerListTbl();
                    Utils.CreateDLPTable(Db, procRow);

                    foreach (DataRow rw in tap.Rows)
                    {
                        Framework.Sql sql = new Framework.Sql(Db, DLPServerListTbl.ToString());

                        sql.AddField(DLPServerListTbl.ID_LTH, rw[0].ToString());
                        sql.AddField(DLPServerListTbl.Name_LTH, rw[1].ToString());
                        sql.AddField(DLPServerListTbl.Host_LTH, rw[2].ToString());
                        // A null or non-numeric port throws in int.Parse and the catch returns
                        // Error, without removing rows inserted before it.
                        sql.AddField(DLPServerListTbl.Port_LTH, int.Parse(rw[3].ToString()));
                        sql.AddField(DLPServerListTbl.Version_LTH, rw[4].ToString());

                        sql.Insert(DbException.Throw.Always);
                    }
                    result = SdCmdTbl.Status.ReportSuccess;
                }
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Info, Db);
                result = SdCmdTbl.Status.Error;
            }

            return result;
        }
    }
}
