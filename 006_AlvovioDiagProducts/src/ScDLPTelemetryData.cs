/*
 * Copies scan target data from the DLP Oracle database into the local DLPTargetTypes table and
 * publishes grid views of it and of the Enforce license rows. Run opens the Oracle connection
 * through Utils.TryGetDbOracle, calls GetTargetTypes to load the rows, then calls WriteViews to
 * register the views. All of this happens inside one local transaction that is ended in finally. A
 * failed connection gives ReportFailure, and an exception that escapes gives Error.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;
using System.Data;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Database;
using System.IO.Compression;

namespace Alvovio.Diag.Products
{
    public class ScDLPTelemetryData : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status retval = SdCmdTbl.Status.ClearNotRequired;

            ResetProgress(ProgressModeType.Counter, "CollectTargetTypes_LT");

            Framework.Sql.TransactionBegin(Db);

            try
            {
                DbOracle oracle;
                Result result = Utils.TryGetDbOracle(Db, out oracle);
                if (result.Status == Result.StatusType.NoError)
                {
                    SdCmdTbl.Status targetTypes = GetTargetTypes(oracle);
                    // Keeps whichever status has the higher enum value, starting from
                    // ClearNotRequired.
                    if (targetTypes > retval)
                        retval = targetTypes;
                    // Views are written even when GetTargetTypes returned Error, because that
                    // method catches its own exceptions.
                    WriteViews();

                }
                else
                {
                    retval = SdCmdTbl.Status.ReportFailure;
                }
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Error, Db);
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
            Framework.Sql table = new Framework.Sql(Db, LicenseTbl.ToString());
            table.AddFields(
                            LicenseTbl.Name.ToString(),
                            LicenseTbl.Status_LTHD.ToString(),
                            LicenseTbl.Count.ToString(),
                            LicenseTbl.Expiry_LTH.ToString());
            // The license grid shows only rows whose Product is Enforce; this collector does not
            // fill LicenseTbl itself.
            table.Where = new Framework.SqlWhere("Product = 'Enforce'");

            ScGridView view = new ScGridView(table, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EnforceView_LT\\Telemetry_LT\\ProdLicenses_LT");
            view.Write(Db);

            // There is no Where clause here, so the view lists every row in DLPTargetTypes.
            Framework.Sql sql = new Framework.Sql(Db, DLPTargetTypes.ToString());
            sql.AddFields(DLPTargetTypes.LastModified_LTH.ToString(),
                            DLPTargetTypes.ScanAssignementID_LTH.ToString(),
                            DLPTargetTypes.WalkID_LTH.ToString(),
                            DLPTargetTypes.WalkStartDate_LTH.ToString(),
                            DLPTargetTypes.TargetType_LTH.ToString());

            ScGridView targetTypesView = new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EnforceView_LT\\Telemetry_LT\\TargetTypes_LT");
            targetTypesView.Write(Db);

        }

        private SdCmdTbl.Status GetTargetTypes(DbOracle oracle)
        {
            SdCmdTbl.Status result = SdCmdTbl.Status.ClearNotRequired;

            try
            {
                result = SdCmdTbl.Status.Running;

                // Each row is one scan assignment joined to its last completed walk and that
                // walk's report. Columns are read by position below, so the select order must
                // match the field order.
                DataTable tgtTypes = oracle.ExecuteRows(@"Select WR.Lastmodified, SA.ScanAssignmentID, W.WalkID, W.StartDate, SA.TargetType from ScanAssignment SA join Walk w on SA.Lastcompletedwalkid = w.WalkId join WalkReport WR on SA.Lastcompletedwalkid  = WR.WalkID ");

                if (tgtTypes != null)
                {
                    DLPTargetTypes procRow = new DLPTargetTypes();
                    // The table is created only when the query returns a result, and before any
                    // insert.
                    Utils.CreateDLPTable(Db, procRow);

                    foreach (DataRow rw in tgtTypes.Rows)
                    {
                        Framework.Sql sql = new Framework.Sql(Db, DLPTargetTypes.ToString());

                        sql.AddField(DLPTargetTypes.LastModified_LTH, rw[0].ToString());
                        // Positions 1, 2 and 4 go through int.Parse. A null column becomes an
                        // empty string and throws FormatException, which ends the loop and returns
                        // Error; rows inserted before it are not removed here.
                        sql.AddField(DLPTargetTypes.ScanAssignementID_LTH, int.Parse(rw[1].ToString()));
                        sql.AddField(DLPTargetTypes.WalkID_LTH, int.Parse(rw[2].ToString()));
                        sql.AddField(DLPTargetTypes.WalkStartDate_LTH, rw[3].ToString());
                        sql.AddField(DLPTargetTypes.TargetType_LTH, int.Parse(rw[4].ToString()));

                        sql.Insert(DbException.Throw.Always);
                    }
                }
                result = SdCmdTbl.Status.ReportSuccess;
            }
            catch (Exception e)
            {
                // Reported at Info level, whereas Run reports its own exceptions at Error level.
                e.ReportTo(ReportException.To.Info, Db);
                result = SdCmdTbl.Status.Error;
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Error in GetAgentsInstalled: " + e.Message);
            }

            return result;
        }
    }
}
