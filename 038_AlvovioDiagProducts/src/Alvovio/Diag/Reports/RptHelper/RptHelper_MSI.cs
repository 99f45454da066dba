/*
 * Answers whether Windows Installer (MSI) products, features and patches are installed, reading
 * from the report database kept in rptDB. Each query has two overloads. The string overload builds
 * a SqlWhere that matches MsiProductTbl.ProductName_LTH exactly and passes it on. The SqlWhere
 * overload calls MsiProductInfo.LookupProduct and checks the features or patches it returns. Every
 * lookup catches all exceptions, so a failure comes back as false or as an empty list, never as an
 * error.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Reports.RptHelper
{
    public class RptHelper_MSI
    {
        /// <summary>
        /// The database that every lookup in this class reads; the constructor sets it and nothing
        /// replaces it afterwards.
        /// </summary>
        Db rptDB;
        public RptHelper_MSI(Db BrileRoDB)
        {
            rptDB = BrileRoDB;
        }

        public bool isMSIProductInstalled(string ProductName)
        {
            // The match on the name column is exact equality; callers who need other matching can
            // build their own SqlWhere and call the overload below.
            SqlWhere where = new SqlWhere();
            where.And<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Eq, ProductName);
            return isMSIProductInstalled(where);
        }

        public bool isMSIProductInstalled(SqlWhere ProductNameSQLWhere)
        {
            bool returnFlag = false;

            try
            {
                MsiProductInfo MSIPdtInfo = null;
                // Both boolean arguments are false here because only a non-null result is checked.
                MSIPdtInfo = MsiProductInfo.LookupProduct(rptDB, ProductNameSQLWhere, false, false);
                if (MSIPdtInfo != null)
                {
                    returnFlag = true;
                }
            }
            catch (Exception)
            {
                // Any failure, including a query error, is reported as not installed.
                returnFlag = false;
            }
            return returnFlag;
        }

        public bool isMSIFeatureInstalled(string ProductName, string msiFeatureName)
        {
            SqlWhere where = new SqlWhere();
            where.And<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Eq, ProductName);
            return isMSIFeatureInstalled(where, msiFeatureName);
        }

        public bool isMSIFeatureInstalled(SqlWhere ProductNameSQLWhere, string msiFeatureName)
        {
            bool returnFlag = false;

            try
            {
                MsiProductInfo MSIPdtInfo = null;
                // The fourth argument is true in each lookup in this class whose features list is
                // read afterwards.
                MSIPdtInfo = MsiProductInfo.LookupProduct(rptDB, ProductNameSQLWhere, false, true);
                if (MSIPdtInfo != null)
                {
                    foreach (MsiProductFeature curFeature in MSIPdtInfo.features)
                    {
                        // Names are compared case-insensitively through ToLower, so "Core" matches
                        // "CORE". A null msiFeatureName or feature name throws here, and the catch
                        // turns that into false.
                        if (curFeature.m_feature_name.ToLower() == msiFeatureName.ToLower())
                        {
                            // Only the first feature with a matching name is judged. If its state
                            // is anything other than Local, the loop stops with false, even when a
                            // later entry with the same name is Local.
                            if (curFeature.m_install_state != MsiFeatureInstallState.Local)
                            {
                                break;
                            }
                            else
                            {
                                returnFlag = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                returnFlag = false;
            }
            return returnFlag;
        }

        public bool isMSIFeaturePartiallyInstalled(string ProductName, string msiFeatureName)
        {
            SqlWhere where = new SqlWhere();
            where.And<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Eq, ProductName);
            return isMSIFeaturePartiallyInstalled(where, msiFeatureName);
        }

        public bool isMSIFeaturePartiallyInstalled(SqlWhere ProductNameSQLWhere, string msiFeatureName)
        {
            bool returnFlag = false;

            try
            {
                MsiProductInfo MSIPdtInfo = null;
                MSIPdtInfo = MsiProductInfo.LookupProduct(rptDB, ProductNameSQLWhere, false, true);
                if (MSIPdtInfo != null)
                {
                    foreach (MsiProductFeature curFeature in MSIPdtInfo.features)
                    {
                        if (curFeature.m_feature_name.ToLower() == msiFeatureName.ToLower())
                        {
                            // This is the counterpart of isMSIFeatureInstalled: only LocalPartial
                            // gives true. A fully Local feature returns false here, so for the
                            // same first matching feature the two checks never both succeed.
                            if (curFeature.m_install_state == MsiFeatureInstallState.LocalPartial)
                            {
                                returnFlag = true;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                returnFlag = false;
            }
            return returnFlag;
        }

        public List<MsiProductFeature> GetProductFeatures(string ProductName)
        {
            SqlWhere where = new SqlWhere();
            where.And<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Eq, ProductName);
            return GetProductFeatures(where);
        }

        public List<MsiProductFeature> GetProductFeatures(SqlWhere ProductNameSQLWhere)
        {
            List<MsiProductFeature> featureList = new List<MsiProductFeature>();

            try
            {
                MsiProductInfo MSIPdtInfo = null;
                MSIPdtInfo = MsiProductInfo.LookupProduct(rptDB, ProductNameSQLWhere, false, true);
                if (MSIPdtInfo != null)
                {
                    // A product that is not found leaves the empty list created above, so the
                    // caller gets an empty list, not null, for an unknown name.
                    featureList = MSIPdtInfo.features;
                }
            }
            catch (Exception)
            {
                // If LookupProduct throws, the assignment above never ran, so the caller still
                // receives the empty list created at the start.
                featureList.Clear();
            }
            return featureList;
        }

        public bool isMSIPatchInstalled(string ProductName, string msiPatchName)
        {
            SqlWhere where = new SqlWhere();
            where.And<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Eq, ProductName);
            return isMSIPatchInstalled(where, msiPatchName);
        }

        public bool isMSIPatchInstalled(SqlWhere ProductNameSQLWhere, string msiPatchName)
        {
            bool returnFlag = false;

            try
            {
                MsiProductInfo MSIPdtInfo = null;
                // The third argument is true here and in GetProductPatches, the two lookups whose
                // patches list is read.
                MSIPdtInfo = MsiProductInfo.LookupProduct(rptDB, ProductNameSQLWhere, true, false);
                if (MSIPdtInfo != null)
                {
                    foreach (MsiProductPatch curPatch in MSIPdtInfo.patches)
                    {
                        // Patches are matched on m_display_name, case-insensitively. The first
                        // match returns true, and no install state is checked for patches.
                        if (curPatch.m_display_name.ToLower() == msiPatchName.ToLower())
                        {
                            returnFlag = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                returnFlag = false;
            }
            return returnFlag;
        }

        public List<MsiProductPatch> GetProductPatches(string ProductName)
        {
            SqlWhere where = new SqlWhere();
            where.And<string>(MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Eq, ProductName);
            return GetProductPatches(where);
        }

        public List<MsiProductPatch> GetProductPatches(SqlWhere ProductNameSQLWhere)
        {
            List<MsiProductPatch> patchList = new List<MsiProductPatch>();

            try
            {
                MsiProductInfo MSIPdtInfo = null;
                MSIPdtInfo = MsiProductInfo.LookupProduct(rptDB, ProductNameSQLWhere, true, false);
                if (MSIPdtInfo != null)
                {
                    patchList = MSIPdtInfo.patches;
                }
            }
            catch (Exception)
            {
                patchList.Clear();
            }
            return patchList;
        }

        public List<MsiProductInfo> GetAllMSIProducts()
        {
            List<MsiProductInfo> prdList = new List<MsiProductInfo>();

            try
            {
                // On success this list replaces the empty one; if the call throws, the empty list
                // is what gets returned.
                prdList = MsiProductInfo.LookupAllProducts(rptDB);
            }
            catch (Exception)
            {
                prdList.Clear();
            }
            return prdList;
        }

        public List<MsiGuid> GetAllMSIGuids()
        {
            List<MsiGuid> msiGuidList = new List<MsiGuid>();

            try
            {
                // This follows the same pattern as GetAllMSIProducts: an empty list is returned
                // when the lookup throws.
                msiGuidList = MsiProductInfo.LookupAllProductGuids(rptDB);
            }
            catch (Exception)
            {
                msiGuidList.Clear();
            }
            return msiGuidList;
        }
    }
}
