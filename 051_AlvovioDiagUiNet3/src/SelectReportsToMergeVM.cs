/*
 * Wizard page that lets the user add report files to a MergeReportsModel. The browse command opens
 * a multi-select file dialog and disables the window. It then reads each chosen file in a
 * background worker through Update. Update attaches a file directly to a matching report that has
 * none yet, or queues a MergeOp. The queued operations run in the completion delegate, which shows
 * their message boxes once every file has been read and then re-enables the window. Column headers
 * come from the model's column names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3 {
	class SelectReportsToMergeVM : WizardPageVM<SelectReportsToMerge> {
		MergeReportsModel _Model;

		public SelectReportsToMergeVM(MergeReportsModel model) {
			_Model = model;
		}

		// Bindings

		public System.Collections.ObjectModel.ObservableCollection<MergeReportsModel.Report> Reports {
			get { return _Model.Reports; }
		}

		public ICommand BrowseCmd {
			get {
				return new RelayCommand(delegate(Object o) {
					var f = new OpenFileDialog {
						CheckFileExists = true, CheckPathExists = true, Multiselect = true, Filter = SaveFormat.FilterString(new SaveFormat[] { SaveFormats.AllFiles })
					};

					// FindWindow walks up the visual tree from the view, so the dialog is owned by
					// whichever window hosts this page.
					var result = f.ShowDialog(FindWindow(View));
					if (result == true) {
						var waitCursor = new SdWaitCursor();
						try {
							FindWindow(View).IsEnabled = false;
							var ops = new List<MergeOp>();

							// The worker only collects operations; all prompts are deferred to the
							// completion delegate, so the user sees them one after another after
							// reading ends.
							SdBackgroundWorker.Do(
								delegate {
									foreach (var file in f.FileNames) {
										Update(file, ops);
									}
								},
								delegate(System.ComponentModel.RunWorkerCompletedEventArgs e) {
									waitCursor.Dispose();
									foreach (var op in ops) {
										op.Do();
									}
									FindWindow(View).IsEnabled = true;
								}
							);
						}
						catch {
							// This catch covers only failures while starting the work; it restores
							// the cursor.
							waitCursor.Dispose();
						}
					}
				});
			}
		}

		public string Header {
			get { return _Model.SelectReportsPageHeader; }
		}

		public string Column1Header {
			get { return GetColumnHeader(0); }
		}

		public string Column2Header {
			get { return GetColumnHeader(1); }
		}

		public bool IsColumn2Visible {
			// Shown only when the model lists at least two column names and the second is
			// non-empty.
			get { return ! String.IsNullOrEmpty(Column2Header); }
		}

		public override Boolean IsVisible {
			get { return true; }
		}

		Window FindWindow(DependencyObject obj) {
			// Returns the nearest Window ancestor, or the object itself if it is one; it returns
			// null when the root is reached without finding a window.
			while ( ! (obj is Window)) {
				obj = VisualTreeHelper.GetParent( obj );
				if (obj == null) {
					return null;
				}
			}

			return obj as Window;
		}

		/// <summary>
		/// A deferred outcome for one file. A null Target means no report matched; a set Target
		/// means a report that already has a file and may be replaced after asking.
		/// </summary>
		class MergeOp {
			MergeReportsModel _Model;

			public MergeOp(MergeReportsModel model) {
				_Model = model;
			}

			public MergeReportsModel.Report Target { get; set; }
			public MergeReportsModel.Report Replacement { get; set; }

			public bool IsReplacement { get { return Target != null; } }
			public bool IsNoMatch { get { return Target == null; } }

			public void Do() {
				if (IsNoMatch) {
					LtMessageBox.Show( LtString.Format(_Model.SdbzDoesNotMatchPrompt, Path.GetFileName(Replacement.File)), null );
				}
				else if (PromptToReplace(Target.Name)) {
					Target.ReplaceFrom(Replacement);
				}
			}

			bool PromptToReplace(String name) {
				var m = LtString.Format(_Model.ReplaceSdbzPrompt, name);
				var btns = new []{ "Yes_LT", "No_LT" };
				var rc = LtMessageBox.Show(m, null, btns);
				// Only the Yes button replaces the report; No or dismissing the box keeps it
				// unchanged.
				return rc == "Yes_LT";
			}
		}

		/// <summary>
		/// A file that cannot be constructed, opened or copied to temp is skipped silently. A
		/// readable file ends in one of three outcomes: no match, match with a file already
		/// attached, or match without one.
		/// </summary>
		void Update(String file, List<MergeOp> ops) {
			ReportFile rf;
			try {
				rf = new ReportFile(file, false);
			}
			catch {
				return;
			}

			if ( ! rf.TryOpenFile()) {
				return;
			}

			if ( ! rf.TryCopySdbToTemp(null, false)) {
				return;
			}

			var sdb = new Alvovio.Help.DC.SdbFile();
			sdb.ReadAsSecondary( rf.SdbFileInTemp, file, null );

			using (var db = sdb.OpenDb()) {
				var target = _Model.FindReportForDb(db);
				if (target == null) {
					// The no-match operation carries only the file path, which its message uses.
					ops.Add( new MergeOp(_Model) { Replacement = new ReportToMerge() { File = file } } );
				}
				else if (target.SdbFile != null) {
					// Already another file that contains this db.

					ops.Add( new MergeOp(_Model) {
						Target      = target,
						Replacement = new ReportToMerge() {
							File          = file,
							ReportFile    = rf,
							SdbFile       = sdb,
							IsCurrentSdbz = false,
						}
					});
				}
				else {
					// A matching report with no file yet takes this one directly, with no prompt.
					target.ReportFile = rf;
					target.File       = file;
					target.SdbFile    = sdb;
				}
			}
		}

		string GetColumnHeader(Int32 index) {
			// A null model or too few columns returns null; with columns {"Name"}, index 1 gives
			// Length 1 <= 1, so null and column 2 is hidden.
			if (_Model == null  ||  _Model.SelectReportsTableColumns.Length <= index) {
				return null;
			}

			return _Model.SelectReportsTableColumns[index];
		}
	}
}
