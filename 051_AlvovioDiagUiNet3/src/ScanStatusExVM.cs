/*
 * View model for the extended scan status control. On load, and on each explicit Update, it
 * rebuilds its section list with one freshly computed ThreatAnalysis section and refreshes the
 * translated text. A click is handed to the sub-section's own Clicked.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class ScanStatusExVM : UserControlViewModel<ScanStatusEx>
   {
      public LtString StatusText { get; set; }

      /// <summary>
      /// Length of the status text; it is 0 when the LtString or its Text is null or empty.
      /// </summary>
      public int StatusTextLength
      {
         get
         {
            if (null == StatusText)
            {
               return 0;
            }
            if (string.IsNullOrEmpty(StatusText.Text))
            {
               return 0;
            }
            return StatusText.Text.Length;
         }
      }

      [Localize]
      public ObservableCollection<ScanSection> ScanSection { get; set; }

      public ScanStatusExVM(ScanStatusEx ScanStatusEx) : base(ScanStatusEx)
      {
         this.Loaded += ScanStatus_Loaded;
      }

      public void Update(System.Windows.Window window = null)
      {
         ScanSection = new ObservableCollection<ScanSection>();
         ScanSection.Add(new ThreatAnalysis());

         UpdateIsoText();
         // This is needed because the collection is replaced rather than modified, so its own
         // change events would not reach the view.
         OnPropertyChanged(nameof(ScanSection));
      }

      private void ScanStatus_Loaded(object sender, object eventArgs)
      {
         Update();
      }

      internal void SubSectionClicked(ScanSubSection subSection)
      {
         subSection.Clicked();
      }
   }
}
