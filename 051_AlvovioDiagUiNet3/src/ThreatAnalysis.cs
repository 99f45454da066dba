/*
 * The threat analysis section, with up to two sub-sections: load point analysis results and
 * PowerEraser results. Each is added only when its data exists and only if its button has no
 * sub-section yet. The color is green when nothing was found, red when bad items exist, and
 * goldenrod when only items to investigate exist.
 */
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using System.Windows.Media;
using static Alvovio.Diag.Ui.AppUi;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class ThreatAnalysis : ScanSection
   {
      public ThreatAnalysis() :base ("ThreatAnalysis_LT")
      {
         AddLpa();
         AddSpe();
      }

      private void AddLpa()
      {
         LpaStatus Status = new LpaStatus();
         if (IsScanSubSectionPresent(Button.AlvovioPreviousScans))
         {
            return;
         }

         if (Status.Status != LpaStatus.StatusType.NoFile)
         {
            string text = "LoadPointAnalysisOk_LT";
            SolidColorBrush color = Brushes.Green;

            if (Status.CountBad > 0)
            {
               // Bad outranks Investigate: with 2 bad and 5 to investigate, the text ends in |2
               // and the color is red.
               text = "| LoadPointAnalysisBadFiles_LT|" + Status.CountBad;
               color = Brushes.Red;
            }
            else if (Status.CountInvestigate > 0)
            {
               text = "| LoadPointAnalysisInvestigateFiles_LT|" + Status.CountInvestigate;
               color = Brushes.Goldenrod;
            }

            SubSection.Add(new ScanSubSection(Button.AlvovioPreviousScans, "", text, color));
         }
      }

      private void AddSpe()
      {
         // The same precedence as in AddLpa applies, with bad counts before investigate counts,
         // and the sub-section opens the PowerEraser button with an empty sub-command.
         SpeStatus Status = new SpeStatus();
         if (IsScanSubSectionPresent(Button.PowerEraser))
         {
            return;
         }

         if (Status.IsReportSaved)
         {
            string text = "PowerEraserOk_LT";
            SolidColorBrush color = Brushes.Green;

            if (Status.CountBad > 0)
            {
               text = "| PowerEraserBadFiles_LT|" + Status.CountBad;
               color = Brushes.Red;
            }
            else if (Status.CountInvestigate > 0)
            {
               text = "| PowerEraserInvestigateFiles_LT|" + Status.CountInvestigate;
               color = Brushes.Goldenrod;
            }

            SubSection.Add(new ScanSubSection(Button.PowerEraser, "", text, color));
         }
      }
   }
}
