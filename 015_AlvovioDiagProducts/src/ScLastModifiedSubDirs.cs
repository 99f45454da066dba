/*
 * After the base directory collection, finds the Firefox profile subdirectory with the latest
 * modification time under the roaming application data folder. Its UID is exposed through
 * LastModifiedDirectoryId. The path of that profile's extensions.json is written as the
 * FIREFOXEXTENSIONFILEPATH product variable, the name the NIS toolbar reporter reads for its
 * Firefox check.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.Expand;

namespace Alvovio.Diag.Products {
    public class ScLastModifiedSubDirs : ScDirs {
        public long LastModifiedDirectoryId { get; private set; }

        protected override void PostCollect(Alvovio.Help.DC.IFileInfoCollector collector) {
            base.PostCollect(collector);
            string firefoxProfilePath = Expand.Value(this.Db, ExpandBy.WindowsFolderVar, @"%ApplicationData%\Mozilla\Firefox\Profiles");
            if (string.IsNullOrEmpty(firefoxProfilePath))
                return;

            var firefoxProfileDir = Os.DirectoryInfo.LookupByPath(Db, firefoxProfilePath, SystemView.Native);
            if (firefoxProfileDir == null)
                return;

            var subDirs = firefoxProfileDir.GetSubdirs(SystemView.Native);
            Os.DirectoryInfo lastModifiedTime = null;
            // Keeps the later directory of each pair; because the comparison is strict, on equal
            // times the first directory enumerated wins.
            foreach (Os.DirectoryInfo dir in subDirs) {
                if (lastModifiedTime == null) lastModifiedTime = dir;
                else if (lastModifiedTime.TimeModified.CompareTo(dir.TimeModified) < 0) {
                    lastModifiedTime = dir;
                }
            }
            // With no subdirectories, LastModifiedDirectoryId keeps its value and no variable is
            // written.
            if (lastModifiedTime == null)
                return;

            LastModifiedDirectoryId = lastModifiedTime.UID;

            // write extension file path into sdprodvar
            string consumableFirefoxExtensionPath = lastModifiedTime.NativePath + @"\extensions.json";
            new SdProdVar(ShortName, "FIREFOXEXTENSIONFILEPATH", SdProdVarTbl.ValueType.String, consumableFirefoxExtensionPath).Write(Db);
        }
    }
}
