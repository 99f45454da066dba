using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

using Alvovio.Diag;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using System.IO;
using FileInfo = Alvovio.Diag.Os.FileInfo;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This class defines the collection for product files.
    /// </summary>
    public class ScHotFixes : Collector
    {

        private List<string> EVComponents { get; set; }

        /// <summary>
        /// This is used in upgrade assessment to show progress%
        /// </summary>
        public override string ProgressOperation 
        {
            get
            {
                return "ScHotFixes_LT";
            }
        }

        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status result = SdCmdTbl.Status.STATUS_INTERNAL_ERROR;

            // The hotfix view is added before any files are scanned, so it is added even if the
            // scan later fails.
            GetCHFDetails();
            EVComponents = new List<string>();
            string env = Environment.GetEnvironmentVariable("PATH");

            // PATH is split on semicolons and empty entries are dropped. If PATH is unset, env is
            // null and Split throws before the null check below.
            string[] pathfolders = env.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (pathfolders != null)
                {
                    foreach (string folder in pathfolders)
                    {
                        ScanEnvironmentPath(folder);
                    }
                }

            // Look in the install folder for all files and see if there any EV CHF files..
            string installPath = FsRegMap.GetPath(this.Db, "EV.InstallPath");

                // An unreadable install path is logged inside ScanInstallPath, and the grid views
                // are still written afterwards.
                ScanInstallPath(installPath);

                Sql sql = new Sql(this.Db, FsFileVersion.ToString());
                sql.AddFields(new string[] { FsDirectories.Path_LTH.ToString(), FsFiles.Filename_LTH.ToString(), FsFileVersion.FileVersion_LTH.ToString() });
                sql.Join(Sql.JoinType.Inner, FsFiles.UID, FsFileVersion.FileUIDFK);
                sql.Join(Sql.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                sql.Where = new SqlWhere("ProductName_LTH ='Enterprise Vault'");
                // A file is listed as hotfixed only when its file version differs from the product
                // version, so a hotfix that keeps the same version string is not listed.
                sql.Where.And<string>(FsFileVersion.FileVersion_LTH, SqlWhere.Operator.NOTEQUALS, SdProd.GetVersion(this.Db, "EV"));  // Only show the files that have CHFs applied to them.
                new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EV_LT\\HotfixInfo_LT\\HotFixes_LT").Write(this.Db);

                sql = new Sql(this.Db, FsFileVersion.ToString());
                sql.AddFields(new string[] { FsDirectories.Path_LTH.ToString(), FsFiles.Filename_LTH.ToString(), FsFileVersion.FileVersion_LTH.ToString() });
                sql.Join(Sql.JoinType.Inner, FsFiles.UID, FsFileVersion.FileUIDFK);
                sql.Join(Sql.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                sql.Where = new SqlWhere("ProductName_LTH ='Enterprise Vault'");
                new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EV_LT\\AllFiles_LT\\FileVersion_LT").Write(this.Db);

            // result is never changed, so this method always returns STATUS_INTERNAL_ERROR.
            return result;
        }

        /// <summary>
        /// Adds the view that shows the cumulative hotfix details.
        /// </summary>
        private void GetCHFDetails()
        {
            EVUtils.AddFlowDocView(this.Db, "Alvovio.Diag.Framework.EVCHF", "Alvovio.Diag.Products.ViewDocs.CHF.xaml", "DataByApplication_LT\\Alvovio_LT\\EV_LT\\HotfixInfo_LT\\CHF_LT");
        }
        
        /// <summary>
        /// Scan all the PATH environment and see if there is a file that indicates this is an Enterprise Vault
        /// 
        /// For example, in PATH you may see the vsapi.dll
        /// </summary>
        /// <param name="dirPath"></param>
        private void ScanEnvironmentPath(string dirPath)
        {
            try
            {
                string[] files = Directory.GetFiles(dirPath);
                if (files == null)
                    return;

                foreach (string file in files)
                {
                    // Catch all .exe, .dll only.
                    if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) 
                        || file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        // Look in the ProdctName tag for EV/Enterprise Vault
                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file);
                        // The PATH scan collects only files whose product name or internal name
                        // identifies the product, because PATH folders hold unrelated binaries.
                        if (fvi != null)
                        {
                            if (!String.IsNullOrEmpty(fvi.ProductName) && fvi.ProductName.Equals("Enterprise Vault"))
                                FileInfo.CollectValue(this.Db, file, SystemView.Registry32);
                            else if (!String.IsNullOrEmpty(fvi.InternalName) && fvi.InternalName.Equals("EnterpriseVault"))
                                FileInfo.CollectValue(this.Db, file, SystemView.Registry32);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Nut here, do nothing
            }
        }

        /// <summary>
        /// Scan a given directory for a file/dir with certain characteristics like .exe, dlls etc., 
        /// </summary>
        /// <param name="dirPath"></param>
        private void ScanInstallPath(string dirPath)
        {
            try
            {
                string[] files = Directory.GetFiles(dirPath);
                if (files == null)
                    return;

                foreach (string file in files)
                {
                    // Catch all .exe, .dll only.
                    if ( file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) 
                        || file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        // Every exe and dll under the install path is collected regardless of
                        // version info; the grid queries filter by product name later.
                        FileInfo.CollectValue(this.Db, file, SystemView.Registry32);
                    }
                    
                }

                // Scan for the Subdir
                files = Directory.GetDirectories(dirPath);
                foreach (string dir in files)
                {
                    // Skip the Converters folder. Too many .exe and .dll files cause performance problem.
                    if ((dir + "\\").Contains("\\Converters\\"))
                        continue;
                    ScanInstallPath(dir);
                    
                }
            }
            catch (Exception e)
            {
                // An error logs and stops the scan of this folder only; sibling folders handled by
                // the caller are still scanned.
                new CmdLogEntry(
                    new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, e.Message).Write(this.Db);
            }
        }
    }
}
