/*
 * Converts SMR file and reputation states into report statuses, builds language-table keys, and
 * provides the row class for SmrLpFileTbl. SmrLpFile maps each property to columns through
 * FieldProperty attributes, while the TableRow base does the reads and writes. Lookups, score
 * updates and rep-id updates all find the row by FileIdFK rather than RowId. The static Update
 * overloads read the row first, change fields on it, and then write back only the columns they
 * list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SQLite;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;

namespace Alvovio.Diag.Tables
{
	public static class ExtensionMethods
	{
        /// <summary>
        /// Folds the many StatusType values into four report statuses. Bad and its aliases (Remove,
        /// Mal, Rejected, Risk, NotGood) give Error, and Good gives Ok. Investigate or Submit, with
        /// aliases such as Threat, Fail and Virus, give Warning. Everything else, for example
        /// NotTested, Unknown or Quarantine, gives NoData.
        /// </summary>
        public static SdRptTbl.StatusType ToRptStatus(this SmrLpFileTbl.StatusType status)
        {
            switch (status)
            {
                case SmrLpFileTbl.StatusType.Bad: return SdRptTbl.StatusType.Error;
                case SmrLpFileTbl.StatusType.Good: return SdRptTbl.StatusType.Ok;
                case SmrLpFileTbl.StatusType.Investigate: 
                case SmrLpFileTbl.StatusType.Submit: return SdRptTbl.StatusType.Warning;
                default: return SdRptTbl.StatusType.NoData;
            }
        }

        /// <summary>
        /// NoTrustMany gives Error, NoTrustSome gives Warning, and TrustSome or AlvovioTrusted give
        /// Ok. Any other value, including an undefined integer cast to RepType, falls to NoData.
        /// </summary>
        public static SdRptTbl.StatusType ToRptStatus(this SmrRepTbl.RepType rep)
        {
            switch (rep)
            {
                case SmrRepTbl.RepType.NoTrustMany: return SdRptTbl.StatusType.Error;
                case SmrRepTbl.RepType.NoTrustSome: return SdRptTbl.StatusType.Warning;
                case SmrRepTbl.RepType.TrustSome:
                case SmrRepTbl.RepType.AlvovioTrusted: return SdRptTbl.StatusType.Ok;
                default: return SdRptTbl.StatusType.NoData;
            }
        }

        /// <summary>
        /// Builds a language-table key, e.g. a defined value named X gives "SyvenorDefType_X_LT";
        /// an undefined value gives the Unknown key so the key is never built from a raw number.
        /// </summary>
        public static string ToLTString(this SyvenorDefTbl.Type type)
        {
            if (Enum.IsDefined(typeof(SyvenorDefTbl.Type), type))
            {
                return "SyvenorDefType_" + type.ToString() + "_LT";
            }
            else
            {
                return "SyvenorDefType_Unknown_LT";
            }
        }
    }

    /// <summary>
    /// Status and StatusSource each name two columns in their FieldProperty: an integer code and
    /// its text form.
    /// </summary>
    public class SmrLpFile : TableRow<SmrLpFile, SmrLpFileTbl>
    {
        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.RowId)]
        public Int64 RowId { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.FileIdFK)]
        public Int64 FileId { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.SmrRepIdFK)]
        public Int64 RepId { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.FileName_LTH)]
        public string FileName { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.FileTypeI)]
        public ProgramType FileType { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.Source_LTHD, MinDbVersion = "2.1.9")]
        public string Source { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.StatusI, SmrLpFileTbl.Fields.Status_LTHD)]
        public SmrLpFileTbl.StatusType Status { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.SourceStatusI, SmrLpFileTbl.Fields.SourceStatus_LTHD)]
        public SmrLpFileTbl.StatusSourceType StatusSource { get; set; }

        [FieldProperty(typeof(SmrLpFileTbl), SmrLpFileTbl.Fields.Score_LTH)]
        public int Score { get; set; }

        /// <summary>
        /// A new row starts untested, with no source and score 0. NotTested is 0, the value
        /// LookupListNotTested filters StatusI on.
        /// </summary>
        public SmrLpFile()
        {
            Status = SmrLpFileTbl.StatusType.NotTested;
            StatusSource = SmrLpFileTbl.StatusSourceType.None;
            Score = 0;
        }

        /// <summary>
        /// Chains to the default constructor, so the untested defaults still apply. Source is built
        /// by passing the file type's enum name to Language.AppendLT.
        /// </summary>
        public SmrLpFile(Int64 fileId, string fileName, ProgramType fileType)
            : this()
        {
            FileId = fileId;
            FileName = fileName;
            FileType = fileType;
            Source = Language.AppendLT(fileType.ToString());
        }

        /// <summary>
        /// Sets the three values on this instance, then writes StatusI, SourceStatusI and Score_LTH
        /// to rows whose FileIdFK equals this FileId. Status_LTHD and SourceStatus_LTHD are not in
        /// the list, whereas the six-column static Update writes both forms.
        /// </summary>
        public void UpdateScore(Db db, SmrLpFileTbl.StatusType status, SmrLpFileTbl.StatusSourceType statusSource, int score)
        {
            Score = score;
            Status = status;
            StatusSource = statusSource;
            SqlWhere where = new SqlWhere();
            where.And(SmrLpFileTbl.FileIdFK, SqlWhere.Operator.Equals, FileId);
            Update(db, new List<Field>() { SmrLpFileTbl.StatusI, SmrLpFileTbl.SourceStatusI, SmrLpFileTbl.Score_LTH }, where);
        }

        /// <summary>
        /// Filters on FileIdFK equals fileId and returns the base Lookup's result. FileIdFK is
        /// declared NoDuplicate in SmrLpFileTbl.
        /// </summary>
        public static SmrLpFile Lookup(Db db, Int64 fileId)
        {
            SqlWhere where = new SqlWhere();
            where.And(SmrLpFileTbl.FileIdFK, SqlWhere.Operator.Equals, fileId);

            return TableRow<SmrLpFile, SmrLpFileTbl>.Lookup(db, where);
        }

        /// <summary>
        /// Read-modify-write: looks up the row by file id, sets rep id, score, status and source,
        /// then writes six columns, each status as both integer and text, with the same FileIdFK
        /// filter. Any exception from the lookup or the write is caught and discarded, so the
        /// caller is not told whether the update happened.
        /// </summary>
        public static void Update(Db db, Int64 fileId, Int64 repId, int score, SmrLpFileTbl.StatusType status, SmrLpFileTbl.StatusSourceType source)
        {
            SqlWhere where = new SqlWhere();
            where.And(SmrLpFileTbl.FileIdFK, SqlWhere.Operator.Equals, fileId);
            try
            {
                SmrLpFile row = Lookup(db, fileId);
                row.RepId = repId;
                row.Score = score;
                row.Status = status;
                row.StatusSource = source;

                row.Update(db, new List<Field>() { 
                SmrLpFileTbl.SmrRepIdFK, 
                SmrLpFileTbl.Score_LTH, 
                SmrLpFileTbl.Status_LTHD,
                SmrLpFileTbl.StatusI,
                SmrLpFileTbl.SourceStatus_LTHD,
                SmrLpFileTbl.SourceStatusI
                }, where);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same read-then-write as the overload above, but only SmrRepIdFK is written, so score and
        /// status keep their stored values. Exceptions are likewise caught and discarded.
        /// </summary>
        public static void Update(Db db, Int64 fileId, Int64 repId)
        {
            SqlWhere where = new SqlWhere();
            where.And(SmrLpFileTbl.FileIdFK, SqlWhere.Operator.Equals, fileId);
            try
            {
                SmrLpFile row = Lookup(db, fileId);
                row.RepId = repId;
                row.Update(db, new List<Field>() { 
                SmrLpFileTbl.SmrRepIdFK, 
                }, where);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches on the integer StatusI only; None and NONE share the NotTested value 0, so they
        /// match too.
        /// </summary>
        public static List<SmrLpFile> LookupListNotTested(Db db)
        {
            SqlWhere where = new SqlWhere();
            where.And(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SmrLpFileTbl.StatusType.NotTested);

            return new List<SmrLpFile>(TableRow<SmrLpFile, SmrLpFileTbl>.LookupList(db, where));
        }

        /// <summary>
        /// The Sql names the table and adds no filter, so every row comes back, ordered by
        /// FileName_LTH ascending.
        /// </summary>
        public static List<SmrLpFile> LookupListSorted(Db db) 
        {
            Sql sql = new Sql(db, SmrLpFileTbl.ToString());
            sql.AddOrderBy(SmrLpFileTbl.FileName_LTH, SqlInst.OrderBy.Ascending);
            return new List<SmrLpFile>(TableRow<SmrLpFile, SmrLpFileTbl>.LookupList(sql));
        }
    }
}
