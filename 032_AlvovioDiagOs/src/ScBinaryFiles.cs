using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Gathers binary files and then copies whole files into the archive, keyed by item UID.
    /// </summary>
    public class ScBinaryFiles : FileCollectorBase<ScBinaryFile, ViewBinaryFileList, ViewTextFile>
    {
        /// <summary>
        /// QuickFix 1191393. If any of the FileElement<BinaryFile> in the Files collection have the "AllowMultipleArchivePaths" xml attributes set to "Yes", we need to add a link in
        /// the SDSS or SDB to ensure that we have "Multiple Archive Path" in the sdss/sdb.
        /// </summary>
        public bool AllowMultipleArchivePaths { get; set; }
        

        protected override void PostCollect(IFileInfoCollector collector)
        {
            // The progress controller is set before the base pass so base collection reports
            // through the same script progress.
            collector.ProgressController = this.ScriptProgress;
            base.PostCollect(collector);

            var uidDir = new Dictionary<Int64, string>();
            foreach (ScBinaryFile s in Items)
            {
                // Only items without initial data are copied whole here.
                if (!s.HasInitialData)
                {
                    foreach (Int64 uid in s.ItemUIDs)
                    {
                        // A per-UID archive directory overrides the item-wide DirInArchive.
                        if (!s.DirInArchiveMap.TryGetValue(uid, out var result))
                            result = s.DirInArchive;

                        // An empty directory is normalised to null so the collector treats it the
                        // same as no directory.
                        if (result == "")
                            result = null;

                        // A UID seen in several items keeps the directory of the last one.
                        uidDir[uid] = result;
                    }
                }
            }

            // Skips the whole-file pass and leaves progress alone when nothing qualifies.
            if (uidDir.Count != 0)
            {
                this.ResetProgress(ProgressModeType.Percent, "IndexingFilesForCompression_LT", uidDir.Count, 1);

                // QuickFix 1191393
                collector.AllowMultipleArchivePaths = AllowMultipleArchivePaths;

                collector.CollectWholeFiles(uidDir, SendByteProgress);
            }
        }

        /// <summary>
        /// Callback for the whole-file copy; UInt64.MaxValue in either argument means that value is
        /// unchanged this call.
        /// </summary>
        private bool SendByteProgress(UInt64 pos, UInt64 range)
        {
            if (range != UInt64.MaxValue)
                this.SetProgressRange((Int64)range);
            if (pos != UInt64.MaxValue)
                this.SetProgressValue((Int64)pos);

            // CheckForCancel signals cancellation by throwing; any exception becomes false, which
            // tells the collector to stop.
            try
            {
                this.CheckForCancel();
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Protected Override Properties

        protected override string ProgressText { get { return "CollectBinaryFiles_LT"; } }

        #endregion
    }

    

    /// <summary>
    /// The ScBinaryFilesByConfig class defines the Files element in the Script Element. Its underlying objects are
    /// a list of script files with paths that are expanded by a specified external Config file using the related name parsing and mapping information.
    /// </summary>
    public class ScBinaryFilesByConfig: ScBinaryFiles
    {
        /// <summary>
        /// Gets or sets the deliminator.
        /// </summary>
        /// <value>The deliminator.</value>
        public String Deliminator {get; set;}
        
        /// <summary>
        /// Gets or sets the config files.
        /// This object allows us to retrieve the custom Ptr Name parser function.
        /// </summary>
        /// <value>The config files.</value>
        public List<ScFileFromConfigFileItem> ConfigFiles {get; set;}
        
        private bool _HasPathBeenExpanded;
        private bool _IsExpandedPathValid;
        private string _ExpandedPath;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ScBinaryFilesByConfig"/> class.
        /// </summary>
        public ScBinaryFilesByConfig()
            : base()
        {
            ConfigFiles =  new List<ScFileFromConfigFileItem>();
        }
        
        /// <summary>
        /// Expands the path.
        /// </summary>
        /// <param name="item">The item.</param>
        protected override void ExpandPath(ScBinaryFile item)
        {
            // The expanded path is resolved once per instance and reused for every item.
            if (_HasPathBeenExpanded == false)
            {
                this.SetExpandedPath();
            }
            
            if (_IsExpandedPathValid)
            {
                // Every occurrence of Deliminator in the item path is replaced; when parsing
                // failed, paths are left unexpanded.
                item.Path = item.Path.Replace(Deliminator, _ExpandedPath);
            }
        }
        
        /// <summary>
        /// Sets the expanded path.
        /// </summary>
        private void SetExpandedPath()
        {
            // Exactly one config file is required; zero or several throw, which also leaves the
            // path unexpanded so the check repeats on the next item.
            if (this.ConfigFiles.Count == 1)
            {
                ScFileFromConfigFile scriptFileFromParentConfig = new ScFileFromConfigFile();
                try
                {
                    ((ScriptCmd)scriptFileFromParentConfig).SetDirectCmd(new ObjectName(), (ScriptCmd)this);
                    // Marked expanded before parsing, so a failed parse is not retried.
                    this._HasPathBeenExpanded = true;
                    
                    this._IsExpandedPathValid = scriptFileFromParentConfig.ParseLogPath(this.ConfigFiles[0], out this._ExpandedPath); 
                    
                }
                finally
                {
                    ((ScriptCmd)scriptFileFromParentConfig).ClearDirectCmd();
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("ScBinaryFilesByConfig.ConfigFiles requires 1 config file, but there are {0} config files", this.ConfigFiles.Count));
            }
        }
      
        
    }

   
}
