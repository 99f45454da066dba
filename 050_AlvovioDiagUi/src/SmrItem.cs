namespace Alvovio.Diag.Ui
{
    using System.Collections.Generic;

    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Tables;
    using Alvovio.Help.DC;

    /// <summary>
    /// Base of the threat-scan list items (LP, SPE and combined results). File info and
    /// reputation are read by the subclass on first use; the info rows are what the details view
    /// shows.
    /// </summary>
    [Localize]
    public abstract partial class SmrItem : NotifyPropertyChanged
    {
        /// <summary>
        /// Recommended action, shown as SmrItemRecommendType_(name)_LT.
        /// </summary>
        public enum RecommendType
        {
            Good,
            Investigate,
            Remove,
            Submit
        }

        private bool _IsSelected;
        private IFileInfo _FileInfo;
        private SmrRep _SmrRep;

        /// <summary>
        /// Gets or sets a value indicating whether the item is checked in the list
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool _IsCopied;

        /// <summary>
        /// Gets or sets a value indicating whether the item's file was copied out
        /// </summary>
        public bool IsCopied
        {
            get { return _IsCopied; }
            set
            {
                _IsCopied = value;
                OnPropertyChanged("IsCopied");
            }
        }

        public SmrLpFileTbl.StatusType Status { get; protected set; }

        public LtString StatusStr
        {
            get { return ConvertStatusType(Status); }
        }

        public LtString Type { get; protected set; }

        public RecommendType Recommend { get; protected set; }

        /// <summary>The text id of the recommendation, as the file information shows it.</summary>
        public LtString RecommendStr
        {
            get { return "SmrItemRecommendType_" + Recommend + "_LT"; }
        }

        public abstract bool CanLocate { get; }
        public abstract bool CanCopy { get; }
        public abstract long FileId { get; }
        public abstract string FilePath { get; }
        public abstract string MD5 { get; }
        public abstract string Name { get; }
        public abstract string SHA256 { get; }

        /// <summary>
        /// Set by SetFileInfo on first read; stays null when the item has no file.
        /// </summary>
        public IFileInfo FileInfo
        {
            get
            {
                if (_FileInfo == null)
                    SetFileInfo();
                return _FileInfo;
            }
            set { _FileInfo = value; }
        }

        /// <summary>
        /// Set by SetSmrRep on first read; stays null when no reputation is stored.
        /// </summary>
        public SmrRep SmrRep
        {
            get
            {
                if (_SmrRep == null)
                    SetSmrRep();
                return _SmrRep;
            }
            set { _SmrRep = value; }
        }

        public IEnumerable<SmrSideEffect> SideEffects
        {
            get { return GetSideEffects(); }
        }

        public List<SmrItemInfo> FileInfoList { get; private set; }

        public List<SmrItemScoreInfo> FileScoreList { get; private set; }

        protected SmrItem()
        {
            FileInfoList = new List<SmrItemInfo>();
            FileScoreList = new List<SmrItemScoreInfo>();
        }

        public abstract void FillInfoList();

        protected abstract void SetFileInfo();

        protected abstract void SetSmrRep();

        protected virtual IEnumerable<SmrSideEffect> GetSideEffects()
        {
            return new SmrSideEffect[0];
        }

        /// <summary>
        /// The text id of a status, as the result filters show it.
        /// </summary>
        public static string ConvertStatusType(SmrLpFileTbl.StatusType status)
        {
            return Language.AppendLT(status.ToString());
        }

        protected void SetSmrRep(long fileId)
        {
            using (Db db = App.Current.Sdb.OpenDb())
                SmrRep = SmrRep.Lookup(db, fileId);
        }

        /// <summary>
        /// A row with an empty value is left out unless it is marked AppendOnEmpty.
        /// </summary>
        protected void AddToFileInfoList(SmrItemInfo info)
        {
            if (info.AppendOnEmpty || !string.IsNullOrEmpty(info.Value.Text))
                FileInfoList.Add(info);
        }

        protected void DisplayStatus(DbLang dbLang, string iso)
        {
            AddToFileInfoList(new SmrItemInfo(dbLang.Text("Status_LT", iso), dbLang.Text(ConvertStatusType(Status), iso)));
            AddToFileInfoList(new SmrItemInfo(dbLang.Text("Recommendation_LT", iso), dbLang.Text("SmrItemRecommendType_" + Recommend + "_LT", iso)));
        }

        protected void DisplayFileInfo(DbLang dbLang, string iso)
        {
            if (FileInfo == null)
                return;
            AddToFileInfoList(new SmrItemInfo(dbLang.Text("Path_LT", iso), FileInfo.NativePath));
            if (FileInfo.Version != null)
            {
                AddToFileInfoList(new SmrItemInfo(dbLang.Text("Version_LT", iso), FileInfo.Version.Version));
                AddToFileInfoList(new SmrItemInfo(dbLang.Text("Company_LT", iso), FileInfo.Version.CompanyName));
                AddToFileInfoList(new SmrItemInfo(dbLang.Text("Product_LT", iso), FileInfo.Version.ProductName));
            }
            AddToFileInfoList(new SmrItemInfo("MD5", MD5));
            AddToFileInfoList(new SmrItemInfo("SHA256", SHA256));
        }
    }
}
