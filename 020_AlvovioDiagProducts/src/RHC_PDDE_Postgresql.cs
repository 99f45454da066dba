/*
 * Checks whether the database service is installed and whether a postmaster.pid file is left in
 * the configured database path, but only when the PDDE feature of the installed product is present
 * locally. Run first calls PDDEFeatureInstalled, which opens its own database; if the feature is
 * not local, the reporter sets NO_RESULTS and adds no test. Otherwise CheckServiceStatus looks up
 * the service, consults CheckPidExist only when the service status is INSTALLED, and adds a test
 * for the outcome. A failed service lookup yields NOINFORMATION, which Run returns as
 * COMP_NOT_INSTALLED.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Database;

using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;



namespace Alvovio.Diag.Products
{
    public class RHC_PDDE_Postgresql : Reporter
    {
        protected override bool AddNameToSource
        {
            get { return true; }
        }
        public override string ShortName
        {
            get { return "BE_MS"; }
        }
        public override CategoryType Category
        {
            get { return CategoryType.Installation; }
        }
        public override string Overview
        {
            get { return "RHC_PDDE_Postgresql_OV_LT"; }
        }
        public override string Problem
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Resource keys for test text. RptDB_Path is used by CheckPidExist when no database path
        /// is configured.
        /// </summary>
        String RptGuid = "RHC_PDDE_Postgresql";
        String RptOK = "RHC_PDDE_Postgresql_OK_LT";
        String RptWarn = "RHC_PDDE_Postgresql_WARN_LT";
        String RptError = "RHC_PDDE_Postgresql_Error_LT";
        String RptWarnNoService = "RHC_PDDE_Postgresql_NoService_LT";
        String RptDB_Path = "RHC_PDDE_Postgresql_DB_Path_LT";
        string _Title = "RHC_PDDE_Postgresql_Title_LT";
        

        public RHC_PDDE_Postgresql() : base()
        {

        }

        public override string  Title
	    {
            get{ return _Title;}
	    }
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName AI = new ObjectName(this, ShortName);
                List<RptKb> ListKb = new List<RptKb>();
                ListKb.Add(new RptKb("RHC_PDDE_Postgresql_KBTitle_LT", AI, 0, "RHC_PDDE_Postgresql_KBPurpose_LT", "TECH136974"));
                return ListKb;
            }
        }
        public override SdCmdTbl.Status Run()
        {
            // Without a locally installed PDDE feature the check is skipped, and the command still
            // reports OK.
            if (!PDDEFeatureInstalled())
            {
                base.Status = SdRptTbl.StatusType.NO_RESULTS;
                return SdCmdTbl.Status.OK;
            }

            SdRptTbl.StatusType rptStatus = SdRptTbl.StatusType.OK;

            rptStatus = CheckServiceStatus();

            if (rptStatus == SdRptTbl.StatusType.NO_RESULTS)
            {
                base.Status = rptStatus;
                rptStatus = SdRptTbl.StatusType.OK;
            }

            if (rptStatus != SdRptTbl.StatusType.NOINFORMATION)
                return SdCmdTbl.Status.OK;

            return SdCmdTbl.Status.COMP_NOT_INSTALLED; 
        }


        internal SdRptTbl.StatusType CheckServiceStatus()
        {
            SdRptTbl.StatusType rptStatus = SdRptTbl.StatusType.OK;

            Service bePSQLService = null;

            try
            {
                // Lookup failures are swallowed, so both an exception and a missing service end in
                // the NOINFORMATION branch below.
                bePSQLService = Service.Lookup(Db, "postgresql-8.3");
            }
            catch { }
            
            if (bePSQLService != null)
            {
                if (bePSQLService.ServiceStatus == ServiceTbl.ServiceStatus.INSTALLED)
                {
                    // With the service INSTALLED, an existing pid file gives ERROR, while no pid
                    // file or a failed check gives WARNING.
                    if (CheckPidExist())
                    {
                        rptStatus = SdRptTbl.StatusType.ERROR;

                        AddTest(new RptTestSingleCol(RptGuid, rptStatus, RptError));
                    }
                    else
                    {
                        rptStatus = SdRptTbl.StatusType.WARNING;

                        AddTest(new RptTestSingleCol(RptGuid, rptStatus, RptWarn));
                        base.Status = SdRptTbl.StatusType.WARNING;

                    }
                }
                else
                {
                    // Any service status other than INSTALLED counts as OK.
                    rptStatus = SdRptTbl.StatusType.OK;
                    AddTest(new RptTestSingleCol(RptGuid,rptStatus, RptOK));
                }
            }
            else
            {
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Lookup of service \"postgresql-8.3\" failed."));
                rptStatus = SdRptTbl.StatusType.NOINFORMATION;

                AddTest(new RptTestSingleCol(RptGuid,rptStatus, RptWarnNoService));
            }
            return rptStatus;
        }

        internal bool CheckPidExist()
        {
            bool result = false;
            try
            {
                SqlWhere W = new SqlWhere();
                String serverName = System.Environment.MachineName;
                // With no wildcards, the LIKE pattern must match the whole stored server name,
                // here the local machine name.
                W.And(BEDB_PDDEConfigTbl.BEDB_PDDEConfig_ServerName_LTH, SqlWhere.Operator.Like, serverName);
                String DatabasePath = BEDB_PDDEConfig.Lookup(Db, W).DatabasePath;
                if (!String.IsNullOrEmpty(DatabasePath))
                {
                    // For a DatabasePath of 'D:\Data', the file checked is
                    // 'D:\Data\databases\pddb\data\postmaster.pid'.
                    String strPidFilePath = String.Format(@"{0}\databases\pddb\data\postmaster.pid", DatabasePath);
                    FileInfo fpidFile = (Alvovio.Diag.Os.FileInfo)FileInfo.CollectByPath(Db, strPidFilePath, SystemView.Native);
                    if (FsObject.IsPresent(fpidFile))
                        result = true;
                }
                else
                {
                    // An empty path adds its own NOINFORMATION test and returns false, so the
                    // caller then adds a WARNING test as well.
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.NOINFORMATION, RptDB_Path));
                }
            }
            catch 
            {
                // Any exception from the config lookup or the file collection gives false.
                return result;
            }

                return result;
        }

        public bool PDDEFeatureInstalled()
        {
            bool result = false;
            // Uses a separate database, opened and disposed here, rather than the reporter's Db.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                SqlWhere queryWhere = new SqlWhere();

                // The two name patterns are combined with OR. A lookup error leaves CurrentProduct
                // null, so the result is false.
                queryWhere.And(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, @"%backup exec");
                queryWhere.Or(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, @"%backup exec for%");

                MsiProductInfo CurrentProduct = null;

                try
                {
                    CurrentProduct = MsiProductInfo.LookupProduct(db, queryWhere, false, true);
                }
                catch 
                {
                }
               
                if (CurrentProduct != null)
                {
                    foreach (MsiProductFeature feature in CurrentProduct.features)
                    {
                        // Feature names are compared case-insensitively, only the Local install
                        // state counts, and the first match stops the loop.
                        if (feature.m_feature_name.ToLower() == "PDDE".ToLower())
                        {
                            if (feature.m_install_state == MsiFeatureInstallState.Local)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
