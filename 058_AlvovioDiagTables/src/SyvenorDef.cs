/*
 * Maps one SyvenorDefTbl row to typed properties and lets the missing-file and missing-directory
 * checks find rows whose referenced file or directory is absent. The file check keys on UsageIdFK,
 * which FileId exposes through UsageId. The directory check keys on DirUidFK. LookupList selects
 * the rows of one def type.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Supports getting missing files
    /// </summary>
    public class SyvenorDef :
        TableRow<SyvenorDef, SyvenorDefTbl>,
        IGetMissingFileXRef<SyvenorDef>,
        IGetMissingDirXRef<SyvenorDef>
    {
        /// <summary>
        /// The attribute names both the integer DefTypeI column and the DefType_LTH column for this
        /// one enum property.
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
        /// FileId must name the same field as the column passed below, here UsageId with UsageIdFK.
        /// </summary>
        public long FileId { get { return UsageId; } }

        public System.Collections.Generic.ICollection<SyvenorDef> LookupMissingFileXRefList(Db db)
        {
            return FsFiles.GetMissingFileXRefs<SyvenorDef, SyvenorDefTbl>(db, SyvenorDefTbl.UsageIdFK);
        }
        #endregion

        #region IGetMissingDir implementation
        public ICollection<SyvenorDef> LookupMissingDirXRefList(Db db)
        {
            return FsDirectories.GetMissingDirXRefs<SyvenorDef, SyvenorDefTbl>(db, SyvenorDefTbl.DirUidFK);
        }
        #endregion

        #region IHave??? interface implementations
        /// <summary>
        /// Any exception gives an empty list, so an empty result means either no rows of that type
        /// or a failed lookup.
        /// </summary>
        public static ICollection<SyvenorDef> LookupList(Db db, SyvenorDefTbl.Type defType)
        {
            try
            {
                // The enum is cast to int because DefTypeI is an Integer column; for example
                // EPClientVirusDefs is matched as 2.
                return LookupList(
                    db,
                    new SqlWhere().And<int>(SyvenorDefTbl.DefTypeI, SqlWhere.Operator.EqualTo, (int)defType));
            }
            catch (Exception)
            {
                return new List<SyvenorDef>();
            }
        }
        #endregion
    }
}
