/*
 * Action button that opens a modal ScanOptions2 dialog in the mode fixed at construction; its
 * report-display flag is always true.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
  /// <summary>
  ///  Used in standalone scan options menu.
  /// </summary>
  public class ScanActionVM : ActionButtonVM
  {
    ScanOptions2.Mode _Mode;
    protected override bool IsReportDisplayed { get { return true; } }

    public ScanActionVM(Ui2ActionWidget ui2ActionWidget, ScanOptions2.Mode mode, string title, string description)
      : base(title, description)
    {
      _Mode = mode;
    }

    public override void Clicked(string arg = null)
    {
      new ScanOptions2(_Mode).ShowDialog();
    }
  }
}
