/*
 * Lists installed MSI products whose display name starts with a fixed prefix and does not mention
 * recovery, and reports them as a version table. Run wraps the work in a database transaction. It
 * fills InstalledList through CheckMSIProductList and then builds tests from it in AddTests, so
 * InstalledList is null until CheckMSIProductList has run.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;

using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

using Microsoft.Win32;

namespace Alvovio.Diag.Products
{
    public class RHC_MultipleInstallations : Reporter
    {

        /// <summary>
        /// Filled by CheckMSIProductList, and read by both Title and AddTests.
        /// </summary>
        private List<MsiProductInfo> InstalledList;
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
            get { return "RHC_MultipleInstallations_OV_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override String Title
        {
            get
            {
                // The fallback branch reads InstalledList[0], so it relies on Run having found at
                // least one product.
                if (Status == SdRptTbl.StatusType.ERROR)
                    return "RHC_DebuggingStatusErr_LT";
                else if (Status == SdRptTbl.StatusType.WARNING)
                    return "RHC_DebuggingStatusWrn_LT";
                else
                    return string.Format("| RHC_MultipleInstallationsOK_LT|{0}", InstalledList[0].m_display_version); 
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName AI = new ObjectName(this, ShortName);
                List<RptKb> ListKb = new List<RptKb>();
                ListKb.Add(new RptKb("RHC_MultipleInstallations_KBTitle_LT", AI, 0, "", "TECH135176"));
                return ListKb;
            }
        }


        public override SdCmdTbl.Status Run()
        {
            // The product lookup and the added tests run inside one transaction, which is ended
            // after AddTests.
            Sql.TransactionBegin(Db);

            CheckMSIProductList();
            AddTests();

            //ends the transaction
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.OK;
        }


       
        internal void CheckMSIProductList()
        {
            InstalledList = new List<MsiProductInfo>();
            List<MsiProductInfo> ProductInfoList = MsiProductInfo.LookupAllProducts(Db);

            foreach (MsiProductInfo currentMSIProduct in ProductInfoList)
            {
                // The prefix check is case-sensitive while the recovery exclusion is not, so names
                // containing 'Recovery' or 'RECOVERY' are skipped too.
                if (currentMSIProduct.m_display_name.StartsWith("Alvovio Backup Exec") && !currentMSIProduct.m_display_name.ToLower().Contains("recovery".ToLower()))
                {
                    InstalledList.Add(currentMSIProduct);
                }
            }
        }
       
        private void CheckFromRegistry()
        {
            try
            {
                // Reads the product's registry subkeys in the native view. An exception for one
                // subkey is swallowed so the loop moves on to the next, and a failure on the
                // parent key ends the method quietly.
                StRegKey tmpKey = StRegKey.LookupByPath(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Backup Exec For Windows\\Backup Exec\\", SystemView.Native);

                foreach (StRegKey subkey in tmpKey.GetSubkeys(SystemView.Native))
                {
                    try
                    {
                        new SdVersion(SdVersion.Type.Byte_Major, subkey.Name);
                        InstalledList.Find(p => p.m_display_version.StartsWith(subkey.Name));
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }

        }


        private void AddTests()
        {
            // Every product becomes an INFORMATION row with its name and version, in lookup order.
            RptTestMultipleCol t = new RptTestMultipleCol("BEMultipleInstallations", "RHC_MultipleInstallations_VersionInfo_LT", new List<TestColHeader>(new TestColHeader[] {new TestColHeader("Col_Name_LT", 0), new TestColHeader("Col_Version_LT", 0)}));

            foreach (MsiProductInfo currentMSIProduct in InstalledList)
            {
                t.AddTestRow(new TestRow(SdRptTbl.StatusType.INFORMATION, new string[]{currentMSIProduct.m_display_name, currentMSIProduct.m_display_version}));
            }

            // Two or more products give only the table. Exactly one product adds the table plus an
            // OK line naming its version. No products give only a warning, and the empty table is
            // not added.
            if (InstalledList.Count > 1)
            {
                AddTest(t);
            }
            else if (InstalledList.Count == 1)
            {
                AddTest(t);
                AddTest(new RptTestSingleCol("BEMultipleInstallations", SdRptTbl.StatusType.OK, string.Format("| RHC_DebuggingActivVer_LT|{0}", InstalledList[0].m_display_version)));
            }
            else
            {
                AddTest(new RptTestSingleCol("BEMultipleInstallations", SdRptTbl.StatusType.WARNING, "RHC_MultipleInstallationsWrn_LT"));
            }
        }
    }
}
