/*
 * Lists earlier threat sessions, one per .dat file in the folder from
 * GlobalSmr.GetSpeHistoryFolder, newest first, and opens the chosen one in a ThreatRestoreFilesVM
 * dialog. The constructor sets the localized strings and then calls Reload. OpenCmd reads the
 * selected index from the view's Sessions list and uses it on this Sessions collection, so both
 * must keep the same order.
 */
using Newtonsoft.Json;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3 {
    [Localize]
    class ThreatPreviousSessionsVM : WindowViewModel<ThreatPreviousSessions> {

        public LtString TitleStr { get; private set; }
        public LtString OpenStr { get; private set; }
        public LtString CancelStr { get; private set; }
        public LtString DeleteSessionStr { get; private set; }

        public void InitStrings() {
            TitleStr = UiNames.ThisApp;
            OpenStr = "Open_LT";
            CancelStr = "Cancel_LT";
            DeleteSessionStr = "DeleteThisSession_LT";
        }

        public ICommand OpenCmd {
            get {
                // A new command is built on each get; any failure, including an index of -1 when
                // nothing is selected, is swallowed.
                return new RelayCommand((o) => {
                    try {
                        OpenSession(Sessions[View.Sessions.SelectedIndex]);
                    } catch { }
                });
            }
        }

        [Localize]
        public ObservableCollection<ThreatPreviousSession> Sessions {
            get { return _Sessions; }
        }
        ObservableCollection<ThreatPreviousSession> _Sessions = new ObservableCollection<ThreatPreviousSession>();

        public ThreatPreviousSessionsVM() {
            InitStrings();
            Reload();
        }

        internal void OpenSession(ThreatPreviousSession session) {
            new ThreatRestoreFilesVM(session).ShowDialog();
        }

        internal void Reload() {
            try {
                string[] filenames = Directory.GetFiles(GlobalSmr.GetSpeHistoryFolder());
                Sessions.Clear();
                foreach (string file in filenames) {
                    // The match ignores case, so SESSION.DAT is listed as well.
                    if (file.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase)) {
                        Sessions.Add(new ThreatPreviousSession(file, this));
                    }

                }
                // Negating the comparison sorts by SessionDate descending: a session from the 5th
                // comes before one from the 3rd.
                Sessions.Sort((a,b) => -a.SessionDate.CompareTo( b.SessionDate));
            } catch (Exception) { } 
            UpdateIsoText();
        }
    }
}
