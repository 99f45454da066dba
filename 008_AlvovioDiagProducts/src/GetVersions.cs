/*
 * Collects version details for a fixed set of product files and writes them to Db as one
 * EPClientVersions list. Each table row is looked up in the script item list by its file name.
 * Only files that are present and resolve through FileInfo are added.
 */
using System;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    public class GetVersions : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Failure;

            // (Product, File Name) to get version info
            string[,] verInfo = { {"SymEvent", "SYMEVENT.SYS"}, {"SymEvent", "SYMEVENT64x86.SYS"},{"Auto-Protect User Mode Interface", "Srtsp32.dll"},
                {"Auto-Protect User Mode Interface","Srtsp64.dll"}, {"LiveUpdate", "LUALL.exe"}, {"LiveUpdate","SepLiveUpdate.exe"} };

            EPClientVersions versionList = new EPClientVersions();

            for(int i = 0; i < verInfo.GetLength(0); i++)
            {
                try
                {
                    ScriptItem si;
                    // Column 1, the file name, is the lookup key; column 0 is the product label
                    // stored with it.
                    string key = verInfo[i,1];
                    if (this.ScriptItemList.TryGetValue(key, out si))
                    {
                        ScFile sif = si as ScFile;
                        IFileInfo fileInfo = Os.FileInfo.Lookup(Db, sif.FileUID);
                        versionList.VersionList.Add(new EPCVersion(verInfo[i, 0], verInfo[i, 1], fileInfo.NativePath, fileInfo.Version.Version));
                    }
                }
                catch
                {
                    // A failure on one row skips only that row; the remaining files are still
                    // processed.
                    continue;
                }
            }
            if (versionList.VersionList.Count > 0) {

                status = SdCmdTbl.Status.Success;
            }
            else {
                status = SdCmdTbl.Status.NoData;
            }
            // The list is written even when it is empty, in which case the status is NoData.
            versionList.Write(Db);
            return status;
        }
    }
}
