using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3.ThreatReport
{
    /// <summary>
    /// The boot log (ntbtlog.txt) that the threat scan collected (ThreatScanSettings.BootLogUID);
    /// empty when none was collected or it cannot be read.
    /// </summary>
    public class NtbtLogTabVM : NotifyPropertyChanged
    {
        public string Text { get; private set; }

        public NtbtLogTabVM(NtbtLogTab view)
        {
            Text = string.Empty;
            try
            {
                if (App.Current != null && ThreatScanSettings.Current.BootLogUID != 0)
                    using (Db db = App.Current.Sdb.OpenDb())
                        Text = TextFileCollector.GetFile(db, ThreatScanSettings.Current.BootLogUID, FormatType.Text) ?? string.Empty;
            }
            catch (Exception)
            {
            }
        }
    }
}
