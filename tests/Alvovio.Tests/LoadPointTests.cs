using Alvovio.Diag.Smr;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The load-point analysis settings as the settings panel (059 LPASettingsViewModel, LPAButSetting) hands them to the scan.</summary>
    public class LoadPointTests
    {
        [Fact]
        public void CancelledSettingsEditLeavesTheScanAsItWas()
        {
            // after a first OK the main view model and the scan hold one LpSettings; the panel edits a clone of it
            var scan = new SmrScanLP();
            scan.Settings.ScanMoreList.Add(new ScanMore(ScanMore.ScanMoreType.File, @"C:\tools\a.exe"));
            LpSettings edited = scan.Settings.Clone();
            edited.ScanLP.IsSelected = false;
            edited.ScanAdditional.IsSelected = true;
            edited.ScanMoreList.RemoveAt(0);

            // Cancel assigns nothing: the scan runs with what it had
            Assert.True(scan.Settings.ScanLP.IsSelected);
            Assert.False(scan.Settings.ScanAdditional.IsSelected);
            Assert.Single(scan.Settings.ScanMoreList);

            // OK hands the edited settings to the scan
            scan.Settings = edited;
            Assert.False(scan.Settings.ScanLP.IsSelected);
            Assert.Empty(scan.Settings.ScanMoreList);
        }
    }
}
