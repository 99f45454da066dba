/*
 * Builds a list of directories (B2D device paths, plus the PDDE folder when that feature is
 * installed) marked as ExcludeSEP exclusions, passes it to the RptExceptions base to check, and
 * then adjusts the report. Run fills the inherited Exceptions list before calling base.Run, so the
 * base call sees these entries. When the Symcfg32 product is not installed, the list is built
 * again and shown as an Info list of folders with a Warn status, or reported as an Error if it is
 * empty. Each helper catches and logs its own exceptions and returns what it has gathered, so a
 * failing lookup shortens the list instead of stopping the report.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
    public class RBP_BE_SEPExceptions : RptExceptions
    {
        #region Report Creation
        public override string ShortName
        {
            get { return "BE_MS"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.BackupandRestore; }
        }


        public override string Overview
        {
            get { return "RBP_BE_SEPExceptions_OV_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName src = new ObjectName(this, ShortName);
                return new List<RptKb>() { 
					new RptKb("RBP_BE_SEPExceptions_KBTitle_LT",src, 0, "RBP_BE_SEPExceptions_KBPurpose_LT","TECH181364")
				};
            }
        }

        #endregion

        #region Start Report
        public override Tables.SdCmdTbl.Status Run()
        {

            Tables.SdCmdTbl.Status retStatus = Tables.SdCmdTbl.Status.Success;
            RptTitleList.AddRange(new RptTitle[] {
					new RptTitle(Tables.SdRptTbl.StatusType.Pass, "RBP_BE_SEPExceptions_TitlePass_LT"),  
					new RptTitle(Tables.SdRptTbl.StatusType.Warn, "RBP_BE_SEPExceptions_TitleFail_LT"), 
					new RptTitle(Tables.SdRptTbl.StatusType.NotTested, "RBP_BE_SEPExceptions_Title_LT")
					});

            // The entries are added before base.Run so that the base call works on them.
            Exceptions.AddRange(GetBEExceptions());

            // Call the base first, this will check the syvenor av exlusion..
            retStatus = base.Run();

            // Without Symcfg32 the base result is overridden: status becomes Warn and the folders
            // are listed, or Error if none were found.
            if (!Tables.SdProd.IsInstalled(Db, Tables.SdProd.ProductShortName.Symcfg32.ToString()))
            {
                // The list is built again from the same queries rather than read back from
                // Exceptions.
                List<DirectoryExceptionToCheck> ItemsToExclude = GetBEExceptions();
                base.Status = Tables.SdRptTbl.StatusType.Warn;

                if (ItemsToExclude.Count > 0)
                {
                    ShowDirsToExclude(ItemsToExclude);
                }
                else
                {
                    AddTest(new RptTestSingleCol("IsSEPException", Tables.SdRptTbl.StatusType.Error, "RBP_BE_SEPExceptions_NoFolders_LT"));
                    base.Status = Tables.SdRptTbl.StatusType.Error;

                    // The command status stays Success here; only the report status records Error.
                    return Tables.SdCmdTbl.Status.Success;
                }
            }
            // Any base result other than Fail maps to Success.
            return (retStatus != Tables.SdCmdTbl.Status.Fail) ? Tables.SdCmdTbl.Status.Success : Tables.SdCmdTbl.Status.Fail;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Combines the B2D folders with the PDDE folder when RHC_PDDE_Postgresql reports that
        /// feature installed. If an exception is thrown, it is logged and the entries added before
        /// it are still returned. The result can therefore be empty, which Run treats as the Error
        /// case.
        /// </summary>
        internal List<DirectoryExceptionToCheck> GetBEExceptions()
        {
            // Build a list of folders to exclude.
            List<DirectoryExceptionToCheck> retList = new List<DirectoryExceptionToCheck>();

            try
            {
                // Add all B2D folders
                retList.AddRange(GetB2DFolders());

                if (new RHC_PDDE_Postgresql().PDDEFeatureInstalled())
                {
                    // Add de-dup folder
                    retList.Add(GetDeDupFolder());
                }
            }
            catch (Exception e)
            {
                Log(new Tables.CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "SepException - GetBEExceptions() " + e.ToString()));
            }

            return retList;
        }

        /// <summary>
        /// We have to exclude B2D folders aswell..
        /// </summary>
        /// <returns></returns>
        internal List<DirectoryExceptionToCheck> GetB2DFolders()
        {
            List<DirectoryExceptionToCheck> retList = new List<DirectoryExceptionToCheck>();

            try
            {
                // Keeps only rows whose device GUID is not a single space, then turns each row
                // into an exclusion entry for its DevPath.
                SqlWhere where = new SqlWhere();
                where.And(Tables.BEDB_BtoDTbl.BEDB_BtoD_DevGUID_LTH, SqlWhere.Operator.NotEqual, " ");
                List<BEDB_BtoD> B2DList = new List<BEDB_BtoD>(BEDB_BtoD.LookupList(Db, where));

                foreach (BEDB_BtoD b2d in B2DList)
                {
                    DirectoryExceptionToCheck entry = new DirectoryExceptionToCheck();
                    // Each entry covers the whole tree under DevPath, is not expanded by type, is
                    // an ExcludeSEP exclusion and is also tested against user exceptions.
                    entry.IncludeSubDirs = true;
                    entry.Value = b2d.DevPath;
                    entry.ExpandByType = Tables.Expand.By.None;

                    entry.ExcType = ExceptionType.ExcludeSEP;

                    entry.TestUserExceptions = true;

                    retList.Add(entry);
                }
            }
            catch (Exception e)
            {
                // On failure the entries built so far are returned, so the list may be partial.
                Log(new Tables.CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "SepException - GetB2DFolders() " + e.ToString()));
            }

            return retList;
        }

        internal DirectoryExceptionToCheck GetDeDupFolder()
        {
            // The entry is created before the try, so it is returned even if filling it fails. In
            // that case it may carry NDA expansion with Value unassigned, and ShowDirsToExclude
            // skips a null or empty Value.
            DirectoryExceptionToCheck entry = new DirectoryExceptionToCheck();
            try
            {
                // Unlike the B2D entries, this one is expanded by NDA, and its path comes from the
                // FsRegMap entry for the PDDE folder.
                entry.ExpandByType = Tables.Expand.By.NDA;
                entry.Value = Tables.FsRegMap.GetPath(Db, "BE.Folder.PDDE");
                entry.ExcType = ExceptionType.ExcludeSEP;
                entry.IncludeSubDirs = true;
                entry.TestUserExceptions = true;
            }
            catch (Exception e)
            {
                Log(new Tables.CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "SepException - GetDeDupFolder() " + e.ToString()));
            }
            return entry;
        }

        internal void ShowDirsToExclude(List<DirectoryExceptionToCheck> ItemsToExclude)
        {
            // Joins the non-empty values with newlines into one Info test. The counter i counts
            // every item, empty ones included, so the separator is left out only after the last
            // item of the list: values "A", "B", "" give "A\nB\n".
            string exToShow = "";
            int i = 0;

            foreach (DirectoryExceptionToCheck exTocheck in ItemsToExclude)
            {
                i++;
                if (!string.IsNullOrEmpty(exTocheck.Value))
                {
                    exToShow += exTocheck.Value;
                    if (i < ItemsToExclude.Count)
                        exToShow += '\n';
                }
            }

            AddTest(new RptTestSingleCol("IsSEPException", Tables.SdRptTbl.StatusType.Info,
                   LtString.Format("RBP_BE_SEPExceptions_NonSYVENOR_ExceptionCheck_LT", exToShow)));
        }

        #endregion
    }
}
