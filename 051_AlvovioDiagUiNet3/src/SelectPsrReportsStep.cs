/*
 * Wraps the merge-running page in a wizard step titled by the model. That page imports every
 * listed report into one set of data tables on a background worker, writes the tables into the
 * current user database inside one transaction, and then advances the wizard.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework.Win;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Ui.Net3
{
    public class MergeReportsStep : WizardStep
    {
        private MergeReportsModel _Model;

        public MergeReportsStep(WizardOverlayVM dialog, MergeReportsModel model) : base(dialog)
        {
            _Model = model;
            Title = model.MergeReportsPageTitle;
            AddPage(new MergeReportsVM(this, model));
        }
    }

    class MergeReportsVM : WizardPageVM<PsAnalyzingPage>
    {
        private MergeReportsModel _Model;

        private readonly Progress _Progress = new Progress();
        public Progress Progress { get { return _Progress; } }
        
        public bool WasCanceled { get; private set; }

        public MergeReportsVM(WizardStep step, MergeReportsModel model) : base(step)
        {
            _Model = model;
        }

        public override bool IsVisible
        {
            get
            {
                return true;
            }
        }

        public override bool IsBackAllowed
        {
            get
            {
                return false;
            }
        }

        protected override void OnLoaded()
        {
            // The report list is copied on the UI thread, so the worker iterates a fixed list even
            // if the collection changes meanwhile.
            var reports = _Model.Reports.ToList();
            Progress.Reset(ProgressModeType.Visible, LtString.Format("Analyzing_LT"), reports.Count);
            SdBackgroundWorker.Do(bw =>
            {
                // One set of tables is created and every report adds its rows to it, so the result
                // is a single merged table set.
                var tables = _Model.CreateDataTables();
                foreach (var report in reports)
                {
                    Progress.Update(report.File, true);
                    _Model.ImportData(tables, report);
                    bw.ReportProgress(1);
                }
                using (Db db = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
                {
                    // Each table is deleted and then refilled with the merged rows, with the whole
                    // loop between one transaction begin and end.
                    Sql.TransactionBegin(db);
                    foreach (var table in tables.Values)
                    {
                        var sql = new Sql(db, table.TableName);
                        sql.Delete();
                        table.Insert(db);
                    }
                    Sql.TransactionEnd(db);
                }
                // One more progress step marks the database write; Wizard.MoveNext runs as the
                // completion callback.
                bw.ReportProgress(1);
            }, () =>
            {
                Wizard.MoveNext();
            }, ProgressChanged);
        }

        public void ProgressChanged(ProgressChangedEventArgs e)
        {
            Progress.Increment();
        }
    }
}
