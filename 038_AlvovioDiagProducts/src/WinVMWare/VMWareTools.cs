/*
 * Detects whether the machine is a VMware guest and whether the VMware Tools Sync feature is
 * installed locally. Each check opens its own database connection. On any exception, the check
 * logs it through a fresh connection and returns false.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;

namespace Alvovio.Diag.Products.WinVMWare
{
    public class VMWareTools
    {
        public bool IsVmGuest()
        {
            bool result = false;
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SdSystem sysView = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
                    // Any model text that contains "vmware", in any letter case, counts as a
                    // guest.
                    if (sysView.Model.ToLower().Contains("vmware".ToLower()))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "IsVmGuest");
            }
            return result;
        }

        public bool VMSyncDriverInstalled()
        {
            bool result = false;
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // The product name must match both patterns, so it has to contain both
                    // "vmware" and "tools".
                    SqlWhere where = new SqlWhere();
                    where.And(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, "%vmware%");
                    where.And(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, "%tools%");
                    // Any exception from this lookup or from walking its features is logged and
                    // leaves the result false.
                    MsiProductInfo msiInfo = MsiProductInfo.LookupProduct(db, where, false, true);
                    foreach (MsiProductFeature msiFeature in msiInfo.features)
                    {
                        // A match needs a feature named Sync, in any letter case, in the Loc
                        // install state; the first match ends the loop.
                        if (msiFeature.m_feature_name.ToLower() == "Sync".ToLower() && msiFeature.m_install_state == MsiFeatureInstallState.Loc)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "VMSyncDriverInstalled");
            }
            return result;
        }

        /// <summary>
        /// Opens a new connection because the caller's using block has already closed its own by
        /// the time the catch runs.
        /// </summary>
        private void LogException(Exception ex, string strSource)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                ex.ReportToDb(db, strSource);
            }
        }
    }
}
