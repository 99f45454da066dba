/*
 * Menu item that runs one threat tool between the parent action's ActionClicked and ActionDone
 * calls. By threat type, it runs the LPA tool, runs the SPE tool, or opens the threat-scan options
 * dialog modally.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Smr;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
  public class ThreatActionMenu : ActionButtonMenuItem
  {
    ThreatAction _Parent;
    ThreatStatus2.ThreatType _ModeType;

    public ThreatActionMenu(DbLang dblang, string title, ThreatStatus2.ThreatType modeType, ThreatAction threatAction) : base(dblang, title)
    {
      _ModeType = modeType;
      _Parent = threatAction;
    }

    public override void Clicked()
    {
      _Parent.ActionClicked();
      switch (_ModeType)
      {
        case ThreatStatus2.ThreatType.Lpa:
          new ToolModel("", "", typeof(LPAUiViewModel), () => App.HasLpaRun != null && App.HasLpaRun.Invoke()).Run();
          var SaverStatus = new LpaStatus();
          // The LPA entry is disabled once its status shows any state other than not run.
          if (SaverStatus.Status != LpaStatus.StatusType.NotRun)
            Disable();
          break;

        case ThreatStatus2.ThreatType.Spe:
          new SPEToolModel(null).Run();
          // The SPE entry is disabled only when its report is saved and no reboot is under way.
          if (!SdRebooter.IsRebooting && new SpeStatus().IsReportSaved)
            Disable();
          break;

        case ThreatStatus2.ThreatType.Nis:
          new ScanOptions2(ScanOptions2.Mode.ThreatScan).ShowDialog();
          break;
      }
      _Parent.ActionDone();
    }
    private void Disable()
    {
      // Disabling also notifies the parent action.
      IsEnabled = false;
      _Parent.ThreatMenuDisabled();
    }
  }
}
