/*
 * Holds the selection state and the per-entry counts of the SMR list filters, grouped by program
 * type, by result status and by score range. Counts are rebuilt by zeroing them with
 * ResetFilterCounts and then feeding each entry to AddFilterCounts. SetLpFilters takes its entries
 * from the database rows, while SMRHomePageButton.SetFilterCounts takes them from the scan's
 * program list. IsSmrProgramDisplayed then checks one entry against the selected filters and, when
 * enabled, against the ScoreMin to ScoreMax range that SetMinMax loads. TrustedCustom status is
 * counted and filtered as Unknown, so it follows the Unknown filter.
 */
namespace Alvovio.Diag.Ui
{
    using System;
    using System.Collections.Generic;

    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Win.SMR;
    using Alvovio.Diag.Tables;

    using Alvovio.Diag.Smr;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Framework.Language;

    /// <summary>
    /// Class for some SMR item filters
    /// </summary>
    public class SmrItemFilters
    {
        public List<SmrProgramTypeFilter> ProgramFilterList { get; set; }

        public List<SmrResultFilter> ResultFilterList { get; set; }

        public bool AllFiles { get; set; }

        public string FileNameFilter { get; set; }

        public bool IsAllChecked { get; set; }

        /// <summary>
        /// When true, IsSmrProgramDisplayed(SmrLpFile) also hides entries whose score lies outside
        /// ScoreMin to ScoreMax.
        /// </summary>
        public bool IsBetweenChecked { get; set; }

        /// <summary>
        /// Gets or sets the Score Minimum
        /// </summary>
        public int ScoreMin { get; set; }

        /// <summary>
        /// Gets or sets the Score Maximum
        /// </summary>
        public int ScoreMax { get; set; }

        /// <summary>
        /// Initializes SmrItemFilters
        /// </summary>
        public SmrItemFilters()
        {
            this.IsAllChecked = true;
            this.IsBetweenChecked = false;

            // Starts with one selected filter for each ProgramType name, which the program type
            // lookups in IsSmrProgramDisplayed rely on.
            this.ProgramFilterList = CreateSmrProgramTypeFilterList();
            this.ResultFilterList = CreateSmrResultFilterList();
        }

