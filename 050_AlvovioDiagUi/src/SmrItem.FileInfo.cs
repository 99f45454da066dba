namespace Alvovio.Diag.Ui
{
    using Alvovio.Diag.Framework;

    /// <summary>
    /// The SmrItem members that read the file table (032 FileInfo) and the SMR reputation texts
    /// (053 SmrLpTest); kept apart so the rest of SmrItem builds while those are held out.
    /// </summary>
    public abstract partial class SmrItem
    {
        protected void SetFileInfoFromDb(long fileId)
        {
            using (Db db = App.Current.Sdb.OpenDb())
                FileInfo = Alvovio.Diag.Os.FileInfo.Lookup(db, fileId);
        }

        protected void DisplayReputation(DbLang dbLang, string iso)
        {
            string title = dbLang.Text("Reputation_LT", iso);
            if (SmrRep == null)
            {
                AddToFileInfoList(new SmrItemInfo(title, dbLang.Text("FileNoRep_LT", iso)));
                return;
            }
            AddToFileInfoList(new SmrItemInfo(title, dbLang.Text(Alvovio.Diag.Smr.SmrLpTest.ConvertRepType(SmrRep.Rep), iso)));
            AddToFileInfoList(new SmrItemInfo(dbLang.Text("Prevalence_LT", iso), dbLang.Text(Alvovio.Diag.Smr.SmrLpTest.ConvertPrevalenceType(SmrRep.Prevalence), iso), true));
            AddToFileInfoList(new SmrItemInfo(dbLang.Text("FirstSeen_LT", iso), SmrRep.FirstSeen.ToShortDateString()));
        }
    }
}
