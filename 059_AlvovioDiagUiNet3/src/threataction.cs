/*
 * Action button for threat tools; a click opens the threat-analysis scan through a
 * ThreatActionMenu item. The first construction checks whether the app rebooted into threat
 * analysis or was started with an LPA, SPE or threat-scan option. If so, it clicks that item
 * automatically.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Smr;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
  public class ThreatAction : ActionButtonVM
  {
    protected override bool IsReportDisplayed { get { return true; } }

    public ThreatAction(Ui2ActionWidget ui2ActionWidget)
      : base(ui2ActionWidget, "RunThreatTools_LT","RunThreatToolsDesc_LT")
    {
      using (var dblang = App.Current.OpenDbLang())
      {
        if (AutoClicked == false)
        {
          AutoClicked = true;
          if (AppUi.Current.RebootState == AppUi.RebootType.ThreatAnalysis || 
              UiProperties.Current.InstanceCmdLine.IsAnyCmdLineOption(CmdLineOption.LPA, CmdLineOption.SPE, CmdLineOption.ThreatScan))
            new ThreatActionMenu(dblang, "ThreatAnalysisScan_LT", ThreatStatus2.ThreatType.Nis, this).Clicked();
        }
      }
    }
    /// <summary>
    /// Set before the automatic click, so later constructions skip it unless something resets this
    /// public field.
    /// </summary>
    public static bool AutoClicked;

    #region UI

    public override void Clicked()
    {
      using (var dblang = App.Current.OpenDbLang())
      {
        new ThreatActionMenu(dblang, "ThreatAnalysisScan_LT", ThreatStatus2.ThreatType.Nis, this).Clicked();
      }
    }

    internal void ThreatMenuDisabled()
    {
    }
    #endregion
  }
}
