using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Last step of the merge wizard: the page that asks for the customer's name and saves the
    /// merged document (AddCustomerNameVM), which ReloadDocument builds again.
    /// </summary>
    public class AddCustomerNameStep : WizardStep
    {
        internal AddCustomerNameVM ViewModel { get; private set; }

        internal Fn<Document> ReloadDocument
        {
            get { return ViewModel.ReloadDocument; }
            set { ViewModel.ReloadDocument = value; }
        }

        public AddCustomerNameStep(WizardOverlayVM dialog) : base(dialog)
        {
            ViewModel = new AddCustomerNameVM(this);
            AddPage(ViewModel);
        }
    }
}
