/*
 * Base for scan wizard pages. It stores its step as a ScanStep, reaches the scan dialog through
 * that step, and yields the checked debuggable products and their enabled debug settings.
 * GetDebugProducts pairs each selected product's short name with the current session id.
 */
using System.Collections.Generic;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net3
{
    public abstract class ScanStepPageVM<T> :WizardPageVM<T> where T : System.Windows.Controls.UserControl
    {
        public ScanStepPageVM()
        {
        }

        public ScanStepPageVM(ScanStep step)
        {
            ScanStep = step;
        }

        public ScanStepPageVM(T page) : base(page)
        {
        }

        public override WizardStep Step
        {
            get { return ScanStep; }
            // Assigning a step that is not a ScanStep stores null, which makes ScanDialog null as
            // well.
            set { ScanStep = value as ScanStep; }
        }

        public ScanStep ScanStep { get; set; }

        public ScanOverlayVM ScanDialog
        {
            get { return (ScanStep == null) ? null : ScanStep.ScanDialog; }
        }

        /// <summary>
        /// A product counts when IsChecked is true (null counts as unchecked) and it has enabled
        /// debug settings. The sequence is evaluated lazily and needs a non-null ScanDialog when
        /// enumerated.
        /// </summary>
        protected IEnumerable<ProductItem> SelectedDebugProducts
        {
            get
            {
                foreach (var product in ScanDialog.DebuggableProducts)
                {
                    if (product.IsChecked.GetValueOrDefault() && (product.EnabledDebugSettings != null))
                    {
                        yield return product;
                    }
                }
            }
        }
        protected IEnumerable<DebugModel> SelectedDebugModels
        {
            get
            {
                foreach (var product in ScanDialog.DebuggableProducts)
                {
                    if (product.IsChecked.GetValueOrDefault())
                    {
                        DebugModel model = product.EnabledDebugSettings;
                        if (model != null)
                        {
                            yield return model;
                        }
                    }
                }
            }
        }

        protected IEnumerable<ProductShortName> GetDebugProducts()
        {
            // Because this is an iterator, the session id is read when enumeration begins, not
            // when the method is called.
            string session = UserSdb.Current.Sdb.Settings.SessionId;
            foreach (var product in SelectedDebugProducts)
            {
                yield return new ProductShortName(product.ShortName, session);
            }
        }


    }
}
