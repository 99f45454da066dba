/*
 * Shows one scanned file record (SmrLpFile) in the UI. The constructor maps its status to a
 * recommendation. FillInfoList rebuilds the detail rows from the language database: status, file
 * info, reputation and per-test scores. The reputation and test list are loaded on first use and
 * kept on the item, so rebuilding the rows does not query them again.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win.SMR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.SmrLpFileTbl;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Framework.Win;
using SmrSideEffect = Alvovio.Diag.Framework.Win.SMR.SmrSideEffect;

namespace Alvovio.Diag.Ui
{
    [Localize]
    public class LpSmrItem : SmrItem
    {
        const int Col0Size = 12;
        const int TestCol0Size = 5;
        const int TestCol1Size = 40;
        const int TestCol2Size = 15;

        SmrLpFile _SmrLpFile;
        List<Tables.SmrLpTest> _LpTestList;
        string _Info;

        /// <summary>
        /// Locating, and therefore copying, is allowed only when the UI runs on the machine the
        /// data came from.
        /// </summary>
        public override bool CanLocate {
            get
            {
                return AppUi.Current.IsSameMachine();
            }
        }

        public override bool CanCopy
        {
            get
            {
                return CanLocate;
            }
        }

        public override long FileId
        {
            get
            {
                return FileInfo.UID;
            }
        }

        public override string FilePath
        {
            get
            {
                return FileInfo.NativePath;
            }
        }

        public override string MD5
        {
            get
            {
                return FileInfo.MD5;
            }
        }

        public override string Name
        {
            get
            {
                return _SmrLpFile.FileName;
            }
        }

        public override string SHA256
        {
            get
            {
                return FileInfo.SHA256;
            }
        }

        public int Score
        {
            get
            {
                return _SmrLpFile.Score;
            }
        }

        public LpSmrItem(SmrLpFile smrLpFile)
        {
            _SmrLpFile = smrLpFile;
            Status = _SmrLpFile.Status;
            Type = _SmrLpFile.FileType.BuildLT(); // show as LT (WHITELIST); will be converted to localized when added to Tab.Type (LtTextBlock)
            // Good maps to Good, Bad to Remove, Unknown to Submit; any other status maps to
            // Investigate.
            switch (Status)
            {
                case StatusType.Good:
                    Recommend = RecommendType.Good;
                    break;
                case StatusType.Bad:
                    Recommend = RecommendType.Remove;
                    break;
                case StatusType.Unknown:
                    Recommend = RecommendType.Submit;
                    break;
                default:
                    Recommend = RecommendType.Investigate;
                    break;
            }
        }

        public LpSmrItem(SmrLpFile smrLpFile, bool isSelected)
            :this(smrLpFile)
        {
            IsSelected = isSelected;
        }

        protected override void SetFileInfo()
        {
            SetFileInfoFromDb(_SmrLpFile.FileId);
        }

        protected override void SetSmrRep()
        {
            SetSmrRep(FileInfo.UID);
        }

        /// <summary>
        /// Rebuilds the info list from scratch on each call. Score rows are cleared along with the
        /// info list, so repeated calls don't duplicate them.
        /// </summary>
        public override void FillInfoList()
        {
            string iso = App.Current.Iso;
            using (DbLang db = App.Current.OpenDbLang())
            {
                FileInfoList.Clear();
                FileScoreList.Clear();

                DisplayStatus(db, iso);

                DisplayFileInfo(db, iso);

                DisplayReputation(db, iso);

                DisplayTests(db, iso);
            }
        }

        /// <summary>
        /// Builds the text once and keeps it in _Info. Because the check is IsNullOrEmpty, an empty
        /// result is rebuilt on every call.
        /// </summary>
        string GetInfo()
        {
            if (String.IsNullOrEmpty(_Info))
            {
                StringBuilder sb = new StringBuilder();
                DisplaySideEffects(sb);
                _Info = sb.ToString();
            }
            return _Info;
        }

        private void DisplayReputation(Framework.DbLang dbLang, string iso)
        {
            string repTitle = dbLang.Text("Reputation_LT", iso);
            // A valid signature is shown as the whole reputation, and no reputation lookup is
            // done.
            if (FileInfo.SigStatus == SigStatusType.Valid)
                AddToFileInfoList(new SmrItemInfo(repTitle, dbLang.Text("FileValidSig_LT", iso)));
            else
            {
                // Looked up once and stored on the item, so later FillInfoList calls reuse it.
                if (SmrRep == null)
                    SmrRep = Tables.SmrRep.Lookup(dbLang, FileInfo.UID);

                // No reputation record for this UID gives a single "no reputation" row.
                if (SmrRep == null)
                    AddToFileInfoList(new SmrItemInfo(repTitle, dbLang.Text("FileNoRep_LT", iso)));
                else
                {
                    AddToFileInfoList(new SmrItemInfo(repTitle, dbLang.Text(Smr.SmrLpTest.ConvertRepType(SmrRep.Rep), App.Current.Iso)));

                    // Trusted files show only their reputation; prevalence and first-seen rows
                    // appear for every other rep type.
                    if(SmrRep.Rep != Tables.SmrRepTbl.RepType.Trusted)
                        AddToFileInfoList(new SmrItemInfo(dbLang.Text("Prevalence_LT", iso), dbLang.Text(Smr.SmrLpTest.ConvertPrevalenceType(SmrRep.Prevalence), App.Current.Iso), true));

                    if (SmrRep.Rep != Tables.SmrRepTbl.RepType.Trusted)
                        AddToFileInfoList(new SmrItemInfo(dbLang.Text("FirstSeen_LT", iso), SmrRep.FirstSeen.ToShortDateString()));
                }
            }
            // Added after every branch, so the reputation block always ends with this row.
            AddToFileInfoList(new SmrItemInfo(true));
        }

        private void DisplayTests(DbLang dbLang, string iso)
        {
            // Loaded from the Sdb database once per item, then reused on later FillInfoList calls.
            if (_LpTestList == null)
            {
                using (Diag.Framework.Db db = App.Current.Sdb.OpenDb())
                    _LpTestList = Tables.SmrLpTest.LookupList(db, FileInfo.UID);
            }

            // With no tests, neither the total score nor any score rows are shown.
            if (_LpTestList.Count > 0)
            {
                AddToFileInfoList(new SmrItemInfo(dbLang.Text("TotalScore_LT", iso), _SmrLpFile.Score.ToString()));
                AddToFileInfoList(new SmrItemInfo(true));

                // One score row per test. Test and result names are localized without passing iso.
                foreach (Tables.SmrLpTest test in _LpTestList)
                    FileScoreList.Add(new SmrItemScoreInfo(test.Score, dbLang.Text(test.Test), dbLang.Text(test.Result), test.Value));
            }
        }

        private void DisplaySideEffects(StringBuilder fileInfo)
        {

        }
        /// <summary>
        /// Writes one line: a label for the side-effect type, padded to Width, then the target.
        /// Known boot types use translated labels; others use the enum name.
        /// </summary>
        private void DisplaySideEffect(StringBuilder fileInfo, SmrSideEffect smrSideEffect)
        {
            const int Width = 17;
            StringBuilder sb = new StringBuilder();
            switch (smrSideEffect.Type)
            {
                case SideEffectType.BootCode:
                    sb.Append(Alvovio.Help.LtStringEx.Translate("LpSmrBootRecord_LT"));
                    break;
                case SideEffectType.BootKey:
                    sb.Append(Alvovio.Help.LtStringEx.Translate("LpSmrBootRegKey_LT"));
                    break;
                case SideEffectType.BootValue:
                    sb.Append(Alvovio.Help.LtStringEx.Translate("LpSmrBootRegVal_LT"));
                    break;
                default:
                    sb.Append(smrSideEffect.Type.ToString());
                    break;
            }
            int cnt = sb.Length;
            // Pads to 17 characters so that targets line up. An 8-character label gets 9 spaces; a
            // label of 17 or more characters gets none.
            for (int i = cnt; i < Width; i++)
                sb.Append(" ");

            sb.Append(smrSideEffect.Target);

            fileInfo.AppendLine(sb.ToString());
        }
    }
}
