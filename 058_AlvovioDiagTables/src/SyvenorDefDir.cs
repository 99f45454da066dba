/*
 * Row linking a definition entry, identified by Guid and DefType, to a directory through DirId and
 * carrying a HawkingType value. Its one method reports missing directory cross-references for this
 * table.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SyvenorDefDir : TableRow<SyvenorDefDir, SyvenorDefDirTbl>, IGetMissingDirXRef<SyvenorDefDir>
    {
        [FieldProperty(typeof(SyvenorDefDirTbl), SyvenorDefDirTbl.Fields.Guid)]
        public string Guid { get; set; }

        [FieldProperty(typeof(SyvenorDefDirTbl), SyvenorDefDirTbl.Fields.DefTypeIFK)]
        public SyvenorDefTbl.Type DefType { get; set; }

        [FieldProperty(typeof(SyvenorDefDirTbl), SyvenorDefDirTbl.Fields.DirUidFK)]
        public long DirId { get; set; }

        [FieldProperty(typeof(SyvenorDefDirTbl), SyvenorDefDirTbl.Fields.HawkingTypeI, SyvenorDefDirTbl.Fields.HawkingType_LTH)]
        public SyvenorDefDirTbl.Type HawkingType { get; set; }

        /// <summary>
        /// Delegates to FsDirectories.GetMissingDirXRefs, passing this table's DirUidFK column so
        /// the check is made on DirId; it reads no state of this instance.
        /// </summary>
        public ICollection<SyvenorDefDir> LookupMissingDirXRefList(Db db)
        {
            return FsDirectories.GetMissingDirXRefs<SyvenorDefDir, SyvenorDefDirTbl>(db, SyvenorDefDirTbl.DirUidFK);
        }
    }
}
