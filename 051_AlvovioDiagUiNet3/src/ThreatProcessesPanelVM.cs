using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Lists the processes collected with the threat scan (the process and module tables); each
    /// process and module takes its score, reputation and version from the threat list's item for
    /// its file.
    /// </summary>
    [Localize]
    public class ThreatProcessesPanelVM : UserControlViewModel<ThreatProcessesPanel>
    {
        /// <summary>The detected items panel whose items give the file data.</summary>
        internal ThreatListPanelVM FileList { get; set; }

        [Localize]
        public ObservableCollection<ThreatProcessItem> ProcessList { get; private set; }

        public ICommand CopyToClipBoardCmd { get; private set; }
        public LtString CopylisttoclipboardStr { get; private set; }

        internal ThreatProcessesPanelVM(ThreatProcessesPanel control) : base(control)
        {
            ProcessList = new ObservableCollection<ThreatProcessItem>();
            CopylisttoclipboardStr = "Copylisttoclipboard_LT";
            CopyToClipBoardCmd = new RelayCommand(_ => SdClipboard.SetData(DataFormats.UnicodeText, View.processList.GetTabDelimitedText().ToString()));
            View.processList.ItemClick += (item, e) =>
            {
                if (item is ThreatProcessItem)
                    new ThreatProcessDetailsDlg((ThreatProcessItem)item).ShowDialog();
            };
            View.processList.SortClicked = comparison => ProcessList.Sort(comparison);
        }

        /// <summary>
        /// Reads the processes and their modules from the session database again.
        /// </summary>
        internal void ReloadItems()
        {
            var processes = new ObservableCollection<ThreatProcessItem>();
            using (var db = App.Current.Sdb.OpenDb())
            {
                var files = new Dictionary<long, CombinedSmrItem>();
                foreach (var file in (FileList != null && FileList._AllItems != null) ? FileList._AllItems : CombinedSmrItem.LookupList(db))
                    files[file.FileId] = file;

                var modules = new Dictionary<int, ObservableCollection<ThreatProcessModule>>();
                foreach (DataRow row in Sql.ExecuteRows(db, "select ProcessIDFK, ModuleName_LTH, FileUidFK from ProcessModuleTbl").Rows)
                {
                    int processId = System.Convert.ToInt32(row[0]);
                    var module = new ThreatProcessModule { ProcessId = processId, Name = row[1] as string };
                    module.File = Fill(module, files, row[2] == System.DBNull.Value ? 0 : System.Convert.ToInt64(row[2]));
                    if (!modules.ContainsKey(processId))
                        modules[processId] = new ObservableCollection<ThreatProcessModule>();
                    modules[processId].Add(module);
                }

                foreach (Process process in Process.LookupList(db))
                {
                    var item = new ThreatProcessItem { Process = process, ProcessId = process.ProcessId, Name = process.Name, ProcessBit = process.Bit };
                    CombinedSmrItem file = Fill(item, files, process.FileId);
                    item.Status = (file != null) ? file.Status : SmrLpFileTbl.StatusType.NotTested;
                    item.Modules = modules.ContainsKey(process.ProcessId) ? modules[process.ProcessId] : new ObservableCollection<ThreatProcessModule>();
                    processes.Add(item);
                }
            }
            ProcessList = processes;
            OnPropertyChanged("ProcessList");
            UpdateIsoText();
        }

        /// <summary>
        /// Takes the row's score, reputation, path and version from the threat list's item for the
        /// file; returns that item, or null when the file was not scanned.
        /// </summary>
        private static CombinedSmrItem Fill(ThreatListItem row, Dictionary<long, CombinedSmrItem> files, long fileId)
        {
            CombinedSmrItem file;
            if (!files.TryGetValue(fileId, out file))
            {
                row.Reputation = SmrItem.ConvertStatusType(SmrLpFileTbl.StatusType.NotTested);
                return null;
            }
            row.Score = file.Score;
            row.Reputation = file.StatusStr;
            row.NativePath = file.FilePath;
            if (file.FileInfo != null && file.FileInfo.Version != null)
            {
                row.ProductName = file.FileInfo.Version.ProductName;
                row.CompanyName = file.FileInfo.Version.CompanyName;
            }
            return file;
        }
    }
}
