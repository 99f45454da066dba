/*
 * Queries WMI for the Win32_VideoController instance whose DeviceID is VideoController1, copies
 * its properties into a VideoController row, and defines a grid view over that table under the
 * hardware section. Run does collection and view creation in one transaction. Collection errors
 * are logged, not thrown, so Run returns Success whether or not a controller was found. Every
 * property is stored as text except ErrorCleared.
 */
using System;
using System.Management;

namespace Alvovio.Diag.Os
{
    public class ScVideoController : Alvovio.Diag.Framework.Collector
    {
        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            // Because collection catches its own exceptions, a row written before a failure is
            // still committed by TransactionEnd.
            Alvovio.Diag.Framework.Sql.TransactionBegin(Db);
            CollectSystemRestorePoint();
            CreateView();
            Alvovio.Diag.Framework.Sql.TransactionEnd(Db);

            return Alvovio.Diag.Tables.SdCmdTbl.Status.Success;
        }

        private void CollectSystemRestorePoint()
        {
            Alvovio.Diag.Tables.VideoController sd = new Alvovio.Diag.Tables.VideoController();
            try
            {
                // \\.\ROOT\cimv2 is the local machine's standard CIM namespace, where
                // Win32_VideoController is found.
                ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
                // The WHERE clause limits the results to the controller with that DeviceID, so on
                // a machine with several adapters only that one is recorded. SELECT * fetches
                // every property, but only those read below are stored.
                string commQuery = "SELECT * FROM Win32_VideoController Where DeviceID=\"VideoController1\"";
                ObjectQuery query = new ObjectQuery(commQuery);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection collection = searcher.Get();
                // No count check is needed: an empty collection skips the loop and writes no row.
                foreach (ManagementObject queryObj in collection)
                {
                    // Each property is copied only when WMI returns a non-null value; a null
                    // property leaves that field of sd as it was.
                    if (queryObj["Name"] != null)
                    {
                        sd.Name = queryObj["Name"].ToString();
                    }
                    if (queryObj["Description"] != null)
                    {
                        sd.Description = queryObj["Description"].ToString();
                    }
                    if (queryObj["PNPDeviceID"] != null)
                    {
                        sd.PNPDeviceID = queryObj["PNPDeviceID"].ToString();
                    }
                    if (queryObj["AdapterCompatibility"] != null)
                    {
                        sd.AdapterCompatibility = queryObj["AdapterCompatibility"].ToString();
                    }
                    if (queryObj["AdapterDACType"] != null)
                    {
                        sd.AdapterDACType = queryObj["AdapterDACType"].ToString();
                    }
                    if (queryObj["AdapterRAM"] != null)
                    {
                        // Numeric properties such as AdapterRAM and the current resolutions are
                        // stored as decimal text; for example, a horizontal resolution of 1920
                        // becomes "1920".
                        sd.AdapterRAM = queryObj["AdapterRAM"].ToString();
                    }
                    if (queryObj["Availability"] != null)
                    {
                        sd.Availability = queryObj["Availability"].ToString();
                    }
                    if (queryObj["Caption"] != null)
                    {
                        sd.Caption = queryObj["Caption"].ToString();
                    }
                    if (queryObj["CurrentHorizontalResolution"] != null)
                    {
                        sd.CurrentHorizontalResolution = queryObj["CurrentHorizontalResolution"].ToString();
                    }
                    if (queryObj["CurrentVerticalResolution"] != null)
                    {
                        sd.CurrentVerticalResolution = queryObj["CurrentVerticalResolution"].ToString();
                    }
                    if (queryObj["DeviceID"] != null)
                    {
                        sd.DeviceID = queryObj["DeviceID"].ToString();
                    }
                    if (queryObj["VideoModeDescription"] != null)
                    {
                        sd.VideoModeDescription = queryObj["VideoModeDescription"].ToString();
                    }
                    if (queryObj["VideoProcessor"] != null)
                    {
                        sd.VideoProcessor = queryObj["VideoProcessor"].ToString();
                    }
                    if (queryObj["InstalledDisplayDrivers"] != null)
                    {
                        sd.InstalledDisplayDrivers = queryObj["InstalledDisplayDrivers"].ToString();
                    }
                    if (queryObj["LastErrorCode"] != null)
                    {
                        sd.LastErrorCode = queryObj["LastErrorCode"].ToString();
                    }
                    if (queryObj["Status"] != null)
                    {
                        sd.Status = queryObj["Status"].ToString();
                    }
                    if (queryObj["StatusInfo"] != null)
                    {
                        sd.StatusInfo = queryObj["StatusInfo"].ToString();
                    }
                    if (queryObj["DriverVersion"] != null)
                    {
                        sd.DriverVersion = queryObj["DriverVersion"].ToString();
                    }
                    if (queryObj["DriverDate"] != null)
                    {
                        // DriverDate, like other WMI datetimes, is a DMTF string and is stored
                        // unchanged.
                        sd.DriverDate = queryObj["DriverDate"].ToString();
                    }
                    if (queryObj["ErrorCleared"] != null)
                    {
                        // ErrorCleared is the only boolean column. The boxed WMI bool prints as
                        // "True" or "False", which Convert.ToBoolean parses back, so a true value
                        // comes out as true.
                        sd.ErrorCleared = Convert.ToBoolean(queryObj["ErrorCleared"].ToString());
                    }
                    if (queryObj["ErrorDescription"] != null)
                    {
                        sd.ErrorDescription = queryObj["ErrorDescription"].ToString();
                    }
                    // DeviceID is the key of Win32_VideoController, so with this filter the loop
                    // writes at most one row.
                    sd.Write(Db);
                }
            }
            catch (Exception e)
            {
                // Failures from WMI or the boolean parse are passed to ReportTo and not rethrown.
                // If the failure comes before Write, no row is stored for that controller.
                e.ReportTo(Help.ReportException.To.Log, Db);
            }
        }

