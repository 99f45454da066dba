/*
 * Shows customer details in a widget. The view model reads the stored customer record and writes
 * each non-empty field as a translated label followed by its value. If nothing is written, it
 * falls back to a translated "no customer info" message. The text is rebuilt whenever the UI
 * language changes, through a subscription made in the constructor.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for WidgetCustomer.xaml
    /// </summary>
    public partial class WidgetCustomer : UserControl
    {
        public WidgetCustomer()
        {
            InitializeComponent();

            DataContext = new WidgetCustomerViewModel(this);
        }
    }

    [Localize]
    internal class WidgetCustomerViewModel : UserControlViewModel<WidgetCustomer>
    {
        public string CustomerText { get; set; }

        public LtString HeaderStr { get; set; }

        internal WidgetCustomerViewModel(WidgetCustomer widgetCustomer)
            : base(widgetCustomer)
        {
            HeaderStr = "CustInfo_LT";

            SetCustomerText();

            // The iso argument of the event is not used; translation reads App.Current.Iso
            // instead.
            Alvovio.Help.UiProperties.Current.IsoChanged += new Alvovio.Help.UiProperties.IsoChangeEventHandler(Current_IsoChanged);
        }

        void Current_IsoChanged(string iso)
        {
            SetCustomerText();
        }

        private void SetCustomerText()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            CustomerInfo info = null;
            // The customer record comes from the report database, while the labels are translated
            // with the product ISO language database below.
            using (var dblang = App.Current.Sdb.OpenDbLang())
            {
                // info may be null, which leads to the fallback message.
                info = CustomerInfo.Lookup(dblang);
            }
            using (var dblang = App.Current.OpenDbLang(TranslationContext.ProductIso))
            {
                if (info != null)
                {
                    AddText(dblang, sb, "Name_LT", info.Name);
                    AddText(dblang, sb, "Company_LT", info.Company);
                    AddText(dblang, sb, "Case_LT", info.Case);
                    AddText(dblang, sb, "Contact_LT", info.Contact);
                    AddText(dblang, sb, "Issue_LT", info.Issue);
                }
                // The text is empty either when no record exists or when all five fields are null
                // or empty.
                if (sb.Length == 0)
                {
                    LtString noInfo = "NoCustInfo_LT";
                    CustomerText = noInfo.SetTranslation(App.Current.Iso, dblang);
                }
                else
                {
                    // For example, Name "A" and Case "7" give the translated "Name: A", a blank
                    // line, "Case: 7" and another blank line.
                    CustomerText = sb.ToString();
                }
            }
            // CustomerText is a plain auto-property, so bindings refresh only through this call.
            OnPropertyChanged("CustomerText");
        }

        void AddText(DbLang dbLang, System.Text.StringBuilder sb, LtString title, string value)
        {
            // Null or empty values are skipped, so a missing field leaves no label behind.
            if (!string.IsNullOrEmpty(value))
            {
                sb.AppendLine(title.SetTranslation(App.Current.Iso, dbLang) + ": " + value);
                sb.AppendLine(string.Empty);
            }
        }
    }  
}
