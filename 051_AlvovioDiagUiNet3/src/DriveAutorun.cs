using System;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A drive of the autorun report (AutoRuns, collected by the threat scan): its root, and
    /// whether it holds an autorun file. A drive without one is good.
    /// </summary>
    public abstract class DriveAutorun : NotifyPropertyChanged
    {
        public string Dir { get; set; }
        public abstract SmrLpFileTbl.StatusType Status { get; }

        private bool _HideBlankLines = true;
        public bool HideBlankLines
        {
            get { return _HideBlankLines; }
            set
            {
                _HideBlankLines = value;
                OnPropertyChanged("HideBlankLines");
            }
        }
    }

    /// <summary>A drive with no autorun file.</summary>
    public class DriveAutorunNotPresent : DriveAutorun
    {
        public override SmrLpFileTbl.StatusType Status
        {
            get { return SmrLpFileTbl.StatusType.GOOD; }
        }
    }

    /// <summary>
    /// A drive with an autorun file: its text, shown without blank lines while HideBlankLines is
    /// set, and the number of lines shown.
    /// </summary>
    public class DriveAutorunPresent : DriveAutorun
    {
        public override SmrLpFileTbl.StatusType Status
        {
            get { return SmrLpFileTbl.StatusType.Investigate; }
        }

        public string Text { get; set; }

        [DependsOn("HideBlankLines")]
        public string DisplayText
        {
            get { return string.Join(Environment.NewLine, Lines()); }
        }

        [DependsOn("HideBlankLines")]
        public string CountLinesStr
        {
            get { return Lines().Length.ToString(); }
        }

        private string[] Lines()
        {
            string[] lines = (Text ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            return HideBlankLines ? lines.Where(l => l.Trim().Length > 0).ToArray() : lines;
        }
    }
}
