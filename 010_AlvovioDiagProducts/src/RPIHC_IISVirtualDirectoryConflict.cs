/*
 * Reports whether the manager's IIS virtual directory names are taken by directories pointing
 * elsewhere. Two nullable flags carry state from Run to Title. is_iis_installed is set by
 * IsIISInstalled, and only a true value lets DirectoryNameConflict run. That method scans every
 * IIS "Path" property, resolves its parent directory, and compares the directory name with the
 * known names. Title checks the flags in order, so an unknown or missing IIS hides the conflict
 * state.
 */
using System;
using System.Collections.Generic;

using System.IO;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPIHC_IISVirtualDirectoryConflict : Reporter
    {
        public override String TitleForReporting
        {
            get { return "Are the Alvovio Endpoint Protection Manager Virtual Directories in IIS being used by other applications?"; }
        }
        public override String ShortName { get { return "EPConsole"; } }
        public override CategoryType Category { get { return CategoryType.UsageProblem; } }
        public override String Overview
        {
            get { return "EPConsole_RPIHC_IISVirtualDirectoryConflict_Overview_LT"; }
        }
        public override String Problem { get { return String.Empty; } }
        public override String Title
        {
            get
            {
                // Order matters: IIS state first, then conflict. Null means that check failed or
                // never ran.
                if (is_iis_installed == null)
                {
                    return "EPConsole_RPIHC_IISVirtualDirectoryConflict_Title_IISUnknown_LT";
                }
                else if (false == is_iis_installed)
                {
                    return "EPConsole_RPIHC_IISVirtualDirectoryConflict_Title_NoIIS_LT";
                }

                if (is_conflict == null)
                {
                    return "EPConsole_RPIHC_IISVirtualDirectoryConflict_Title_ConflictUnknown_LT";
                }
                else if (false == is_conflict)
                {
                    return "EPConsole_RPIHC_IISVirtualDirectoryConflict_Title_NoConflict_LT";
                }
                return "EPConsole_RPIHC_IISVirtualDirectoryConflict_Title_Conflict_LT";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>
                {
                    base.NewKb("EPConsole_RPIHC_IISVirtualDirectoryConflict_KBTitle_LT", 0, "EPConsole_RPIHC_IISVirtualDirectoryConflict_KBPurpose_LT", "TECH92111"),
                };
            }
        }

        /// <summary>
        /// True or false from the install check; stays null if that check threw.
        /// </summary>
        System.Nullable<Boolean> is_iis_installed = null;
        /// <summary>
        /// Null until a directory resolves, or after a failure. False once a directory resolves
        /// without conflict. True once any conflict is found, and it stays true.
        /// </summary>
        System.Nullable<Boolean> is_conflict = null;

        public override SdCmdTbl.Status Run()
        {
            this.IsIISInstalled();
            // A null from a failed install lookup also skips the scan, leaving is_conflict null.
            if (is_iis_installed == true)
            {
                this.DirectoryNameConflict();
            }
            return SdCmdTbl.Status.Done;
        }

        private void IsIISInstalled()
        {
            try
            {
                if (SdProd.IsInstalled(this.Db, "MsftIIS"))
                {
                    this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Ok, "EPConsole_RPIHC_IISVirtualDirectoryConflict_IsIISInstalled_True_LT"));
                    is_iis_installed = true;
                }
                else
                {
                    this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Error, "EPConsole_RPIHC_IISVirtualDirectoryConflict_IsIISInstalled_False_LT"));
                    is_iis_installed = false;
                }
            }
            catch (System.Exception)
            {
                this.AddTest(new RptTestSingleCol("IsIISInstalled", SdRptTbl.StatusType.Unknown, "EPConsole_RPIHC_IISVirtualDirectoryConflict_IsIISInstalled_NoData_LT"));
            }
        }

        private void DirectoryNameConflict()
        {
            // Takes every IIS property named "Path". An empty list leaves is_conflict null, which
            // gives the ConflictUnknown title.
            List<IISProperty> pathList = IISProperty.LookupByName(this.Db, "Path");

            string[] vDirNames = EPConsoleVDirs.VDirNames;
            bool isAppInstalled = SdProd.IsInstalled(this.Db, "EPConsole");
            foreach (IISProperty path in pathList)
            {
                String dirName = string.Empty;
                String dirPath = string.Empty;
                try
                {
                    // ParentId links the Path property to its directory row. A lookup failure
                    // jumps to the catch for this property only.
                    IISDir dir = IISDir.LookupByRowId(this.Db, path.ParentId);
                    dirName = dir.Name;
                    dirPath = dir.Path;

                    // Once true, no later directory can clear it. Otherwise a resolved directory
                    // sets false, even after an earlier failure reset it to null. Example:
                    // directories that resolve, throw, resolve give false, null, false.
                    if (is_conflict != true)
                    {
                        is_conflict = false;
                    }
                    foreach (string name in vDirNames)
                    {
                        // Compares the lowercased name exactly, so entries in VDirNames only match
                        // if they are lowercase.
                        if (dirName.ToLower().Equals(name))
                        {
                            if (isAppInstalled)
                            {
                                // Looked up per matching directory inside the try, so a failure
                                // here is handled like a directory lookup failure.
                                String selfPath = FsRegMap.GetPath(this.Db, "EPConsole.Folder.TargetDir").ToLower();
                                //Allow vir dir pointing to current installed application.
                                if (path.Value.ToLower().Contains(selfPath))
                                {
                                    this.AddTest(new RptTestSingleCol("DirectoryNameConflict", SdRptTbl.StatusType.Info,
                                        LtString.Format("EPConsole_RPIHC_IISVirtualDirectoryConflict_DirectoryNameConflict_False_LT", dirName, dirPath)));
                                }
                                else
                                {
                                    this.AddTest(new RptTestSingleCol("DirectoryNameConflict", SdRptTbl.StatusType.Error,
                                        LtString.Format("EPConsole_RPIHC_IISVirtualDirectoryConflict_DirectoryNameConflict_True_LT", dirName, dirPath)));
                                    is_conflict = true;
                                }
                            }
                            else
                            {
                                // Without the product installed, any directory with a matching
                                // name counts as a conflict.
                                this.AddTest(new RptTestSingleCol("DirectoryNameConflict", SdRptTbl.StatusType.Error,
                                    LtString.Format("EPConsole_RPIHC_IISVirtualDirectoryConflict_DirectoryNameConflict_True_LT", dirName, dirPath)));
                                is_conflict = true;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    // A failure keeps a conflict already found, but otherwise marks the result
                    // unknown.
                    if (is_conflict != true)
                    {
                        is_conflict = null;
                    }
                }
            }
        }
    }
}
