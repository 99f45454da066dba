/*
 * Reads backup-to-disk folder paths from the BEDB, then collects each folder's contents plus its
 * Changer.cfg and Folder.cfg files, writing a separate view for each set. Run calls GetB2DFolders
 * first, because both enumeration steps consume its list. Each step catches and logs its own
 * exceptions and does nothing when the list is empty. Errors are only logged, so they do not
 * change the status that Run returns.
 */
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products.BEDB;

namespace Alvovio.Diag.Products
{
    public class ScEnumB2DContents : Collector
    {
        public Framework.CollectType CollectType { get; set; }

        public bool CollectFiles { get; set; }

        /// <summary>
        /// Starts UnSet; Run turns it into Success when nothing else has set it.
        /// </summary>
        private Tables.SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.UnSet;

        protected override bool AddNameToSource { get { return true; } }

        public override Tables.SdCmdTbl.Status Run()
        {
            // On failure this returns whatever folders were gathered before the exception,
            // possibly none.
            List<string> ListOfB2DFolders = GetB2DFolders();
            EnumB2DPaths(ListOfB2DFolders);
            EnumB2DConfigFiles(ListOfB2DFolders);

            if (_CmdStatus == SdCmdTbl.Status.UnSet)
                _CmdStatus = SdCmdTbl.Status.Success;

            return _CmdStatus;
        }

        internal List<string> GetB2DFolders()
        {
            List<string> listOfB2DFolders = new List<string>();
            try
            {
                {
                    // Runs the BEDB backup-to-disk command directly under this collector's name.
                    // It comes first because the lookup below reads BEDB_BtoD rows from Db.
                    var sc = new ScBEDB();
                    sc.Name = this.Name;
                    sc.BEDB_Commands.Add(new Sc_BEDbBtoD());
                    sc.DirectCmd(new ObjectName(), this.Name, null);

                    // Keeps only rows whose device GUID is not a single space.
                    SqlWhere where = new SqlWhere();
                    where.And(BEDB_BtoDTbl.BEDB_BtoD_DevGUID_LTH, SqlWhere.Operator.IsNot, " ");
                    // Each row's DevPath becomes one folder entry; duplicate paths are not
                    // removed.
                    List<BEDB_BtoD> listofBEDCatalogs = new List<BEDB_BtoD>(BEDB_BtoD.LookupList(Db, where));
                    foreach (var catalog in listofBEDCatalogs)
                        listOfB2DFolders.Add(catalog.DevPath);
                }
            }
            catch (System.Exception ex)
            {
                Log(new CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "Exception Caught in GetB2DFolders(): " + ex.ToString() + '\n' + ex.ToString()));
            }
            return listOfB2DFolders;
        }

        internal void EnumB2DPaths(List<string> B2DPaths)
        {
            try
            {
                // An empty list skips both the collection and the view.
                if (B2DPaths.Count > 0)
                {
                    var collect = new ScDirs();
                    collect.Name = this.Name;
                    {
                        // The group name ties the collected directories to the view written below.
                        string group = "BackupExecB2DDirs";
                        collect.Groups.Add(group);

                        foreach (var p in B2DPaths)
                        {
                            var scFolder = new ScDir();
                            scFolder.Path = p;
                            scFolder.SystemView = SystemView.NoWow64Redirect;
                            scFolder.ExpandBy = Expand.By.None;
                            // Every folder inherits this collector's CollectType and CollectFiles
                            // settings.
                            scFolder.Collect = this.CollectType;
                            scFolder.CollectFiles = this.CollectFiles;
                            collect.Items.Add(scFolder);
                        }

                        // The collection runs before the view is written, so the view covers what
                        // was just gathered.
                        collect.DirectCmd(new ObjectName(), this.Name, null);

                        {
                            const string viewPath = @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BackupToDisk_LT\Files_LT";
                            var view = new ViewMultiDir();
                            view.Path = viewPath;
                            view.Groups.Add(group);
                            view.Source = new ObjectName();
                            view.Write(Db);
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                Log(new CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "Exception Caught in EnumB2DPaths(): " + ex.ToString() + '\n' + ex.ToString()));
            }
        }

        internal void EnumB2DConfigFiles(List<string> B2DPaths)
        {
            try
            {
                if (B2DPaths.Count > 0)
                {
                    var collect = new ScFiles();
                    collect.Name = this.Name;
                    string group = "BackupExecB2DConfigFiles";
                    collect.Groups.Add(group);

                    foreach (var p in B2DPaths)
                    {
                        var changerCfgFile = new ScFile();
                        // The path is formed by appending a backslash and the file name, so D:\B2D
                        // gives D:\B2D\Changer.cfg.
                        changerCfgFile.Path = p + @"\Changer.cfg";
                        changerCfgFile.SystemView = SystemView.NoWow64Redirect;
                        changerCfgFile.ExpandBy = Expand.By.None;
                        changerCfgFile.AutoError = ScriptItem.ErrorHandling.Nothing;
                        collect.Items.Add(changerCfgFile);

                        var folderCfgFile = new ScFile();
                        folderCfgFile.Path = p + @"\Folder.cfg";
                        folderCfgFile.SystemView = SystemView.NoWow64Redirect;
                        folderCfgFile.ExpandBy = Expand.By.None;
                        folderCfgFile.AutoError = ScriptItem.ErrorHandling.Nothing;
                        collect.Items.Add(folderCfgFile);
                    }

                    // Both config files for every folder are gathered in this single collection
                    // run.
                    collect.DirectCmd(new ObjectName(), this.Name, null);

                    {
                        const string viewPath = @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BackupToDisk_LT\ConfigFiles_LT";

                        // Config files are listed in a binary file view, filtered to this step's
                        // group.
                        var view = new ViewBinaryFileList();
                        view.Path = viewPath;
                        view.Groups.Add(group);
                        view.Source = new ObjectName();
                        view.Write(Db);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(new CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "Exception Caught in EnumB2DConfigFiles(): " + ex.ToString() + '\n' + ex.ToString()));
            }
        }
    }
}
