/*
 * Asks for the customer name that goes into the merged Word document and offers a single save
 * button, enabled only while a name is present. On save it stores the name, rebuilds and saves the
 * document through the ReloadDocument delegate, and advances the wizard when saving succeeds.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class AddCustomerNameVM : WizardPageVM<AddCustomerName>
    {
        private string _Customer;
        public string Customer
        {
            get
            {
                return _Customer;
            }
            set
            {
                _Customer = value;
                // A null or empty name keeps the save button disabled; OnLoaded also goes through
                // this setter, so a stored name enables the button as soon as the page loads.
                _SaveButton.Enabled = !String.IsNullOrEmpty(value);
                this.OnPropertyChanged("Customer");
            }
        }

        public override bool IsBackAllowed
        {
            get
            {
                return false;
            }
        }

        public override IEnumerable<ButtonItem> AddButtons
        {
            get
            {
                yield return _SaveButton;
            }
        }

        private ButtonItem _SaveButton = new ButtonItem() { Label = "CreateWordDoc_LT", Default = true, Enabled = false };

        public AddCustomerNameVM(WizardStep step) : base(step)
        {
            _SaveButton.Command = new RelayCommand(o =>
            {
                // The name is written before the document is reloaded; while ReloadDocument is
                // unassigned, a press only stores the name and the page stays.
                CompanyNameUI.WriteCompanyName(Customer);

                try
                {
                    if (ReloadDocument != null && ProactiveServicesPage.SaveBCSPremiereDocument(ReloadDocument()))
                    {
                        Wizard.MoveNext();
                    }
                }
                catch (Exception ex)
                {
                    // On any exception the wizard stays on this page and shows the message.
                    LtMessageBox.Show(LtString.Format("CreateWordDocError_LT", ex.Message));
                }
            });
        }

        internal Fn<Document> ReloadDocument { get; set; }

        public override bool IsVisible
        {
            get
            {
                return true;
            }
        }

        protected override void OnLoaded()
        {
            Customer = CompanyNameUI.ReadCompanyName();
        }

    }
}
