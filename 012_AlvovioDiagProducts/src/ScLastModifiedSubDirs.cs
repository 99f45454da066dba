using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Windows.Forms;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Finds most recently modified/created sub directory in "%ApplicationData%\Mozilla\Firefox\Profiles" directory.
    /// Then adds the path to specified fie - extensions.json to product variables, to be scanned in main collector.
    /// 
    /// </summary>
    public class ScLastModifiedSubDirs : ScDirs
    {
         /// <summary>
         /// Stays 0 when no Firefox profile directory is found.
         /// </summary>
         public Int64 LastModifiedDirectoryId { get; private set; }

        protected override void PostCollect(IFileInfoCollector collector)
        {
            // The base collection has to finish first so the profile directory and its
            // subdirectories can be looked up in the database.
            base.PostCollect(collector);
            
            
            var appdataDir = Expand.Value(Db, ExpandBy.Generic, "%ApplicationData%");

            // Only the Mozilla folder is checked here; a missing Profiles folder ends the method
            // quietly without a log entry.
            if(!System.IO.Directory.Exists(appdataDir + "\\Mozilla"))
            {
                
                this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Firefox installation directory not found"));
                return;
            }
           
            // Firefox user profile path
            var firefoxProfilePath = Expand.Value(Db, ExpandBy.Generic,
                @"%ApplicationData%\Mozilla\Firefox\Profiles");
            if (String.IsNullOrEmpty(firefoxProfilePath)) return;

            var firefoxProfileDirectory = DirectoryInfo.LookupByPath(Db, firefoxProfilePath, SystemView.X64);
            if (firefoxProfileDirectory == null) return;

            var firefoxSubDirIDs = firefoxProfileDirectory.GetSubdirs(Framework.SystemView.X64);

            // Traverses the profile path to find most recently modified directory - based on file date

            IDirectoryInfo mostRecentSubDir = null;
           
            // Uses a strict comparison, so on a tie the first subdirectory found is kept.
            foreach (var dirInfo in firefoxSubDirIDs)
            {
                if (mostRecentSubDir == null)
                {
                    mostRecentSubDir = dirInfo;
                   
                }
                else if (mostRecentSubDir.TimeModified.CompareTo(dirInfo.TimeModified) < 0)
                    mostRecentSubDir = dirInfo;
            }

            if (mostRecentSubDir == null) return;

            LastModifiedDirectoryId = mostRecentSubDir.UID;




            // setting the extensions json path in Product variables
            (new SdProdVar(this.ShortName, "FIREFOXEXTENSIONFILEPATH", SdProdVarTbl.ValueType.Expandable, mostRecentSubDir.NativePath + @"\extensions.json")).Write(Db);

        }

    }

}