        public void SetMinMax()
        {
            // Without a current App there is no database, so ScoreMin and ScoreMax keep their
            // previous values.
            if (App.Current != null)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    this.ScoreMin = this.GetMinMax(db, "min");
                    this.ScoreMax = this.GetMinMax(db, "max");
                }
            }
        }

        /// <summary>
        /// Runs the SQL aggregate named by operation ("min" or "max") over score_lth.
        /// </summary>
        private int GetMinMax(Db db, string operation)
        {
            int value = 0;

            try
            {
                value = Sql.ExecuteScalar<int>(db, string.Format("select {0}(score_lth) from SmrLpFileTbl", operation));
            }
            catch (Exception)
            {
            }

            return value;
        }

        public void ResetFilterCounts()
        {
            if (this.ProgramFilterList != null)
            {
                foreach (SmrProgramTypeFilter filter in this.ProgramFilterList)
                {
                    filter.Count = 0;
                }

                // The result counts are zeroed only when the program filter list exists.
                foreach (SmrResultFilter filter in this.ResultFilterList)
                {
                    filter.Count = 0;
                }
            }
        }

        public void AddFilterCounts(Alvovio.Diag.Framework.Win.SMR.ProgramType programType, SmrLpFileTbl.StatusType resultType)
        {
            // A program type with no filter in the list is not counted.
            SmrProgramTypeFilter programTypeFilter = this.ProgramFilterList.Find(p => p.ProgramType == programType);
            if (programTypeFilter != null)
            {
                programTypeFilter.Count++;
            }

            // We are combining TrustedCustom with Unknown
            // This is mainly for the filter UI. The TrustedCustom status is an internal status
            if (resultType == SmrLpFileTbl.StatusType.TrustedCustom)
            {
                resultType = SmrLpFileTbl.StatusType.Unknown;
            }

            // A status with no result filter, after the TrustedCustom mapping, is not counted.
            SmrResultFilter resultFilter = this.ResultFilterList.Find(p => p.Result == resultType);
            if (resultFilter != null)
            {
                resultFilter.Count++;
            }
        }

        public void SetLpFilters()
        {
            // Counts are zeroed first so that repeated calls do not add up.
            this.ResetFilterCounts();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                ICollection<SmrLpFile> smrLpFiles = SmrLpFile.LookupList(db);
                foreach (SmrLpFile smrLpFile in smrLpFiles)
                {
                    this.AddFilterCounts(smrLpFile.FileType, smrLpFile.Status);
                }
            }
        }

        public bool IsSmrProgramDisplayed(Alvovio.Diag.Framework.Win.SMR.ProgramType programType, SmrLpFileTbl.StatusType resultType)
        {
            // We are combining TrustedCustom with Unknown
            // This is mainly for the filter UI. The TrustedCustom status is an internal status
            if (resultType == SmrLpFileTbl.StatusType.TrustedCustom)
            {
                resultType = SmrLpFileTbl.StatusType.Unknown;
            }

            SmrProgramTypeFilter programTypeFilter = this.ProgramFilterList.Find(p => p.ProgramType == programType);
            if (programTypeFilter.IsSelected == false)
            {
                return false;
            }

            // A status that has no result filter is not hidden by this check.
            SmrResultFilter resultFilter = this.ResultFilterList.Find(p => p.Result == resultType);
            if (resultFilter != null && resultFilter.IsSelected == false)
            {
                return false;
            }

            return true;
        }

        public bool IsSmrProgramDisplayed(SmrLpFile smrLpFile)
        {
            if (!this.IsSmrProgramDisplayed(smrLpFile.FileType, smrLpFile.Status))
            {
                return false;
            }

            // The range is inclusive: with ScoreMin 10 and ScoreMax 50, a score of 50 is shown and
            // a score of 51 is hidden.
            if (this.IsBetweenChecked)
            {
                if (smrLpFile.Score < this.ScoreMin || smrLpFile.Score > this.ScoreMax)
                {
                    return false;
                }
            }

            return true;
        }

        public static List<SmrProgramTypeFilter> CreateSmrProgramTypeFilterList()
        {
            List<SmrProgramTypeFilter> smrProgramTypeFilterList = new List<SmrProgramTypeFilter>();

            string[] typeNames = Enum.GetNames(typeof(Alvovio.Diag.Framework.Win.SMR.ProgramType));
            // Names are sorted so the filters appear in alphabetical order, not in enum value
            // order.
            Array.Sort(typeNames);
            foreach (string typeName in typeNames)
            {
                SmrProgramTypeFilter filter = new SmrProgramTypeFilter(SdConvert.GetEnumItem<Alvovio.Diag.Framework.Win.SMR.ProgramType>(typeName));
                filter.IsSelected = true;
                smrProgramTypeFilterList.Add(filter);
            }

            return smrProgramTypeFilterList;
        }

        public static List<SmrResultFilter> CreateSmrResultFilterList()
        {
            // Only Remove and Unknown get an explicit true; TrustedCustom has no entry of its own
            // because it is counted as Unknown.
            List<SmrResultFilter> smrResultFilterList = new List<SmrResultFilter>() 
            {
                new SmrResultFilter(SmrLpFileTbl.StatusType.Remove, true),
                new SmrResultFilter(SmrLpFileTbl.StatusType.Unknown, true),
                new SmrResultFilter(SmrLpFileTbl.StatusType.Good)
            };

            return smrResultFilterList;
        }

        /// <summary>
        /// Returns false as soon as any filter is unselected, and returns true for an empty list.
        /// </summary>
        public static bool AreAllSelected(List<SmrItemFilter> list)
        {
            SmrItemFilter selected = list.Find(p => p.IsSelected == false);
            if (selected != null)
            {
                return false;
            }

            return true;
        }
    }
}
