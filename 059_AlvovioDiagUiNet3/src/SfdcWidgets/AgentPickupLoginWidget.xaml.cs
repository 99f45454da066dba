using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.SfdcWidgets
{
   /// <summary>
   /// The choice to upload to the support FTP site for agent pickup, with the case number the
   /// files go under.
   /// </summary>
   public partial class AgentPickupLoginWidget : UserControl
   {
      public static readonly DependencyProperty IsCheckedProperty =
         DependencyProperty.Register("IsChecked", typeof(bool), typeof(AgentPickupLoginWidget),
            new FrameworkPropertyMetadata { DefaultValue = false, BindsTwoWayByDefault = true });

      public bool IsChecked
      {
         get { return (bool)GetValue(IsCheckedProperty); }
         set { SetValue(IsCheckedProperty, value); }
      }

      public static readonly DependencyProperty CaseNumberProperty =
         DependencyProperty.Register("CaseNumber", typeof(string), typeof(AgentPickupLoginWidget),
            new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });

      public string CaseNumber
      {
         get { return (string)GetValue(CaseNumberProperty); }
         set { SetValue(CaseNumberProperty, value); }
      }

      public AgentPickupLoginWidget()
      {
         InitializeComponent();
      }

      /// <summary>A case number is eight digits, as the case folders on the file transfer site are named (CaseNumberInfo).</summary>
      public bool ValidateCaseNumber()
      {
         return CaseNumber != null && Regex.IsMatch(CaseNumber.Trim(), "^[0-9]{8}$");
      }
   }
}
