using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Supports getting missing files
    /// </summary>
    public class SyvenorDef2_for_MissingFiles :
        TableRow<SyvenorDef2_for_MissingFiles, SyvenorDefTbl>,
        IGetMissingFileXRef<SyvenorDef2_for_MissingFiles>
    {
        /// <summary>
        /// DefType reads two columns, the integer type and its LTH text.
        /// </summary>
        [FieldProperty(typeof(SyvenorDefTbl), SyvenorDefTbl.Fields.DefTypeI, SyvenorDefTbl.Fields.DefType_LTH)]
        public SyvenorDefTbl.Type DefType { get; set; }
        [FieldProperty(typeof(SyvenorDefTbl), SyvenorDefTbl.Fields.DirUidFK)]
        public long DirId { get; set; }
        [FieldProperty(typeof(SyvenorDefTbl), SyvenorDefTbl.Fields.UsageIdFK)]
        public long UsageId { get; set; }
        [FieldProperty(typeof(SyvenorDefTbl), SyvenorDefTbl.Fields.DefInfoIdFK)]
        public long DefInfoId { get; set; }

        #region IGetMissingFile implementation
        /// <summary>
        /// Missing-file checks for this row key on DefInfoId, not UsageId as SyvenorDef does;
        /// FileId and the column passed below must name the same field.
        /// </summary>
        public long FileId { get { return DefInfoId; } }

        public System.Collections.Generic.ICollection<SyvenorDef2_for_MissingFiles> LookupMissingFileXRefList(Db db)
        {
            // DefInfoIdFK must match the field FileId returns, or the cross-reference would
            // compare the wrong id.
            return FsFiles.GetMissingFileXRefs<SyvenorDef2_for_MissingFiles, SyvenorDefTbl>(db, SyvenorDefTbl.DefInfoIdFK);
        }
        #endregion
    }
}
