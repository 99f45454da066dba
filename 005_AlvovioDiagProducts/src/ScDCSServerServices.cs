/*
 * Registers DCS server services for checking: SISManager and SQLBrowser always, plus the SQL
 * Server instance named by the DCSServer.DBService database variable when it is set. Services are
 * appended to the list held by DCSServer.DCSServerServices, which Run does not clear, and the
 * whole list is then run through ScServices under this collector's name.
 */
#region



#endregion

namespace Alvovio.Diag.Products
{
    using System;

    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;

    public class ScDCSServerServices : Collector
    {
        #region Fields

        /// <summary>
        /// Passed as the code list to every service registered in Run.
        /// </summary>
        internal static int[] Ok = { 0 };

        internal static int[] OkOrNever = { 0, 1077 };

        #endregion

        #region Constructors and Destructors

        public ScDCSServerServices()
        {
           
        }

        #endregion

        #region Public Methods and Operators

        public override SdCmdTbl.Status Run()
        {
            try
            {
                var dbconfig = new DbVar(Db);
                var dbSvcname = dbconfig.Get<string>("DCSServer.DBService");

                DCSServer.DCSServerServices.Add(new ScService("SISManager", ScService.StartMode.AutoDelayedIfRunning,
                    Ok, true, true, true, null));
                DCSServer.DCSServerServices.Add(new ScService("SQLBrowser", ScService.StartMode.AutoDelayedIfRunning,
                    Ok, true, true, true, null));
                if (!string.IsNullOrEmpty(dbSvcname))
                {
                    // Applies the MSSQL$ prefix used for named SQL Server instances, e.g. a
                    // setting of X gives MSSQL$X.
                    DCSServer.DCSServerServices.Add(new ScService("MSSQL$" + dbSvcname, ScService.StartMode.AutoDelayedIfRunning,
                        Ok, true, true, true, null));
                }
                var serviceinfo = new ScServices(DCSServer.DCSServerServices);
                // Falls back to a fixed command name when the collector has no Name.
                serviceinfo.DirectCmd(new ObjectName(this), Name ?? "DCSServerDCSServerServices");
                return SdCmdTbl.Status.Success;
            }
            catch (Exception ex)
            {
                // Any failure returns Error, not Incomplete.
                ex.ReportTo(ReportException.To.Alvovio, Db);
                return SdCmdTbl.Status.Error;
            }
        }

        #endregion
    }
}
