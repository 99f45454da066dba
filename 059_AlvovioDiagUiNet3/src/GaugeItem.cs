/*
 * Models the gauges of a diagnostic display. A base item holds a name, a detail text, an integer
 * value and two thresholds, and raises a property change on every set so that a bound view
 * redraws. The CPU gauge reads total processor time from a Windows performance counter. That
 * counter is created on a background worker and sampled each time Update is called. The drive
 * gauge is fixed once it is constructed: it turns total and available bytes into a used percentage
 * and a localized free-space text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Alvovio.Diag.Smr;
using Alvovio.Help;
using Alvovio.Help.UI;

using Framework = Alvovio.Diag.Framework;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public class GaugeItem : Framework.NotifyPropertyChanged
    {
        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            } set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _Detail;
        public string Detail
        {
            get
            {
                return _Detail;
            }
            set
            {
                _Detail = value;
                OnPropertyChanged("Detail");
            }
        }

        private int _Value;
        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// These are the defaults for gauges that set no thresholds of their own. The CPU gauge
        /// raises them to 90 and 95.
        /// </summary>
        private int _WarningThreshold = 85;
        public int WarningThreshold
        {
            get
            {
                return _WarningThreshold;
            }
            set
            {
                _WarningThreshold = value;
                OnPropertyChanged("WarningThreshold");
            }
        }

        private int _ErrorThreshold = 90;
        public int ErrorThreshold
        {
            get 
            {
                return _ErrorThreshold;
            }
            set 
            {
                _ErrorThreshold = value;
                OnPropertyChanged("ErrorThreshold");
            }
        }

    }

    public class CpuGaugeItem : GaugeItem
    {
        // performanceCounter...
        PerformanceCounter _CpuCounter;

        public CpuGaugeItem()
        {
            this.Name = "CPU_LT";
            this.Value = 0;
            this.WarningThreshold = 90;
            this.ErrorThreshold = 95;
            // The counter is built off the calling thread. Until that finishes, or if it fails,
            // _CpuCounter stays null and Update leaves Value unchanged.
            SdBackgroundWorker.Do(SetCpuCounter, null);
        }

        void SetCpuCounter()
        {
            try
            {
                // The null check stops a second call from replacing a counter that already exists.
                // If the counter cannot be opened, the gauge keeps its starting value, because
                // nothing else retries.
                if (_CpuCounter == null) 
                    _CpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            }
            catch
            {
                _CpuCounter = null;
            }
        }

        internal void Update()
        {
            try
            {
                if (_CpuCounter != null)
                {
                    // NextValue reports the rate since the previous call, so the first sample is
                    // commonly 0. Convert.ToInt32 rounds to the nearest integer and sends halves
                    // to the even number, so 42.5 becomes 42.
                    float val = _CpuCounter.NextValue();
                    this.Value = Convert.ToInt32(val);
                }
            }
            catch { }
        }
    }

    public class DriveGaugeItem : GaugeItem
    {

        public DriveGaugeItem(string name, long total_bytes, long available_bytes)
        {
            this.Name = name;
            // Value is the used share of the drive, not the free share.
            this.Value = CalcUsedPercent(available_bytes, total_bytes);

            string availBytes = SdConvert.FormatSize(available_bytes);
            // The units are tried in order, and the first one found is swapped for its translated
            // label. A size text holding none of these units falls through to the untranslated
            // text.
            if (!string.IsNullOrEmpty(availBytes) && availBytes.Contains("KB"))
            {
                availBytes = availBytes.Replace("KB", LtStringEx.Translate("KB_LT", UiProperties.Current.Iso));
                Detail = LtString.Format("BytesFree_LT", availBytes);
            }
            else if (!string.IsNullOrEmpty(availBytes) && availBytes.Contains("MB"))
            {
                availBytes = availBytes.Replace("MB", LtStringEx.Translate("MB_LT", UiProperties.Current.Iso));
                Detail = LtString.Format("BytesFree_LT", availBytes);
            }
            else if (!string.IsNullOrEmpty(availBytes) && availBytes.Contains("GB"))
            {
                availBytes = availBytes.Replace("GB", LtStringEx.Translate("GB_LT", UiProperties.Current.Iso));
                Detail = LtString.Format("BytesFree_LT", availBytes);
            }
            else if (!string.IsNullOrEmpty(availBytes) && availBytes.Contains("TB"))
            {
                availBytes = availBytes.Replace("TB", LtStringEx.Translate("TB_LT", UiProperties.Current.Iso));
                Detail = LtString.Format("BytesFree_LT", availBytes);
            }
            else
            {
                Detail = LtString.Format("BytesFree_LT", SdConvert.FormatSize(available_bytes));
            }
        }

        int CalcUsedPercent(long free, long total)
        {
            if (total <= 0)
                return 0;
            // Adding total / 2 before the integer division rounds half up. For example, 335 free
            // of 1000 gives (33500 + 500) / 1000 = 34 percent free, so 66 used. A zero or negative
            // total returns 0 rather than dividing by zero.
            long percentFree = (free * 100 + total / 2) / total;
            percentFree = percentFree.Constrain(0, 100);
            return 100-(int)percentFree;
        }
    }
}
