/*
 * Turns a raw reputation reply into table values and stores it. Reputation maps the score and
 * first-seen date to a rating, and Prevelance maps the prevalence band to a category. The instance
 * WriteLpRep writes a rep row keyed by FileId and links that file's LP row to the new rep id. The
 * static overload writes a row keyed by MD5 hash and links nothing.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Smr
{
    public class SmrFileRep : SmrFileInfo
    {
        public long FileId { get; set; }

        #region  SmrFileRep
        public SmrFileRep(long fileId, string fullPath, string md5Hash, string sha256)
            : base(fullPath, md5Hash, sha256)
        {
            FileId = fileId;
        }
        #endregion

        #region  WriteLpRep - write LP
        public void WriteLpRep(Db db, SmrReputation rep)
        {
            long repId = new SmrRep(FileId, Reputation(rep.Reputation, rep.FirstSeen), rep.FirstSeen,
                Prevelance(rep.PrevalenceBand)).Write(db);
            SmrLpFile.Update(db, FileId, repId);
        }
        #endregion

        #region  WriteLpRep
        public static void WriteLpRep(Db db, SmrReputation rep, string md5Hash)
        {
            new SmrRep(md5Hash, Reputation(rep.Reputation, rep.FirstSeen), rep.FirstSeen, Prevelance(rep.PrevalenceBand)).Write(db);
        }
        #endregion

        #region  Reputation - get rep
        /// <summary>
        /// A FirstSeen in year 1601 gives Unkown whatever the score. Otherwise: 75 and up is Good
        /// (e.g. 80), 8 to 74 is ProbablyGood, -14 to 7 is Unkown, -19 to -15 is ProbablyBad, and
        /// -20 or lower is BadRep.
        /// </summary>
        public static SmrRepTbl.RepType Reputation(int rep, DateTime FirstSeen)
        {
            if (FirstSeen.Year == 1601)
                return SmrRepTbl.RepType.Unkown;
            if (rep >= 75)
                return SmrRepTbl.RepType.Good;
            if (rep >= 8)
                return SmrRepTbl.RepType.ProbablyGood;
            if (rep > (-15))
                return SmrRepTbl.RepType.Unkown;
            if (rep > (-20))
                return SmrRepTbl.RepType.ProbablyBad;
            return SmrRepTbl.RepType.BadRep;
        }
        #endregion

        #region  Prevelance - caculate
        /// <summary>
        /// Band 0 is Low, 71 and above is High, and 1 to 70 is Unkown.
        /// </summary>
        public static SmrRepTbl.PrevalenceType Prevelance(uint PrevalenceBand)
        {
            if (PrevalenceBand == 0)
                return SmrRepTbl.PrevalenceType.Low;
            if (PrevalenceBand >= 71)
                return SmrRepTbl.PrevalenceType.High;
            return SmrRepTbl.PrevalenceType.Unkown;
        }
        #endregion
    }
}
