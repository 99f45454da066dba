/*
 * Reports whether the embedded database service runs, but only when the product is configured to
 * use the embedded database. Run reads the database type from a stored variable and sets
 * EmbeddedDb. It then either delegates to the base service check or adds an Info row saying
 * another database server is in use. Title reads EmbeddedDb afterwards.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RHC_SybaseService : RptServices
    {
        /// <summary>
        /// Set only in Run. Before Run it is false, so an Ok status would pick the SQL Server
        /// title.
        /// </summary>
        private bool EmbeddedDb = false;

        public override string TitleForReporting
        {
            get { return "Is the embedded database service running?"; }
        }

        public RHC_SybaseService()
            : base(EPConsoleServices.SybaseForThisSystem)
        {
            base.SetCategory = Alvovio.Diag.Database.ProdScan.CategoryType.HealthCheck;
            base.SetShortName = "EPConsole";
            base.LTPrefix = "EPConsole_RHC_SybaseService";
            base.Name = "Sybase";
        }
        
        public override String Title
        {
            get
            {
                // Warning, Unknown and any other status fall through to the general title.
                switch (base.Status)
                {
                    case Tables.SdRptTbl.StatusType.Error:
                        return "EPConsole_RHC_SybaseService_TitleError_LT";
                    case Tables.SdRptTbl.StatusType.Ok:
                        if (EmbeddedDb)
                        {
                            return "EPConsole_RHC_SybaseService_TitleOk_LT";
                        }
                        else
                        {
                            return "EPConsole_RHC_SybaseService_TitleOk_SQLServer_LT";
                        }
                }
                return "EPConsole_RHC_SybaseService_Title_LT";
            }
        }

        public override SdCmdTbl.Status Run()
        {
            String DBUsed = string.Empty;
            // Opens its own Db and disposes it when the block ends, including on the early return.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    // Any failure reading the variable yields an Unknown row and NoData, and the
                    // service check is skipped.
                    DBUsed = DbVar.Get<String>(db, "EPConsole.DBUsed");
                }
                catch (System.Exception)
                {
                    this.AddTest(new RptTestSingleCol("EmbeddedDB", SdRptTbl.StatusType.Unknown, "EPConsole_RHC_SybaseService_NoData_LT"));
                    return SdCmdTbl.Status.NoData;
                }
            }
            
            // An exact, case-sensitive match. A null or different value counts as not embedded.
            EmbeddedDb = "SQL Anywhere".Equals(DBUsed);
            if (EmbeddedDb)
            {
                return base.Run();
            }
            else
            {
                // base.Run is not called here, so the service status is never checked in this
                // branch.
                this.AddTest(new RptTestSingleCol("EmbeddedDB", SdRptTbl.StatusType.Info, "EPConsole_RHC_SybaseService_EmbeddedDB_SQLServer_LT"));
                return SdCmdTbl.Status.Done;
            }
        }
    }
}
