/*
 * Holds one toggle for a report status, with localized tooltip texts and change notification for
 * binding. CreateList builds four filters in the order Error, Warning, NoData, Normal, and all of
 * them start checked. UpdateToolTip translates both texts and refreshes the bound tooltip.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class StatusFilter : NotifyPropertyChanged
    {
        public string ToolTip
        {
            get 
            {
                // An unchecked filter returns the IsChecked text, and a checked one returns the
                // IsNotChecked text. With the default IsChecked = true, ToolTip gives
                // ToolTipIsNotChecked.
                if (!IsChecked)
                    return ToolTipIsChecked.Text;

                return ToolTipIsNotChecked.Text;                
            }
        }

        /// <summary>
        /// Every filter starts checked.
        /// </summary>
        private bool _IsChecked = true;

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                // ToolTip depends on IsChecked, so it is notified too, even when the value did not
                // change.
                OnPropertyChanged("ToolTip");                
                OnPropertyChanged("IsChecked");
            }
        }

        public LtString ToolTipIsChecked
        { get; set; }

        public LtString ToolTipIsNotChecked
        { get; set; }

        public SdRptTbl.StatusType Status
        { get; set; }

        /// <summary>
        /// Leaves both tooltip texts unset; CreateList uses the three-argument constructor.
        /// </summary>
        public StatusFilter(SdRptTbl.StatusType status)
        {
            Status = status;
        }

        public StatusFilter(SdRptTbl.StatusType status, string toolTipIsChecked, string toolTipIsNotChecked)
            : this(status)
        {
            // The strings are turned into LtString values through a conversion that LtString
            // defines from string.
            ToolTipIsChecked = toolTipIsChecked;
            ToolTipIsNotChecked = toolTipIsNotChecked;
        }

        public void UpdateToolTip(string iso, DbLang dbLang)
        {            
            // Both the checked and the not-checked texts are translated here.
            ToolTipIsChecked.SetTranslation(iso, dbLang);
            ToolTipIsNotChecked.SetTranslation(iso, dbLang);
            // Tells bindings to read ToolTip again in the new language.
            OnPropertyChanged("ToolTip");            
        }

        static public List<StatusFilter> CreateList()
        {
            List<StatusFilter> list = new List<StatusFilter>();
            // The order added here is the order of the returned list.
            list.Add(new StatusFilter(SdRptTbl.StatusType.Error, "ErrorIsChecked_LT", "ErrorIsNotChecked_LT"));
            list.Add(new StatusFilter(SdRptTbl.StatusType.Warning, "WarningIsChecked_LT", "WarningIsNotChecked_LT"));
            list.Add(new StatusFilter(SdRptTbl.StatusType.NoData, "NoDataIsChecked_LT", "NoDataIsNotChecked_LT"));
            list.Add(new StatusFilter(SdRptTbl.StatusType.Normal, "OkIsChecked_LT", "OkIsNotChecked_LT"));
            return list;
        }
    }
}
