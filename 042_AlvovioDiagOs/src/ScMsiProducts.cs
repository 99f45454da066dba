/*
 * Collects installed MSI products inside one database transaction, then writes three grid views
 * over the result: products, features joined to their product, and patches joined to their
 * product. Run does both steps in that order. _Source, set at the start of Run, tags every view,
 * so the view methods rely on Run having set it first.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class ScMsiProducts : Collector
    {
        ObjectName _Source = null;

        public override SdCmdTbl.Status Run()
        {
            _Source = new ObjectName(this);
            // Collection is all-or-nothing: any exception rolls back every row written in this
            // transaction and is rethrown.
            Sql.TransactionBegin(Db);
            try
            {
                MsiProductInfo.CollectAllProducts(Db, ScriptProgress);
                Sql.TransactionEnd(Db);
            }
            catch (Exception)
            {
                Sql.TransactionRollBack(Db);
                throw;
            }
            // Reached only after a commit, so a failed collection writes no views.
            WriteViews();
            return SdCmdTbl.Status.Ok;
        }//end Run

        private void WriteViews()
        {
            ProductView();
            FeatureView();
            PatchView();
        }//end WriteViews

        private void ProductView()
        {
            // No database is given to the query builder; Db is passed only to the view's Write.
            Sql sqlView = new Sql(null, MsiProductTbl.ToString());
            sqlView.AddFields(new Field[] {MsiProductTbl.ProductName_LTH, MsiProductTbl.Publisher_LTH, MsiProductTbl.DisplayVersion_LTH,
                                           MsiProductTbl.InstallDate_LTH, MsiProductTbl.InstallLocation_LTH, MsiProductTbl.LocalPackage_LTH, MsiProductTbl.UninstallString_LTH});
            sqlView.AddOrderBy(MsiProductTbl.ProductName_LTH, SqlInst.OrderBy.Asc);
            SdvView scView = new ScGridView(sqlView, _Source, "MSIInstalledApps_LT\\Applications_LT");            
            scView.Write(Db);
        }//end ProductView

        private void FeatureView()
        {
            Sql sqlView = new Sql(null, MsiFeatureTbl.ToString());
            sqlView.AddFields(new Field[] { MsiFeatureTbl.InstallState_LTHD, 
                                        MsiProductTbl.ProductName_LTH, 
                                        MsiFeatureTbl.FeatureName_LTH, 
                                        MsiFeatureTbl.ParentFeatureName_LTH
                                      });
            sqlView.AddOrderBy(MsiProductTbl.ProductName_LTH, SqlInst.OrderBy.Asc);
            // The inner join on product GUID drops features with no matching product row. Rows are
            // ordered by product name.
            sqlView.Join(SqlInst.JoinType.Inner, MsiProductTbl.Guid_LTH, MsiFeatureTbl.ProductGuid_LTH);
            SdvView scView = new ScGridView(sqlView, _Source, "MSIInstalledApps_LT\\Features_LT");
            scView.Write(Db);
        }//end FeatureView

        private void PatchView()
        {
            Sql sqlView = new Sql(null, MsiPatchTbl.ToString());
            sqlView.AddFields(new Field[] { MsiPatchTbl.Installed_LTH, 
                                      MsiProductTbl.ProductName_LTH, 
                                      MsiPatchTbl.PatchName_LTH
                                    });
            sqlView.Join(SqlInst.JoinType.Inner, MsiProductTbl.Guid_LTH, MsiPatchTbl.ProductGuid_LTH);
            // Patches are listed by Installed in descending order, while the other two views sort
            // by product name.
            sqlView.AddOrderBy(MsiPatchTbl.Installed_LTH, SqlInst.OrderBy.Desc);
            SdvView scView = new ScGridView(sqlView, _Source, "MSIInstalledApps_LT\\Patches_LT");
            scView.Write(Db);
        }//end PatchView
    }//end class ScMsiProducts        
}//end namespace
