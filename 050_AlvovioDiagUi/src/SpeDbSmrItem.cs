namespace Alvovio.Diag.Ui
{
    using System.Collections.Generic;

    using Alvovio.Diag.Os;
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Smr;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;

    using System;

    /// <summary>
    /// Settings Page SmrItem that handles some of the smr item information I/O.
    /// This class bridges data between SmrFile and SmrItem
    /// </summary>
    [Localize]
    public class SpeDbSmrItem : SmrItem
    {
        /// <summary>
        /// SmrFile Result Column of the Post Scan Listview
        /// </summary>
        private const int Col0Size = 12;

        /// <summary>
        /// Smr file object
        /// </summary>
        private SmrFile _SmrFile;

        /// <summary>
        /// Gets a value indicating whether user can open or locate the file system path
        /// </summary>
        public override bool CanLocate
        {
            // Locating a file makes sense only when the stored data came from this machine.
            get { return AppUi.Current.IsSameMachine(); }
        }

        /// <summary>
        /// Gets a value that specifies if Copy and Locate buttons are enabled
        /// </summary>
        public override bool CanCopy
        {
            // Copy follows the same same-machine rule as Locate.
            get { return this.CanLocate; }
        }

        /// <summary>
        /// Gets the FileId of the SMR file (db rowid)
        /// </summary>
        public override long FileId
        {
            get { return _SmrFile.FileId; }
        }

        /// <summary>
        /// Gets the file path of the SMR file
        /// </summary>
        public override string FilePath
        {
            get { return _SmrFile.SmrTarget; }
        }

        /// <summary>
        /// Gets the MD5 of the SMR file
        /// </summary>
        public override string MD5
        {
            get { return _SmrFile.SmrMD5; }
        }

        /// <summary>
        /// Gets the name of the smr item in NativePath format
        /// </summary>
        public override string Name
        {
            get { return _SmrFile.Name; }
        }

        /// <summary>
        /// Gets the SHA-256 of the SMR file
        /// </summary>
        public override string SHA256
        {
            get { return _SmrFile.SmrSHA256; }
        }

        /// <summary>
        /// Initializes SpeDbSmrItem
        /// </summary>
        /// <param name="smrFile">The SmrFile table
        /// holding the data for this SPE Scan item</param>
        public SpeDbSmrItem(SmrFile smrFile)
        {
            _SmrFile = smrFile;
            // Status is kept as stored; only Recommend folds TrustedCustom into Investigate.
            this.Status = _SmrFile.Status;
            this.Type = new LtString(_SmrFile.SmrType.BuildLT());

            // Any status that is not Good or Remove, including TrustedCustom, maps to Investigate.
            switch (_SmrFile.Status)
            {
                case SmrLpFileTbl.StatusType.Good:
                    this.Recommend = RecommendType.Good;
                    break;
                case SmrLpFileTbl.StatusType.Remove:
                    this.Recommend = RecommendType.Remove;
                    break;
                case SmrLpFileTbl.StatusType.TrustedCustom:
                case SmrLpFileTbl.StatusType.Unknown:
                default:
                    this.Recommend = RecommendType.Investigate;
                    break;
            }
        }

        /// <summary>
        /// Fills the FileInfoList with data indicating the classifcation
        /// of the SMR file
        /// </summary>
        public override void FillInfoList()
        {
            string iso = App.Current.Iso;
            using (DbLang dl = App.Current.OpenDbLang(TranslationContext.DiagEngine))
            {
                // The list is cleared first, so repeated calls do not duplicate entries.
                this.FileInfoList.Clear();
                // The order of these calls sets the display order: status, then file info, then
                // reputation.
                this.DisplayStatus(dl, iso);
                this.DisplayFileInfo(dl, iso);
                this.DisplayReputation(dl, iso);
            }
        }

        /// <summary>
        /// Sets the SmrFile member
        /// </summary>
        protected override void SetFileInfo()
        {
            FileInfoTester fit = new FileInfoTester();
            fit.NativePathSet = _SmrFile.SmrTarget;
            fit.SHA256Set = _SmrFile.SmrSHA256;
            fit.MD5Set = _SmrFile.SmrMD5;
            fit.VersionSet(_SmrFile.FileCompany, _SmrFile.FileProduct, _SmrFile.FileVersion);

            // We don't store Signature in this SMR file
            // This should not be set to something different
            fit.SigStatusSet = SigStatusType.None;

            FileInfo = fit;
        }

        /// <summary>
        /// Sets the SmrRep member
        /// </summary>
        protected override void SetSmrRep()
        {
            // A failed lookup leaves SmrRep unchanged.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    SmrRep = SmrRep.Lookup(db, _SmrFile.SmrMD5);
                }
                catch (System.Exception)
                {
                    // No rep
                }
            }
        }

        /// <summary>
        /// Gets the list of SMR side effects
        /// </summary>
        /// <returns>List of SMR side effects</returns>
        protected override IEnumerable<SmrSideEffect> GetSideEffects()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    // Only NullReferenceException becomes an empty result; other exceptions pass
                    // to the caller.
                    return SmrSideEffect.LookupList(db, _SmrFile.RowId);
                }
                catch (System.NullReferenceException)
                {
                    return new SmrSideEffect[0];
                }
            }
        }
    }
}
