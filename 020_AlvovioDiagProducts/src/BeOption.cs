/*
 * Models one checkbox in a list of Backup Exec collection options, each tied to a script resource
 * inside a resource file. Property setters raise change notifications for a bound UI. The
 * constructor looks up the script and, when it is marked AlwaysRun, forces the option checked and
 * disabled. CreateBeOptionList builds the fixed option list and pre-checks entries from the chosen
 * scan categories and from whether debugging is enabled for "BE_MS". Save then enables each
 * checked and enabled option's script for "BE_MS" and "BE_RA".
 */
using System.Collections.Generic;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    [Localize]
    public class BeOption : NotifyPropertyChanged
    {
        public enum OptionType
        {
            BEDiag,
            DebugLog,
            JobLog,
            AllEventLogs,
            IDR,
            CrashDump_Be,
            CrashDump_Win,
            Dir_B2D,
            PDDE_logs,
            Dir_PDDE,
            BEDB_BAK,
            BE_Catalogs,
            Header
        }

        bool _IsChecked;
        bool _IsEnabled;

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // Also raises a change for IsEnabledAndWritable, so bindings re-read it whenever
                // the check state changes.
                _IsChecked = value;
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("IsEnabledAndWritable");
            }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// True if this option is enabled and not read only.
        /// </summary>
        /// <remarks>
        ///  This serves as a work around so we can force a check box
        ///  and its corresponding script always to appear as checked
        ///  and to be run.
        /// </remarks>
        public bool IsEnabledAndWritable { get { return IsEnabled && !IsReadOnly; } }


        /// <summary>
        /// A plain property with no notification; it only matters through IsEnabledAndWritable.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// If true, causes this to be checked instead of the normal default.
        /// </summary>
        public bool AutoSelect { set { IsChecked = IsChecked || value; } }

        public string ResourceFile { get; set; }

        public LtString Text { get; set; }

        public OptionType Type { get; set; }

        public string ResourceName { get; set; }

        public BeOption(OptionType type, LtString text, string resourcename, string resourcefile)
        {
            Type = type;
            Text = text;
            ResourceName = resourcename;
            ResourceFile = resourcefile;
            // Enabled by default; the lookup below may override this.
            IsEnabled = true;
            try
            {
                // Any failure in opening the database or in the lookup is swallowed, leaving the
                // option enabled and unchecked.
                using (var db = App.Current.Sdb.OpenDb())
                {
                    SdProdScriptFile script = SdProdScriptFile.LookupByResourceName(db, resourcefile, resourcename);
                    // An AlwaysRun script is shown checked and cannot be unticked, because the
                    // option is disabled.
                    if (script != null && script.Status == SdProdScanTbl.StatusType.AlwaysRun)
                    {
                        IsEnabled = false;
                        IsChecked = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Accepts by default; a derived type may override this to ask the user first.
        /// </summary>
        public virtual bool DoesUserAccept() { return true; }

        public static List<BeOption> CreateBeOptionList(List<ProdScan.CategoryType> scans)
        {
            // crash is set by Core or CoreAll, jlog by Option or CoreAll, and all only by CoreAll.
            // For example, scans = [Option] pre-checks DebugLogs and JobLogs but not AllEventLogs.
            bool crash = scans.Contains(ProdScan.CategoryType.Core) || scans.Contains(ProdScan.CategoryType.CoreAll);
            bool jlog = scans.Contains(ProdScan.CategoryType.Option) || scans.Contains(ProdScan.CategoryType.CoreAll);
            bool all = scans.Contains(ProdScan.CategoryType.CoreAll);
            bool debugEnabled = AppUi.Current.DebugEnabledProducts.Contains("BE_MS");

            // Initializer values are applied after each constructor runs, so AutoSelect is ORed
            // with any AlwaysRun check. Entries without AutoSelect start unchecked unless their
            // script is AlwaysRun.
            return new List<BeOption>()
            {
                new  BeOptionWarn(OptionType.DebugLog, "DebugLogs_LT", "Alvovio.Diag.Products.Scripts.DebugLogs.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Both, 5)
                {
                    // When debugging is enabled for "BE_MS", DebugLogs is both checked and made
                    // read-only, so IsEnabledAndWritable turns false.
                    AutoSelect = jlog || debugEnabled || crash, 
                    IsReadOnly = debugEnabled
                },
                new BeOptionWarn(OptionType.JobLog, "JobLogs_LT", "Alvovio.Diag.Products.Scripts.JobLogs.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Both, 5)
                {
                    AutoSelect = jlog || crash
                },
                new BeOptionWarn(OptionType.AllEventLogs, "AllAppAndSystemEvents_LT", "Alvovio.Diag.Products.Scripts.All_EventLogs.xaml","BackupExec.dll", BeOptionWarn.WarnType.Time, 15)
                {
                    AutoSelect = all
                },
                new BeOptionWarn(OptionType.IDR, "IDRLogsAndFiles_LT", "Alvovio.Diag.Products.Scripts.IDR_Files.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Both, 10),
                new BeOptionWarn(OptionType.CrashDump_Be, "BECrashDumps_LT", "Alvovio.Diag.Products.Scripts.BECrashDumps.xaml","BackupExec.dll", BeOptionWarn.WarnType.Both, 2),
                new BeOptionWarn(OptionType.CrashDump_Win, "WinCrashDumps_LT", "Alvovio.Diag.Products.Scripts.CrashDumps.xaml", "MsftOS.dll", BeOptionWarn.WarnType.Both, 10),
                new BeOptionWarn(OptionType.Dir_B2D, "BackupToDiskFolder_LT", "Alvovio.Diag.Products.Scripts.EnumB2D.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Time, 120),
                new BeOptionWarn(OptionType.PDDE_logs, "DedupLogs_LT", "Alvovio.Diag.Products.Scripts.DeduplicationLogs.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Both, 1200),
                new BeOptionWarn(OptionType.Dir_PDDE, "DedupDir_LT", "Alvovio.Diag.Products.Scripts.EnumDeDupFolder.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Time, 120),
                new BeOptionWarn(OptionType.BEDB_BAK, "BEDB_BAK_LT", "Alvovio.Diag.Products.Scripts.BE_BEDB_BAK.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Size, 2),
                new BeOptionWarn(OptionType.BE_Catalogs, "BE_Catalogs_LT", "Alvovio.Diag.Products.Scripts.BE_CatalogFiles.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Size, 10),
                new BeOptionWarn(OptionType.BE_Catalogs, "BE_ExtendedLogs_LT", "Alvovio.Diag.Products.Scripts.BE_LogsExtended.xaml", "BackupExec.dll", BeOptionWarn.WarnType.Size, 10)
            };
        }

        public static void Save(Framework.Db db, IEnumerable<BeOption> list)
        {
            foreach (var item in list)
            {
                // Options forced on by AlwaysRun are disabled by the constructor, so they are
                // skipped here.
                if (item.IsChecked && item.IsEnabled)
                {
                    var script = new ScriptFile(item.ResourceFile, item.ResourceName, 0, item.Text.ToString(), 0, item.IsChecked && item.IsEnabled);
                    // The same script is enabled for both product keys under category All.
                    script.Enable(db, "BE_MS", ProdScan.CategoryType.All);
                    script.Enable(db, "BE_RA", ProdScan.CategoryType.All);
                }
            }
        }
    }

}
