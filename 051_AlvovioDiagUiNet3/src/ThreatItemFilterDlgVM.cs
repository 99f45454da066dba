using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The threat list's filter dialog: each criterion is a check box with its value; the dialog
    /// starts from the list's filter and SaveFilter writes the checked criteria back into it.
    /// </summary>
    [Localize]
    public class ThreatItemFilterDlgVM : WindowViewModel<ThreatItemFilterDlg>
    {
        public ThreatItemFilterDlgVM(List<CombinedSmrItem> items, ThreatListFilter filter)
        {
            TitleStr = "Filter_LT";
            IsScoreChecked = filter.MinScore != null;
            MinScore = filter.MinScore.ToString();
            IsSizeChecked = filter.MinSize != null;
            MinSize = filter.MinSize.ToString();
            IsDaysChecked = filter.Days != null;
            Days = filter.Days.ToString();
            IsItemNameChecked = !string.IsNullOrEmpty(filter.ItemName);
            ItemName = filter.ItemName;
            IsItemPathChecked = !string.IsNullOrEmpty(filter.ItemPath);
            ItemPath = filter.ItemPath;
            UpdateIsoText();
        }

        public LtString TitleStr { get; private set; }

        public bool IsScoreChecked { get; set; }
        public string MinScore { get; set; }
        public bool IsSizeChecked { get; set; }
        public string MinSize { get; set; }
        public bool IsDaysChecked { get; set; }
        public string Days { get; set; }
        public bool IsItemNameChecked { get; set; }
        public string ItemName { get; set; }
        public bool IsItemPathChecked { get; set; }
        public string ItemPath { get; set; }

        /// <summary>
        /// A criterion that is not checked, or whose number does not read, is cleared.
        /// </summary>
        public void SaveFilter(ThreatListFilter filter)
        {
            int number;
            long size;
            filter.MinScore = (IsScoreChecked && int.TryParse(MinScore, out number)) ? number : (int?)null;
            filter.MinSize = (IsSizeChecked && long.TryParse(MinSize, out size)) ? size : (long?)null;
            filter.Days = (IsDaysChecked && int.TryParse(Days, out number)) ? number : (int?)null;
            filter.ItemName = IsItemNameChecked ? ItemName : null;
            filter.ItemPath = IsItemPathChecked ? ItemPath : null;
        }
    }
}
