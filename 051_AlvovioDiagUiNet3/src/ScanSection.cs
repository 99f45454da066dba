/*
 * A titled group of clickable sub-sections, each tied to the menu button it opens. ThreatAnalysis
 * uses IsScanSubSectionPresent so that it adds at most one sub-section per button.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Collections.ObjectModel;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class ScanSection : NotifyPropertyChanged
   {
      [Localize]
      public ObservableCollection<ScanSubSection> SubSection { get; set; }

      public LtString SectionTitle { get; set; }

      public ScanSection() : base()
      {
         SubSection = new ObservableCollection<ScanSubSection>();
      }

      public ScanSection(string sectionTitle) : this()
      {
         SectionTitle = new LtString(sectionTitle);
      }

      public ScanSubSection GetSubSection(AppUi.Button button)
      {
         // A linear search that returns the first sub-section whose Button matches, or null when
         // none does or the collection is empty.
         foreach (ScanSubSection Section in SubSection)
         {
            if (Section.Button == button)
            {
               return Section;
            }
         }
         return null;
      }

      public bool IsScanSubSectionPresent(AppUi.Button button)
      {
         if (GetSubSection(button) != null)
         {
            return true;
         }
         return false;
      }
   }
}
