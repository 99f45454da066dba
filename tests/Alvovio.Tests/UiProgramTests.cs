using System.ComponentModel;
using System.Threading;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// Rules of the diagnostic UI program's start-up and scan page that run without WPF.
    /// </summary>
    public class UiProgramTests
    {
        /// <summary>DalreLinStartup asks for a product family only when more than one brand may be shown.</summary>
        [Fact]
        public void OneBrandIsSingle_BothAreNot()
        {
            Assert.True(ProductBrand.Alvovio.IsSingle());
            Assert.True(ProductBrand.Selsarex.IsSingle());
            Assert.False(ProductBrand.Both.IsSingle());
            Assert.False(ProductBrand.None.IsSingle());
        }

        /// <summary>The scan page reads the bar and the percent done from what a job reports.</summary>
        [Fact]
        public void ProgressReportsItsBarAndPercent()
        {
            var bw = new BackgroundWorker { WorkerReportsProgress = true };
            ProgressMessage message = null;
            var reported = new ManualResetEvent(false);
            bw.ProgressChanged += (s, e) => { message = e.UserState as ProgressMessage; if (message != null && message.Data.Position == 25) reported.Set(); };
            var overall = new ProgressController(bw, ProgressBarId.Overall);
            overall.Reset(ProgressModeType.ItemCount, "Scan_LT", 4);
            overall.Increment();
            Assert.True(reported.WaitOne(5000));
            Assert.Equal("Overall", message.BarId);
        }
    }
}
