/*
 * Hosts a page shown when no entitlements are found. The code-behind sets its view model as the
 * DataContext of LayoutRoot, and the view model supplies a description string formatted with the
 * tool name and a single Back button that returns the parent flow to the Entitlements page.
 */
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SfdcNoEntitlementsPage
    {
        public SfdcNoEntitlementsPage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = new SfdcNoEntitlementsPageVM(this);
        }

        internal SfdcNoEntitlementsPageVM ViewModel
        {
            // Reads the view model back from LayoutRoot, so it is null if that DataContext is
            // replaced with another type.
            get { return this.LayoutRoot.DataContext as SfdcNoEntitlementsPageVM; }
        }       
    }

    [Localize]
    public class SfdcNoEntitlementsPageVM : SfdcSessionViewModel<SfdcNoEntitlementsPage>
    {
        public override SfdcUploadVM.Page PageId
        {
            get { return SfdcUploadVM.Page.NoEntitlements; }
        }

        public SfdcNoEntitlementsPageVM(SfdcNoEntitlementsPage view)
            : base(view)
        {
            // The formatted string is cast to LtString so the view can bind to it as a localized
            // value.
            MyAlvovioDescriptionStr = (LtString)LtString.Format("SfdcOpenCaseInMyAlvovioDescription_LT", "Alvovio Diagnostic Tool");
            Loaded += SfdcCaseByNumberPageVM_Loaded;
            _Buttons = new ButtonItem[]
            {
                new SecondaryButtonItem
                {
                    Label = "Back_LT",
                    Command = BackCmd
                }
            };
        }

        void SfdcCaseByNumberPageVM_Loaded(object sender, object eventArgs)
        {
        }

        public Diag.Framework.LtString MyAlvovioDescriptionStr { get; set; }

        public ICommand BackCmd
        {
            get
            {
                return new RelayCommand((o) =>
                    {
                        // Back always goes to the Entitlements page, whatever page led here.
                        Parent.CurrentPage = SfdcUploadVM.Page.Entitlements;
                    });
            }
        }
    }
}
