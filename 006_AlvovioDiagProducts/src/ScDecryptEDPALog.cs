/*
 * Decrypts an EDPA extension log with a native routine and then hands the decrypted copy to the
 * text-file collector, so it is gathered under this collector's name. Run finds the install
 * folder, calls the native decryptor from inside that folder, and points an ScTextFile at the
 * output file it expects there.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Products
{
    public class ScDecryptEDPALog : Collector
    {
        /// <summary>
        /// Native decryptor; it receives the folder this program runs from, the full log path, and
        /// whether the installed EDPA is version 14 or later.
        /// </summary>
        [DllImport("StLibC.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int DecryptEDPALogFile([MarshalAs(UnmanagedType.LPWStr)] string DLLPath, [MarshalAs(UnmanagedType.LPWStr)] string LogFilePath, bool isV14);  

        public override Tables.SdCmdTbl.Status Run()
        {
            try
            {
                Tables.SdCmdTbl.Status status = 0;
                string edpaInternalLog = FsRegMap.GetPath(Db, "EDPA.InstallPath");
                string logFile = Path.Combine(edpaInternalLog, "edpa_ext0.log");
                string currentDirectory = Directory.GetCurrentDirectory();
                // The working directory is switched to the install folder for the native call and
                // is set back right after it.
                Directory.SetCurrentDirectory(edpaInternalLog);
                DecryptEDPALogFile(Diag.Framework.App.Current.ExecutionDir, logFile, IsV14());
                Directory.SetCurrentDirectory(currentDirectory);

                ScTextFile scTextFile = new ScTextFile();
                // Name the decrypted output is expected under, next to the source log in the same
                // folder.
                scTextFile.Path = Path.Combine(edpaInternalLog, "edpa_ext0_deobfuscated.log");
                scTextFile.ExpandBy = Framework.ExpandBy.Disk;
                scTextFile.SystemView = Framework.SystemView.All;

                ScTextFiles scTextFiles = new ScTextFiles();
                scTextFiles.Items.Add(scTextFile);
                scTextFiles.Name = base.Name;
                scTextFiles.DirectCmd(new ObjectName(this), base.Name, null);

                return status;
            }
            catch(Exception e)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, e.Message); 
                return Tables.SdCmdTbl.Status.Error; 
            }            
        }

        private bool IsV14()
        {
            // Returns true when the recorded EDPA version compares at or above "14" under
            // SdVersion's own ordering.
            SdVersion edpaVer = new SdVersion(SdVersion.Type.Alvovio, Tables.SdProd.GetVersion(Db, "EDPA"));
            SdVersion v14 = new SdVersion(SdVersion.Type.Alvovio, "14");
            return edpaVer.CompareTo(v14) >= 0;
        }

        private void WriteViews()
        {
            Sql sql = new Sql(Db, Tables.DLPServerListTbl.ToString());
            sql.AddFields(Tables.DLPServerListTbl.Name_LTH.ToString(),
                          Tables.DLPServerListTbl.Host_LTH.ToString(),
                          Tables.DLPServerListTbl.Port_LTH.ToString(),
                          Tables.DLPServerListTbl.Channel_LTH.ToString());

            new ScGridView(sql, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\LPView_LT\EnforceView_LT\ServerList_LT").Write(Db);
        }
    }
}
