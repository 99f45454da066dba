/*
 * Holds one startup-program record of the CtuStartupTbl table, with status and type columns stored
 * as ordinals of CtuStartupItemStatus and CtuStartupItemType. Save checks by Id whether the row
 * exists. It inserts the full object when the row is missing and otherwise updates only the
 * status, error and modification columns. So the descriptive columns and InitialStatus are fixed
 * by the first insert, and later saves change only CurrentStatus, IsError, ErrorMessage and
 * ModifiedOn.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class CtuStartupItem : TableRow<CtuStartupItem, CtuStartupTbl>
    {
        #region Properties
        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.Id)]
        public long Id                              { get; set; }

        /// <summary>
        /// Save never updates this column after the insert, so it keeps the value the row was
        /// created with, while CurrentStatus is rewritten on each later save.
        /// </summary>
        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.InitialStatus)]
        public CtuStartupItemStatus InitialStatus   { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.CurrentStatus)]
        public CtuStartupItemStatus CurrentStatus   { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.ProgramName)]
        public string ProgramName                   { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.Publisher)]
        public string Publisher                     { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.FileName)]
        public string FileName                      { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.StartupType)]
        public CtuStartupItemType StartupType       { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.Path)]
        public string Path                          { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.IsError)]
        public bool IsError                         { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.ErrorMessage)]
        public string ErrorMessage                  { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.CreatedOn)]
        public DateTime CreatedOn                   { get; set; }

        [FieldProperty(typeof(CtuStartupTbl), CtuStartupTbl.Fields.ModifiedOn)]
        public DateTime ModifiedOn                  { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// A DbException while checking or writing makes Save return false; other exceptions are
        /// not caught. On the insert path ModifiedOn is not touched, so it holds whatever the
        /// caller set.
        /// </summary>
        public bool Save(Db db)
        {
            Sql sql = new Sql(db, CtuStartupTbl.ToString());

            sql.AddField(CtuStartupTbl.Id);
            // Only the Id column is selected because the result is used just to count matches; the
            // same where clause then limits the update to this Id.
            sql.Where.And(CtuStartupTbl.Id, SqlWhere.Operator.Equal, Id);

            try
            {
                if (sql.ExecuteRows(ExecuteType.Reader).Rows.Count == 0)
                {
                    // insert the new values
                    Write(db);
                }
                else
                {
                    // update the last modified time
                    ModifiedOn = DateTime.UtcNow;

                    // update the existing row
                    Update(db, new List<Field>() { CtuStartupTbl.CurrentStatus, CtuStartupTbl.IsError,
                                                   CtuStartupTbl.ErrorMessage, CtuStartupTbl.ModifiedOn }, sql.Where);
                }

                return true;
            }
            catch (DbException)
            {
            }
            return false;
        }

        #endregion
    }
}
