using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for WidgetReportStatus.xaml
    /// </summary>
    public partial class WidgetReportStatus : UserControl
    {
        public WidgetReportStatus()
        {
            InitializeComponent();
            DataContext = new WidgetReportStatusViewModel(this);
        }

        // This will do a UI info load when the SDB is ready. If it's ready during startup, the SDB may not be
        // present when an Sdb WaitForVariable is executed. Instead handle the Sdb.WaitFinished event to update
        // the UI. The string replacement will appear then.
        public void Update(object sender, object eventArgs)
        {
            ((WidgetReportStatusViewModel)this.DataContext).UILoaded(sender, (EventArgs)eventArgs);
        }
    }

    [Localize]
    class WidgetReportStatusViewModel : UserControlViewModel<WidgetReportStatus>
    {
        public LtString HeaderStr { get; set; }

        public WidgetReportStatusViewModel(WidgetReportStatus widgetReportStatus) : base(widgetReportStatus)
        {
            HeaderStr = "Status_LT";
        }

        /// <summary>
        /// Passing null to Update asks the status control for its refresh; this is called from the
        /// view's Update once the scan database wait finishes.
        /// </summary>
        public void UILoaded(object sender, EventArgs args)
        {
            View.ScanStatus.Update(null);
        }
    }
}
