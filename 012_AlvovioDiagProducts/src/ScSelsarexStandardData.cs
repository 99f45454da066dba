using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collects file paths for InternetSecurity and other regulare files if they do not change during scans
    /// Collects files which have timestamp or any such consistant changes
    /// </summary>
    public class ScSelsarexStandardData : Collector
    {
        /// <summary>
        /// Set on each run from the product GUID and used to build the data directory path and the
        /// registry-based install paths.
        /// </summary>
        private string _SiloId;
        
        public override SdCmdTbl.Status Run()
        {
            try
            {
                // Without a product GUID neither path can be built, so the collector logs a
                // warning and skips instead of failing.
                if(ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting == null || 
                    String.IsNullOrEmpty(ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting.Prod_GUID))
                {
                    this.LogSiloNotFound();
                    return SdCmdTbl.Status.Skipped;
                }

                _SiloId = ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting.Prod_GUID;
                
                var directories = new ScDirs() { Name = this.Name };
                directories.Items.Add(this.GetDirectories());
                directories.DirectCmd(new ObjectName(this), this.Name);
                var dirCmdStatus = directories.CmdStatus;

                var binaryFiles = this.GetBinaryFiles();
                binaryFiles.DirectCmd(new ObjectName(this), this.Name);

                // When the two statuses differ, the result that is not Succeeded is returned; when
                // they match, that shared status is returned.
                if (dirCmdStatus != binaryFiles.CmdStatus)
                {
                    if (dirCmdStatus != SdCmdTbl.Status.Succeeded)
                        return dirCmdStatus;

                    if (binaryFiles.CmdStatus != SdCmdTbl.Status.Succeeded)
                        return binaryFiles.CmdStatus;
                }

                return dirCmdStatus;
            }
            catch (Exception e)
            {
                e.ReportToAlvovio(this.Db);
                return SdCmdTbl.Status.Error;
            }
        }
        private void LogSiloNotFound()
        {
            this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "ScSelsarexStandardData : siloId not found."));
        }

        /// <summary>
        /// get directories and files which don't change during scans
        /// </summary>
        /// <returns></returns>
        private ScDir GetDirectories()
        {
          // Collects only the files in the product's data folder under common application data,
          // using the 64-bit view.
          ScDir SevDataDir = new ScDir
            {
                Collect = CollectType.Files, 
                CollectFiles = true, 
                ExpandBy = ExpandBy.Generic, 
                SystemView = Framework.SystemView.X64, 
                Path = "%CommonApplicationData%\\Selsarex\\" + _SiloId
            };
            
           return SevDataDir;
        }

        /// <summary>
        /// get file paths of regulare exes that do not change during scans
        /// </summary>
        /// <returns></returns>
        private ScBinaryFiles GetBinaryFiles()
        {
            var binaryFiles = new ScBinaryFiles() { Name = this.Name };

            foreach (var path in _AddToBinFilesPaths)
            {
                AddToBinFiles(binaryFiles, path);
            }

            return binaryFiles;
        }

        /// <summary>
        /// add file paths of regular exes that do not change during scans
        /// </summary>
        /// <param name="binFiles"></param>
        /// <param name="path"></param>
        private void AddToBinFiles(ScBinaryFiles binFiles, String path)
        {
            // Paths are expanded with InstDirPortable, which resolves the registry-based
            // INSTALLDIR placeholder in each pattern.
            var binaryFile = new ScBinaryFile()
            {
                ExpandBy = ExpandBy.InstDirPortable,
                SystemView = Framework.SystemView.X64, 
                Path = string.Format(path, _SiloId)
            };
            
            binFiles.Items.Add(binaryFile);
        }

        // scan dat file that are not associated with active or inactive threats
        private readonly List<String> _AddToBinFilesPaths = new List<string>()
        {
            "%HKLM\\Software\\Selsarex\\{0}\\Common Client\\PathExpansionMap\\INSTALLDIR%\\*.dat",
            "%HKLM\\Software\\Selsarex\\{0}\\Common Client\\PathExpansionMap\\INSTALLDIR%\\ccGEvt\\Global\\*.dat",
            "%HKLM\\Software\\Selsarex\\{0}\\Common Client\\PathExpansionMap\\INSTALLDIR%\\ccGLog\\*.dat",
            "%HKLM\\Software\\Selsarex\\{0}\\Common Client\\PathExpansionMap\\INSTALLDIR%\\Jobs\\*.dat",
            "%HKLM\\Software\\Selsarex\\{0}\\Common Client\\PathExpansionMap\\INSTALLDIR%\\*.bak"

        };
    }
}
