using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
  public class ProductScanResults : ScanResults
  {
    public ProductScanResults()
    {
      // This view always creates its view model, and that view model subscribes to scan completion
      // only when BrileRoUi3.Current exists.
      DataContext = new BrileRoProductScanResultsVM(this);
    }
  }

  class BrileRoProductScanResultsVM : ProductScanResultsVM
  {
    public BrileRoProductScanResultsVM(ProductScanResults view)
      : base(view)
    {
      if (BrileRoUi3.Current != null)
      {
        BrileRoUi3.Current.ScanCompleted += (s, e) =>
        {
          // Re-reads the results after each scan so the panel is not stale.
          Update();
        };
      }
    }
  }

  public class ThreatScanResults : ScanResults
  {
    public ThreatScanResults()
    {
      // Without BrileRoUi3.Current no view model is set, so the DataContext is inherited from the
      // parent.
      if (BrileRoUi3.Current != null)
        DataContext = new BrileRoThreatScanResultsVM(this);
    }
  }

  class BrileRoThreatScanResultsVM : ThreatScanResultsVM
  {
    public BrileRoThreatScanResultsVM(ThreatScanResults view)
      : base(view)
    {
      if (BrileRoUi3.Current != null)
      {
        BrileRoUi3.Current.ScanCompleted += (s, e) =>
        {
          Update();
        };
      }
    }
  }
}
