/*
 * A Home page scan widget. Each of its three commands queues a scan overlay on the app's overlay
 * queue, in one mode: common issues, threat scan or data collection. Three bool dependency
 * properties, each defaulting to true, are exposed for binding. IsThreatAnalysisSupported depends
 * on the OS type, which is read through a cached system object. ThreatAnalysisNotSupported
 * supplies the localized message for the unsupported case.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
  public partial class Scans : UserControl
  {
    public static readonly DependencyProperty ShowThreatAnalysisProperty =
      DependencyProperty.Register("ShowThreatAnalysis", typeof(bool), typeof(Scans), new PropertyMetadata(true));

    public static readonly DependencyProperty ShowCollectDataProperty =
      DependencyProperty.Register("ShowCollectData", typeof(bool), typeof(Scans), new PropertyMetadata(true));

    public static readonly DependencyProperty BreakScanTextIntoMultipleLinesProperty =
      DependencyProperty.Register("BreakScanTextIntoMultipleLines", typeof(bool), typeof(Scans), new PropertyMetadata(true));

    public bool ShowThreatAnalysis
    {
      get { return (bool)GetValue(ShowThreatAnalysisProperty); }
      set { SetValue(ShowThreatAnalysisProperty, value); }
    }

    public bool ShowCollectData
    {
      get { return (bool)GetValue(ShowCollectDataProperty); }
      set { SetValue(ShowCollectDataProperty, value); }
    }

    public bool BreakScanTextIntoMultipleLines
    {
      get { return (bool)GetValue(BreakScanTextIntoMultipleLinesProperty); }
      set { SetValue(BreakScanTextIntoMultipleLinesProperty, value); }
    }

    private SdSystem _CachedSdSystem;

    /// <summary>
    /// Created on first read and cached afterwards, so the system lookup runs at most once per
    /// control instance.
    /// </summary>
    private SdSystem _SdSystem
    {
      get { return _CachedSdSystem ?? (_CachedSdSystem = new ScSdSystem().GetSdSystem()); }
    }

    public Scans()
    {
      this.InitializeComponent();
    }

    private void OpenScanDialog(ScanOverlayVM.Mode mode)
    {
      // All three commands come through here, so their overlays differ only in mode.
      AppUi3.Current.QueueOverlay(new ScanOverlayVM(mode, false), false);
    }

    public ICommand CommonIssuesCmd
    {
      get
      {
        return new RelayCommand
        (
          o =>
          {
            OpenScanDialog(ScanOverlayVM.Mode.CommonIssues);
          }
        );
      }
    }

    public ICommand ThreatScanCmd
    {
      get
      {
        return new RelayCommand
        (
          o =>
          {
            OpenScanDialog(ScanOverlayVM.Mode.ThreatScan);
          }
        );
      }
    }

    public ICommand CollectDataCmd
    {
      get
      {
        return new RelayCommand
        (
          o =>
          {
            OpenScanDialog(ScanOverlayVM.Mode.DataCollection);
          }
        );
      }
    }

    public bool IsThreatAnalysisSupported
    {
      get
      {
        // Only Windows 2003, 2000 and XP count as unsupported; every other OS type returns true.
        switch (_SdSystem.OsType)
        {
          case SdOs.OsType.Win2003:
          case SdOs.OsType.NT2000:
          case SdOs.OsType.WinXP:
            return false;
          default:
            return true;
        }
      }
    }

    public string ThreatAnalysisNotSupported
    {
      get
      {
        try
        {
          // Formats the message with the fixed text "Windows 2003". If formatting throws, the
          // fallback id is returned as a plain string, unlocalized.
          return LtString.Format("ThreatAnalysisNotSupported_LT",
            "Windows 2003");
        }
        catch (Exception)
        {
          return "ThreatAnalysisNotSupportedUnknown_LT";
        }
      }
    }

  }
}
