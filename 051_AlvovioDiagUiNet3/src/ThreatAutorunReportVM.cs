/*
 * Builds the autorun tab of a threat report. Once the view model is created, it reads the stored
 * autorun records for the execution directory, turns each drive into a present or not-present
 * entry, sorts the entries by drive and sets a summary of how many are not good. That drive list
 * is shared by the clipboard command, which writes the summary and one block per drive.
 * HideBlankLines also uses it, pushing each new value into the entries already in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Os;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class ThreatAutorunReportVM : UserControlViewModel<ThreatReport.AutorunsTab>
    {
        public LtString ResultStr { get; private set; }
        public LtString NotPresentStr { get; private set; }
        public LtString HideBlankLinesStr { get; private set; }
        public LtString AutoruninfStr { get; private set; }
        public ObservableCollection<DriveAutorun> DriveAutoruns { get; private set; }
        /// <summary>
        /// Starts true. The setter copies each later change to the entries present in DriveAutoruns
        /// at that moment.
        /// </summary>
        private bool _HideBlankLines = true;

        internal ThreatAutorunReportVM(ThreatReport.AutorunsTab control)
            : base(control)
        {
            ResultStr = "";
            NotPresentStr = "ThreatAutorunNotPresent_LT";
            HideBlankLinesStr = "ThreatAutorunHideBlankLines_LT";
            DriveAutoruns = new ObservableCollection<DriveAutorun>();
            CopyreporttoclipboardStr = "Copyreporttoclipboard_LT";
            AutoruninfStr = "Autoruninf_LT";


            // Setup the command
            CopyReportToClipBoardCmd = new RelayCommand(o => CopyReportToClipboard());
            Created += new ViewModelEventHandler(ThreatAutorunReportVM_Created);
        }

        #region report functions

        /// <summary>
        /// Output is ResultStr, then for each drive either "drive&lt;TAB&gt;not-present text" or
        /// "drive&lt;TAB&gt;autorun label&lt;TAB&gt;line count" followed by the file's text on the
        /// next lines. Entries of neither type add nothing.
        /// </summary>
        void CopyReportToClipboard()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(ResultStr.Text);
            foreach (var item in DriveAutoruns)
            {
                if (item as DriveAutorunNotPresent != null)
                    sb.AppendLine(item.Dir + "\t" + NotPresentStr.Text);
                else if (item as DriveAutorunPresent != null)
                {
                    var p = item as DriveAutorunPresent;
                    sb.AppendLine(item.Dir + "\t" + AutoruninfStr.Text + "\t" + p.CountLinesStr);
                    sb.AppendLine(p.Text);
                }

            }

            SdClipboard.SetData(DataFormats.UnicodeText, sb.ToString());
        }

        public LtString CopyreporttoclipboardStr { get; set; }

        public ICommand CopyReportToClipBoardCmd { get; set; }

        public bool HideBlankLines
        {
            get { return _HideBlankLines; }
            set 
            {
                _HideBlankLines = value;

                //update all the driveupdates
                DriveAutoruns?.ForEach(item => item.HideBlankLines = value);
            }
        }


        #endregion


        #region LoadReport

        /// <summary>
        /// Any exception from opening the database, the lookup or reading records is swallowed. The
        /// summary below still runs over whatever entries were added before the failure, and those
        /// entries stay unsorted because the sort is skipped.
        /// </summary>
        private void ThreatAutorunReportVM_Created(object sender, object eventArgs)
        {
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    AutoRuns ar = DbVarClass<AutoRuns>.Lookup(db, App.Current.ExecutionDir);
                    foreach (AutoRun a in ar.AutoRunList)
                    {
                        // A drive marked NOT_PRESENT gets a placeholder entry, and no file read is
                        // attempted for it.
                        if (a.Status == SdRptTbl.StatusType.NOT_PRESENT)
                        {
                            DriveAutoruns.Add(new DriveAutorunNotPresent() { Dir = a.Drive });
                            continue;
                        }

                        //get the files
                        var dd = new DriveAutorunPresent() { Dir = a.Drive, Text = GetFileText(db, a.FileId) };
                        DriveAutoruns.Add(dd);
                    }
                }

                // Drive names are compared with the invariant culture, ignoring case.
                DriveAutoruns.Sort((a, b) => string.Compare(a.Dir, b.Dir, StringComparison.InvariantCultureIgnoreCase));
            }
            catch
            {
            }

            //fill in the text for the top portion
            int countbad = 0;
            // Counts every entry whose Status is not GOOD. For example, three drives with one GOOD
            // gives 2.
            DriveAutoruns.ForEach(drive => countbad += drive.Status == SmrLpFileTbl.StatusType.GOOD ? 0 : 1);

            // The format receives the not-good count first and the total second, so the example
            // above passes 2 and 3.
            ResultStr = LtString.Format("ThreatAutorunResult_LT", countbad, DriveAutoruns.Count);
            UpdateIsoText();
        }

        /// <summary>
        /// A failed read returns an empty string, so one unreadable file still yields a present
        /// entry and does not end the load of the remaining drives.
        /// </summary>
        string GetFileText(Db db, long fileid)
        {
            try
            {
                return TextFileCollector.GetFile(db, fileid, FormatType.Text);
            }
            catch (Exception)
            {
                return "";
            }
            
        }
        #endregion 
    }
}
