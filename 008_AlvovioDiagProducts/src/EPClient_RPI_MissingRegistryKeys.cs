/*
 * Checks the scanned registry data in Db for three keys under the Windows BackupRestore control
 * key, unless the local client's major release equals SEP_14, in which case Run only calls
 * Show(false, ...) with the report name. Each key check adds one single-column test named
 * EPClient_RPI_MissingRegistryKeys_KeyCheck, GoodStatus when the key is found and Warning when it
 * is not, with the key path formatted into the message. The constructor registers one title per
 * status. Run returns NoData whatever it finds, so the results are carried only by the added
 * tests.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class EPClient_RPI_MissingRegistryKeys : Alvovio.Diag.Framework.Reporter
    {
        public override string TitleForReporting
        {
            get { return "Are certain Windows registry values missing that will block an installation of Alvovio Endpoint Protection client?"; }
        }

        public override string ShortName
        {
            get { return "EPClient"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.Problem; }
        }

        public override string Overview
        {
            get { return "EPClient_RPI_MissingRegistryKeys_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> RptKbs = new List<RptKb>();
                RptKbs.Add(NewKb("EPClient_RPI_MissingRegistryKeysKBTitle_LT", RptKb.RptType.Custom, string.Empty, "TECH234010"));
                return RptKbs;
            }
        }

        public EPClient_RPI_MissingRegistryKeys()
        {
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(SdRptTbl.StatusType.GoodStatus, "EPClient_RPI_MissingRegistryKeys_Title_OK_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "EPClient_RPI_MissingRegistryKeys_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.Undefined, "EPClient_RPI_MissingRegistryKeys_Title_LT"),
                });
        }

        public override SdCmdTbl.Status Run()
        {
            // Only an exact match on SEP_14 skips the checks; every other release value, older or
            // newer, goes to the key checks.
            if (EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_14)
            {
                Show(false, "EPClient_RPI_MissingRegistryKeys");
            }
            else
            {
                // The three calls are independent, so a failing lookup for one key does not stop
                // the other two.
                IsKeyPresent(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\BackupRestore\FilesNotToBackup");
                IsKeyPresent(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\BackupRestore\FilesNotToSnapshot");
                IsKeyPresent(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\BackupRestore\KeysNotToRestore");
            }
            
            return SdCmdTbl.Status.NoData;
        }
        
        /// <summary>
        /// Adds one test per call. Any exception from building the path or looking it up is
        /// swallowed, so that key gets no row at all rather than a Warning.
        /// </summary>
        private void IsKeyPresent(string keypath)
        {
            try
            {
                RegPath RegPath = new RegPath(@keypath);
                var regKey = Os.StRegKey.LookupByPath(Db, RegPath);

                if (Os.StRegKey.IsPresent(regKey))
                {
                    AddTest(new RptTestSingleCol("EPClient_RPI_MissingRegistryKeys_KeyCheck", SdRptTbl.StatusType.GoodStatus, LtString.Format("EPClient_RPI_MissingRegistryKeys_KeyCheck_Ok_LT", keypath)));
                }
                else
                {
                    AddTest(new RptTestSingleCol("EPClient_RPI_MissingRegistryKeys_KeyCheck", SdRptTbl.StatusType.Warning, LtString.Format("EPClient_RPI_MissingRegistryKeys_KeyCheck_Warning_LT", keypath)));
                }
            }
            catch (Exception) { }
        }

    }
}