        private void CreateView()
        {
            Framework.Sql sqlTask = new Framework.Sql(Db, Alvovio.Diag.Tables.VideoControllerTbl.ToString());

            // All twenty-one stored columns appear in the view, in the same order in which they
            // are filled above.
            sqlTask.AddFields(new Alvovio.Diag.Framework.Field[] { Alvovio.Diag.Tables.VideoControllerTbl.Name_LTH, Alvovio.Diag.Tables.VideoControllerTbl.Description_LTH, Alvovio.Diag.Tables.VideoControllerTbl.PNPDeviceID_LTH, Alvovio.Diag.Tables.VideoControllerTbl.AdapterCompatibility_LTH, Alvovio.Diag.Tables.VideoControllerTbl.AdapterDACType_LTH, Alvovio.Diag.Tables.VideoControllerTbl.AdapterRAM_LTH, Alvovio.Diag.Tables.VideoControllerTbl.Availability_LTH, Alvovio.Diag.Tables.VideoControllerTbl.Caption_LTH, Alvovio.Diag.Tables.VideoControllerTbl.CurrentHorizontalResolution_LTH, Alvovio.Diag.Tables.VideoControllerTbl.CurrentVerticalResolution_LTH, Alvovio.Diag.Tables.VideoControllerTbl.DeviceID_LTH, Alvovio.Diag.Tables.VideoControllerTbl.VideoModeDescription_LTH, Alvovio.Diag.Tables.VideoControllerTbl.VideoProcessor_LTH, Alvovio.Diag.Tables.VideoControllerTbl.InstalledDisplayDrivers_LTH, Alvovio.Diag.Tables.VideoControllerTbl.LastErrorCode_LTH, Alvovio.Diag.Tables.VideoControllerTbl.Status_LTH, Alvovio.Diag.Tables.VideoControllerTbl.StatusInfo_LTH, Alvovio.Diag.Tables.VideoControllerTbl.DriverVersion_LTH, Alvovio.Diag.Tables.VideoControllerTbl.DriverDate_LTH, Alvovio.Diag.Tables.VideoControllerTbl.ErrorCleared_LTH, Alvovio.Diag.Tables.VideoControllerTbl.ErrorDescription_LTH });
            // Ordering by Name descending only changes the output when the table holds more than
            // one row.
            sqlTask.AddOrderBy(Alvovio.Diag.Tables.VideoControllerTbl.Name_LTH, Framework.SqlInst.OrderBy.Descending);
            Alvovio.Diag.Framework.SdvView svObj = new Alvovio.Diag.Framework.ScGridView(sqlTask, new Alvovio.Diag.Framework.ObjectName(), "Hardware_LT\\VideoController_LT");
            svObj.Write(Db);
        }
    }
}
