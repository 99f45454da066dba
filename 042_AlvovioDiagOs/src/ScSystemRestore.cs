/*
 * Reads the system restore points through WMI and stores one SystemRestore row per point, then
 * defines a grid view that lists them with the highest sequence number first. Run wraps collection
 * and view creation in a single transaction. Query failures are logged rather than thrown, so Run
 * reports Success even when no points could be read.
 */
using System;
using System.Management;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Reference :
    /// http://msdn.microsoft.com/en-us/library/aa394996.aspx 
    /// http://msdn.microsoft.com/en-us/library/aa394585.aspx
    /// </summary>
    public class ScSystemRestore : Alvovio.Diag.Framework.Collector
    {
        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            Alvovio.Diag.Framework.Sql.TransactionBegin(Db);
            CollectSystemRestorePoint();
            CreateView();
            Alvovio.Diag.Framework.Sql.TransactionEnd(Db);

            return Alvovio.Diag.Tables.SdCmdTbl.Status.Success;
        }

        private void CollectSystemRestorePoint()
        {
            Alvovio.Diag.Tables.SystemRestore sd = new Alvovio.Diag.Tables.SystemRestore();
            try
            {
                // Restore points are exposed by the SystemRestore class in the root\default WMI
                // namespace, not root\cimv2; only the five listed properties are fetched.
                ManagementScope scope = new ManagementScope(@"\\localhost\root\default");
                ManagementPath path = new ManagementPath("SystemRestore");
                string commQuery = "select Description, CreationTime, EventType, RestorePointType, SequenceNumber FROM SystemRestore";
                ObjectQuery query = new ObjectQuery(commQuery);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection collection = searcher.Get();
                // An empty result writes no rows and leaves the view empty, and no error is
                // reported for it.
                if (collection != null && collection.Count > 0)
                {
                    foreach (ManagementObject queryObj in collection)
                    {
                        if (queryObj["Description"] != null)
                        {
                            sd.Description = queryObj["Description"].ToString();                            
                        }
                        if (queryObj["CreationTime"] != null)
                        {
                            // CreationTime arrives as a WMI DMTF datetime string and is stored as
                            // text without conversion.
                            sd.CreationTime = queryObj["CreationTime"].ToString();
                        }
                        if (queryObj["EventType"] != null)
                        {
                            // EventType and RestorePointType are stored as numeric codes cast to
                            // the table's enums; a code with no named member still casts and keeps
                            // its raw number.
                            sd.EventType = (Alvovio.Diag.Tables.SystemRestoreTbl.EventType)Convert.ToInt32(queryObj["EventType"]);
                        }
                        if (queryObj["RestorePointType"] != null)
                        {
                            sd.RestorePointType = (Alvovio.Diag.Tables.SystemRestoreTbl.RestorePointType)Convert.ToInt32(queryObj["RestorePointType"].ToString());
                        }
                        if (queryObj["SequenceNumber"] != null)
                        {
                            sd.SequenceNumber = Convert.ToInt32(queryObj["SequenceNumber"].ToString());
                        }
                        sd.Write(Db);
                    }
                }
            }
            catch (Exception e)
            {
                // A WMI or conversion failure stops collection here. Rows already written stay in
                // the transaction and are committed when Run calls TransactionEnd.
                e.ReportTo(Help.ReportException.To.Log, Db); 
            }
        }

        private void CreateView()
        {
            Framework.Sql sqlTask = new Framework.Sql(Db, Alvovio.Diag.Tables.SystemRestoreTbl.ToString());

            sqlTask.AddFields(new Alvovio.Diag.Framework.Field[] { Alvovio.Diag.Tables.SystemRestoreTbl.Description_LTH, Alvovio.Diag.Tables.SystemRestoreTbl.CreationTime_LTH, Alvovio.Diag.Tables.SystemRestoreTbl.EventTypeI, Alvovio.Diag.Tables.SystemRestoreTbl.EventType_LTH, Alvovio.Diag.Tables.SystemRestoreTbl.RestorePointTypeI, Alvovio.Diag.Tables.SystemRestoreTbl.RestorePointType_LTH, Alvovio.Diag.Tables.SystemRestoreTbl.SequenceNumber_LTH });
            sqlTask.AddOrderBy(Alvovio.Diag.Tables.SystemRestoreTbl.SequenceNumber_LTH, Framework.SqlInst.OrderBy.Descending);
            Alvovio.Diag.Framework.SdvView svObj = new Alvovio.Diag.Framework.ScGridView(sqlTask, new Alvovio.Diag.Framework.ObjectName(), "Os_LT\\EventViewer_LT\\SystemRestorePoint_LT");
            svObj.Write(Db);
        }        
    }
}
