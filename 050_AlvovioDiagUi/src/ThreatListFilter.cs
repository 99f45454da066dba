namespace Alvovio.Diag.Ui
{
    using System;
    using Alvovio.Diag.Tables;

    /// <summary>
    /// What the threat list shows: the colour check boxes (bad, investigate, good signed and
    /// unsigned), the score range of the histogram and the criteria of the filter dialog (lowest
    /// score, lowest size, changed in the last days, item name, item path).
    /// </summary>
    public class ThreatListFilter
    {
        public bool ShowBadItems { get; set; }
        public bool ShowInvestigateItems { get; set; }
        public bool ShowGoodSignedItems { get; set; }
        public bool ShowGoodUnsignedItems { get; set; }

        public int? MinScore { get; set; }
        public int? MaxScore { get; set; }

        public long? MinSize { get; set; }
        public int? Days { get; set; }
        public string ItemName { get; set; }
        public string ItemPath { get; set; }

        /// <summary>
        /// True when the item is shown: it is in the score range (matchesScore), meets the
        /// dialog's criteria (matchesCustom) and its colour is checked.
        /// </summary>
        public bool Matches(CombinedSmrItem item, out bool matchesScore, out bool matchesCustom)
        {
            matchesScore = (MinScore == null || item.Score >= MinScore) && (MaxScore == null || item.Score <= MaxScore);

            matchesCustom = (MinSize == null || item.FileSize >= MinSize)
                && (Days == null || item.FileDate >= DateTime.Now.AddDays(-Days.Value))
                && Contains(item.Name, ItemName)
                && Contains(item.FilePath, ItemPath);

            return matchesScore && matchesCustom && MatchesColor(item);
        }

        private bool MatchesColor(CombinedSmrItem item)
        {
            switch (item.Status)
            {
                case SmrLpFileTbl.StatusType.Rejected: return ShowBadItems;
                case SmrLpFileTbl.StatusType.Fail:
                case SmrLpFileTbl.StatusType.Threat: return ShowInvestigateItems;
                case SmrLpFileTbl.StatusType.Approved: return item.IsSigned ? ShowGoodSignedItems : ShowGoodUnsignedItems;
            }
            return true;
        }

        private static bool Contains(string text, string part)
        {
            return string.IsNullOrEmpty(part) || (text != null && text.IndexOf(part, StringComparison.InvariantCultureIgnoreCase) >= 0);
        }
    }
}
