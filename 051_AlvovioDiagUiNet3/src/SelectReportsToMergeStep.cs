/*
 * Builds the report-selection step of the merge wizard, titled from the model and holding one
 * SelectReportsToMergeVM page that other code in the assembly can reach as ViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Ui.Net3
{
    public class SelectReportsToMergeStep : WizardStep
    {
        private MergeReportsModel _Model;

        internal SelectReportsToMergeVM ViewModel { get; private set; }

        public SelectReportsToMergeStep(WizardOverlayVM dialog, MergeReportsModel model) : base(dialog)
        {
            _Model = model;
            Title = model.SelectReportsPageTitle;
            ViewModel = new SelectReportsToMergeVM(model);
            AddPage(ViewModel);
        }
    }
}
