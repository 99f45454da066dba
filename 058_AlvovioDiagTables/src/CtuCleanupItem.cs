/*
 * Maps one row of the CtuCleanupTbl table onto typed properties through FieldProperty attributes,
 * and saves it with an insert-or-update keyed on Id. Save first queries for a row with the same
 * Id. It then either writes the whole object as a new row or rewrites every non-key column of the
 * existing one, stamping ModifiedOn first. Remove is a virtual hook whose base version only
 * reports failure.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class CtuCleanupItem : TableRow<CtuCleanupItem, CtuCleanupTbl>
    {
        #region Properties
        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.Id)]
        public long Id               { get; set; }

        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.Location)]
        public string Location       { get; set; }
        
        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.Selection)]
        public string Selection      { get; set; }

        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.Path)]
        public string Path           { get; set; }
        
        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.Size)]
        public long Size             { get; set; }
        
        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.IsError)]
        public bool IsError          { get; set; }

        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.IsDeleted)]
        public bool IsDeleted        { get; set; }

        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.CreatedOn)]
        public DateTime CreatedOn    { get; set; }

        [FieldProperty(typeof(CtuCleanupTbl), CtuCleanupTbl.Fields.ModifiedOn)]
        public DateTime ModifiedOn   { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns true once the insert or update finishes. A DbException from the lookup or the
        /// write is swallowed and yields false, while any other exception propagates.
        /// </summary>
        public bool Save(Db db)
        {
            Sql sql = new Sql(db, CtuCleanupTbl.ToString());

            sql.AddField(CtuCleanupTbl.Id);
            sql.AddField(CtuCleanupTbl.Path);
            // Update below reuses this where clause, so the update touches only rows whose Id
            // equals this item's Id.
            sql.Where.And(CtuCleanupTbl.Id, SqlWhere.Operator.Equal, Id);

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
                    Update(db, new List<Field>() { CtuCleanupTbl.Location, CtuCleanupTbl.Selection, 
                                                   CtuCleanupTbl.Path, CtuCleanupTbl.Size,
                                                   CtuCleanupTbl.IsError, CtuCleanupTbl.IsDeleted,
                                                   CtuCleanupTbl.CreatedOn, CtuCleanupTbl.ModifiedOn}, sql.Where);
                }

                return true;
            }
            catch (DbException)
            {
            }
            return false;
        }

        /// <summary>
        /// The base version returns CtuCleanupResult.Error without touching the table; because it
        /// is virtual, a derived item can supply real removal.
        /// </summary>
        public virtual CtuCleanupResult Remove()
        {
            return CtuCleanupResult.Error;
        }

        #endregion
    }
}
