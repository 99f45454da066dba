using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Get SPE status
    /// </summary>
    public class SpeStatus
    {
        [TextModule(Db.Main)]
        const string SpeReport = "SpeReport";

        /// <summary>
        /// This name has no TextModule attribute, unlike its neighbours.
        /// </summary>
        const string SpeDefStatus = "SpeDefStatus";
        [TextModule(Db.Main)]
        const string SpeDefVersion = "SpeDefVersion";

        /// <summary>
        /// Static construction.
        /// </summary>
        static SpeStatus()
        {
            // Registers the run check on the framework App at first use of this type, so the
            // framework can ask without referencing this class directly.
            Alvovio.Diag.Framework.App.HasSpeRun = HasSpeRun;
        }

        /// <summary>
        /// Has SPE run.
        /// </summary>
        /// <returns></returns>
        static bool HasSpeRun()
        {
            try
            {
                // Any failure reading the saved report status, such as a database error, is
                // treated as "not run".
                return (new SpeStatus()).IsReportSaved;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Get if LP report was saved.
        /// </summary>
        public bool IsReportSaved
        {
            get
            {
                // Any saved state counts as having run; ReportStatus gives NotRun when nothing
                // was saved.
                return LpaStatus.ReportStatus(SpeReport) != LpaStatus.StatusType.NotRun;
            }
        }

        /// <summary>
        /// Count of bad files.
        /// </summary>
        public int CountBad
        {
            get
            {
                return CountFiles(SmrLpFileTbl.StatusType.Bad);
            }
        }
        /// <summary>
        /// Count of files needing investigation.
        /// </summary>
        public int CountInvestigate
        {
            get
            {
                return CountFiles(SmrLpFileTbl.StatusType.Suspicious);
            }
        }
        /// <summary>
        /// Counts files of a type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        int CountFiles(SmrLpFileTbl.StatusType type)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    // Counts rows in SmrFileTbl using a status value from SmrLpFileTbl.StatusType,
                    // so the two tables must share status numbering.
                    Sql<SmrFileTbl> sql = new Sql<SmrFileTbl>(db);
                    sql.Where.And(SmrFileTbl.StatusI, SqlWhere.Operator.Equal, (int)type);
                    return sql.RowCount();
                }
                catch 
                {
                    // A query failure reports zero files rather than throwing to the caller.
                    return 0;
                }
            }

        }

        /// <summary>
        /// Saved word/phrase/sentence defs status value.
        /// </summary>
        public Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType DefStatus
        {
            get
            {
                // NotConfigured is returned when no value was ever saved; a database error instead
                // yields default(T), the enum's zero value.
                return Status<Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType>(SpeDefStatus, Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.NotConfigured);
            }
        }

        /// <summary>
        /// Saved defs version string.
        /// </summary>
        public string DefVersion
        {
            get
            {
                // Returns empty when no version was saved; on a database error it returns null,
                // since default(string) is null.
                return Status<string>(SpeDefVersion, string.Empty);
            }
        }

        /// <summary>
        /// Save status.
        /// </summary>
        /// <param name="db">Db instance.</param>
        /// <param name="status"></param>
        /// <param name="defStatus"></param>
        /// <param name="def"></param>
        public void Save(Db db, bool status, Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType defStatus, SmrDefinitions def)
        {
            // All three values are saved under the same object name so they are read back as one
            // set.
            ObjectName oName = new ObjectName();
            try
            {
                // Values are written in order and errors are swallowed, so a failure partway
                // leaves earlier values saved and later ones unchanged.
                DbVar.Set(db, SpeReport, status, oName);
                // Stored as Int32 so Status<DefStatusType> can read it back as the enum.
                DbVar.Set(db, SpeDefStatus, (Int32)defStatus, oName);
                DbVar.Set(db, SpeDefVersion, def.ToString(), oName);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Status fetcher.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="osVarName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        static T Status<T>(string osVarName, T defaultValue)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    return DbVar.Get<T>(db, osVarName, defaultValue);
                }
                catch (Exception)
                {
                    // db errors (e.g. locks) are ignored
                }
            }
            // Reached only after an exception; this is default(T), not the caller's default value.
            return default(T);
        }

        #region printing

        /// <summary>
        /// Status walla
        /// </summary>
        /// <param name="defStatus"></param>
        /// <returns></returns>
        public static LtString DefStatusTypeSingleWord(Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType defStatus)
        {
            switch (defStatus)
            {
                case Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.Current:
                // An outdated COM wrapper still counts as current definitions for display.
                case Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.CurrentButOutdatedComWrapper:
                    return "Current_LT";
                case Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.Default:
                    return "Default_LT";
                // Every other status, including NotConfigured, is shown as not current.
                default:
                    return "NotCurrent_LT";
            }
        }

        /// <summary>
        /// Status walla
        /// </summary>
        /// <param name="defStatus"></param>
        /// <returns></returns>
        public static LtString DefStatusTypeSentence(Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType defStatus)
        {
            switch (defStatus)
            {
                case Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.Current:
                case Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.CurrentButOutdatedComWrapper:
                    return "CurrentDefs_LT";
                case Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType.Default:
                    return "DefaultDefs_LT";
                default:
                    // Every status other than current or default is reported as a download error.
                    return "DefsDlError_LT";
            }
        }

        #endregion
    }
}
