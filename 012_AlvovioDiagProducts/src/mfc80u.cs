/*
 * Collectors for one product's diagnostics. One gathers two registry keys under the product GUID,
 * one gathers the product's services, two file collectors add a WPP log view, one registers engine
 * minidump folders and writes a grid of .dmp files, and one downloads a PUP list and caches each
 * entry in the database. Most of them override Run, send any exception to the Db and return a
 * status. The file collectors hook PostCollect instead.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.DC;
using MsftOs = Microsoft.Win32;
using Reg = Alvovio.Diag.Framework.Win.RegKey;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Builds two key specs that collect keys only, in both system views and without expansion. It
    /// adds them to one ScRegKeys command, runs that command, and returns the command's own status.
    /// </summary>
    public class ScNISDateDefinitions: Alvovio.Diag.Framework.Collector
        {
            public override SdCmdTbl.Status Run()
            {
                try
                {
                    Alvovio.Diag.Os.ScRegKeys reg = new Alvovio.Diag.Os.ScRegKeys();
                    string prod_id = EPMP.CurrentProductSettings.Prod_GUID;

                    ScRegKey settings = new ScRegKey();
                    settings.SystemView = SystemView.Both;
                    settings.Collect = Os.ScRegKey.CollectType.Keys;
                    settings.ExpandBy = ExpandBy.Nothing;
                    settings.Key = @"HKLM\SOFTWARE\Selsarex\" + prod_id + @"\SharedDefs";

                    ScRegKey version = new ScRegKey();
                    version.SystemView = SystemView.Both;
                    version.Collect = Os.ScRegKey.CollectType.Keys;
                    version.ExpandBy = ExpandBy.Nothing;
                    version.Key = @"HKLM\SOFTWARE\Selsarex\" + prod_id + @"\ProductInfo";


                    reg.Keys.Add(settings);
                    reg.Keys.Add(version);

                    // Both specs must already be in reg.Keys, because the command processes
                    // whatever the list holds at this point.
                    reg.DirectCmd(new ObjectName(this), Name, null);

                    return reg.CmdStatus;

                }
                catch (Exception ex)
                {
                    ex.ReportToAlvovio(Db);
                    // Unlike the other collectors here, a failure returns Exception rather than
                    // Error.
                    return SdCmdTbl.Status.Exception;
                }
            }
	    }
    /// <summary>
    /// Collects the services listed in NISServices.CurrentServices.
    /// </summary>
    public class ScNISServices : Alvovio.Diag.Framework.Collector
    {
        public ScNISServices()
            : base()
        {
        }

        public override SdCmdTbl.Status Run()
        {
            try
            {
                ScServices Serv = new ScServices(NISServices.CurrentServices);
		        // When Name is null, the output is named from the product short name plus
		        // "SepServices". Run returns Success whatever DirectCmd did, unless it throws.
		        Serv.DirectCmd(new ObjectName(this), Name ?? EPMP.CurrentProductSettings.Prod_ShortName + "SepServices", null);

                return SdCmdTbl.Status.Success;
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio(Db);
                return SdCmdTbl.Status.Error;
            }
        }
    }
    /// <summary>
    /// After the base collection, adds a WPP log view only when the collector is in the
    /// "Selsarex.WppLogs" group and gathered at least one item. A null or empty ItemUIDs adds
    /// nothing.
    /// </summary>
    public class ScParseBinaryFilesForWPPLogs : ScBinaryFiles
    {
        protected override void PostCollect(IFileInfoCollector collector)
        {
            base.PostCollect(collector);

            if (Groups.Contains("Selsarex.WppLogs") && ItemUIDs != null && ItemUIDs.Count > 0)
            {               
                ViewBinaryFileList view = new ViewBinaryFileList{Path = @"\\\CollectedFiles_LT\WppLogs_LT"};
                view.Groups.Add("Selsarex.WppLogs");
                Views.Add(view);
            }
        }
    }

    /// <summary>
    /// Same view logic as the binary variant, built on ScFiles. It still adds a ViewBinaryFileList.
    /// </summary>
    public class ScParseFilesForWPPLogs : ScFiles
    {
        protected override void PostCollect(IFileInfoCollector collector)
        {
            base.PostCollect(collector);

            if (Groups.Contains("Selsarex.WppLogs") && ItemUIDs != null && ItemUIDs.Count > 0)
            {
                ViewBinaryFileList view = new ViewBinaryFileList { Path = @"\\\CollectedFiles_LT\WppLogs_LT" };
                view.Groups.Add("Selsarex.WppLogs");
                Views.Add(view);
            }
        }
    }

    public class ScProcessMiniDumps : Collector
    {
        public ScProcessMiniDumps() : base()
        {
        }

        public override SdCmdTbl.Status Run()
        {
            try
            {
                // Each engine name is resolved on its own, so a missing mapping for one does not
                // stop the other or the view.
                AddMinidumpPath("ENGINE_BYSH");
                AddMinidumpPath("ENGINE64_BYSH");

                CreateView();
                return SdCmdTbl.Status.Success;
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio(Db);
                return SdCmdTbl.Status.Error;
            }
        }

        /// <summary>
        /// Resolves an engine name through FsRegMap to a directory record, then passes that
        /// directory's native path to ScProcessAll with false. It returns silently if either lookup
        /// finds nothing.
        /// </summary>
        private void AddMinidumpPath(string engine)
        {
            FsRegMap mapRec = FsRegMap.Lookup(Db, SelsarexPaths.MakeKeyName(engine), FsRegMapTbl.LinkType.Reg, null);
            if (mapRec == null)
                return;

            IDirectoryInfo dirRec = DirectoryInfo.Lookup(Db, mapRec.DirId, null);
            if (dirRec == null)
                return;

            ScProcessAll.AddMinidumpPath(Db, dirRec.NativePath, false);
        }

        private void CreateView()
        {
            // Lists files with the ".dmp" extension, sorted by filename, with directory and
            // version columns, and writes the list as a grid view to the Db.
            Sql view = new Sql(Db, FsFiles.ToString());
            view.AddFields(
                    FsFiles.Filename_LTH,
                    FsDirectories.Path_LTH,
                    FsDirectories.Attributes_LTH,
                    FsFiles.Size_LTH,
                    FsFiles.TimeCreated_LTH,
                    FsFiles.TimeModified_LTH,
                    FsFiles.Error_LTHD,
                    FsFileVersion.FileVersion_LTH,
                    FsFileVersion.FileDescription_LTH,
                    FsFileVersion.CompanyName_LTH);

            view.Join(SqlInst.JoinType.Left, FsDirectories.ParentDirectory_LTH, FsFiles.ParentDirectory_LTH);
            // This is an inner join, so a .dmp file with no FsFileVersion row is left out of the
            // grid. The directory join is a left join and keeps files without a match.
            view.Join(SqlInst.JoinType.Inner, FsFileVersion.FileUIDFK, FsFiles.UID);
            view.AddOrderBy(FsFiles.Filename_LTH, SqlInst.OrderBy.Asc);
            SqlWhere where = new SqlWhere();
            where.And(FsFiles.Extension_LTH, SqlWhere.Operator.Equal, ".dmp");
            view.Where = where;

            ScGridView gridView = new ScGridView(view, new ObjectName(), @"DataByApplication_LT\Alvovio_LT\SCS_LT\ProcessMiniDumps_LT", "SdvData.Grid");
            gridView.Write(Db);
        }
    }
    /// <summary>
    /// One entry of the list returned by PupWebRequest.GetResponse.
    /// </summary>
    public class PupItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string version { get; set; }
        public string publisher { get; set; }
        public string kbLink { get; set; }
        public string uninstallRegKey { get; set; }
        public string uuid { get; set; }
        public bool enabled { get; set; }
    }
    public class ScPup : Collector
    {
            private const string UNINSTALL_KEY_FORMAT = "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}";
            /// <summary>
            /// Set by Run from the web response and read by ScanForPups. Null means no list was
            /// received.
            /// </summary>
            List<PupItem> m_lPups;
            public ScPup()
            {

            }
            public override SdCmdTbl.Status Run()
            {
                try
                {
                    ResetProgress(ProgressModeType.Linear, "RetrievingPupList_LT", 2, 1);
                    using (PupWebRequest request = new PupWebRequest())
                    {
                        bool success = false;
                        // Sends until a request succeeds or ShouldRetry returns false. For
                        // example, a failed first send with ShouldRetry true, then a successful
                        // second send, gives one retry progress step and exits with success true.
                        while (!(success = request.SendRequest()))
                        {
                            if (!request.ShouldRetry())
                                break;
                            IncrementProgress("RetrievingPupListRetry_LT", true);
                        }
                        // Returns Error once the retries run out.
                        if (!success)
                            return SdCmdTbl.Status.Error;

                        IncrementProgress();
                        m_lPups = request.GetResponse();
                        // ScanForPups returns false only for a null list, so any list that was
                        // received gives Success.
                        return ScanForPups() ? SdCmdTbl.Status.Success : SdCmdTbl.Status.Error;
                    }
                }
                catch(Exception ex)
                {
                    ex.ReportToDb(Db, "ScPup exception: \n");
                    return SdCmdTbl.Status.Error;
                }
            }
            /// <summary>
            /// Caches each listed PUP that is not yet in the Db, using registry data when it
            /// exists.
            /// </summary>
            private bool ScanForPups()
            {
                if (m_lPups == null)
                    return false;

                // One progress step per list item, labelled with the item's name.
                ResetProgress(ProgressModeType.Linear, "ScanningForPups_LT", m_lPups.Count, 1);
                foreach(PupItem pup in m_lPups)
                {
                    IncrementProgress(pup.name, false);
                    PupData cachedPup = PupData.RetrievePupFromDb(Db, pup.uuid);
                    // Items already cached, or with no uninstall key name, are skipped.
                    if(cachedPup == null && pup.uninstallRegKey != null)
                    {
                        try
                        {
                            // For example, an uninstallRegKey of "X" opens
                            // HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\X in the
                            // native view.
                            using (Reg uninstallKey = Reg.Open(string.Format(UNINSTALL_KEY_FORMAT, pup.uninstallRegKey), SystemView.Native))
                            {
								// With no such key, the list item's own data is saved, so the
								// entry is cached and skipped on later runs.
								if (uninstallKey == null)
                                {
                                    cachedPup = new PupData(pup);
                                    cachedPup.Save(Db);
                                    continue;
                                }
                                cachedPup = new PupData(pup.uuid, pup.kbLink, uninstallKey);
                                // The key exists but yields no product name, so the scan falls
                                // back to the list item's data.
                                if (string.IsNullOrEmpty(cachedPup.m_sProductName))
                                {
                                    cachedPup = new PupData(pup);
                                    cachedPup.Save(Db);
                                    continue;
                                }
                                cachedPup.Save(Db);
                            }
                        }
                        catch(System.ComponentModel.Win32Exception ex)
                        {
                            ex.ReportToDb(Db, "ScPup exception: \n");
                            // A Win32Exception ends the whole loop, so later items are not
                            // processed and the method still returns true. Other exceptions reach
                            // Run's catch.
                            break;
                        }
                    }
                }
                return true;
            }
    }
    /// <summary>
    /// Exposes a Db and a way to map a directory under a name for a given system view.
    /// </summary>
    interface ISelsarexProductWrite
    {
        Db Db { get; }

        void MapDir(SystemView view, string dir, string name);
    }
}

namespace Alvovio.Diag.Products.Report.Selsarex
{
    /// <summary>
    /// Exposes a service name, a process name and the related ScService list.
    /// </summary>
    public interface IServiceSettings
    {
        string ServiceName { get; }

        string ProcessName { get; }

        List<ScService> Services { get; }
    }
}
