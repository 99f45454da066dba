/*
 * Runs a report merge as a three-step wizard (select reports, merge them, enter the customer name)
 * with all steps sharing one MergeReportsModel, and passes the canceled flag to the model when it
 * closes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Ui.Net3
{
    public class MergePsReportsOverlayVM : WizardOverlayVM
    {
        private MergeReportsModel _Merge;

        public MergePsReportsOverlayVM(MergeReportsModel model) : base(false)
        {
            _Merge = model;
            Steps.Add(new SelectReportsToMergeStep(this, _Merge));
            Steps.Add(new MergeReportsStep(this, _Merge));
            // The model's ReloadDocument method becomes the delegate the last page uses to rebuild
            // the document.
            Steps.Add(new AddCustomerNameStep(this) { ReloadDocument = _Merge.ReloadDocument });
            MoveFirst();
        }

        protected override void OnClosed()
        {
            _Merge.OnMergeComplete(WasCanceled);
            base.OnClosed();
        }
    }
}
