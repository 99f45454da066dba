/*
 * Declares the SyvenorDefTbl layout that SyvenorDef rows map onto: a static Field per column, the
 * column types, and the Type enum of definition kinds. RowId is the primary key. None of the other
 * columns carries a FieldIndex. DefTypeI holds a Type value as an integer, and DefType_LTH is a
 * Binary column beside it. The three Long foreign-key columns supply SyvenorDef's DirId, UsageId
 * and DefInfoId.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SyvenorDefTbl : Table
    {
        #region table
        private const string _tableName = "SyvenorDefTbl";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
        /// <summary>
        /// SyvenorDef.LookupList compares this column with (int)Type, so stored values are the
        /// enum's integers.
        /// </summary>
        public static Field DefTypeI { get { return new Field(_tableName, Fields.DefTypeI); } }
        public static Field DefType_LTH { get { return new Field(_tableName, Fields.DefType_LTH); } }
        /// <summary>
        /// This DefTypeIFK is Binary, while SyvenorDefUsageTbl and SyvenorDefRegTbl declare theirs
        /// as Integer.
        /// </summary>
        public static Field DefTypeIFK { get { return new Field(_tableName, Fields.DefTypeIFK); } }
        public static Field DirUidFK { get { return new Field(_tableName, Fields.DirUidFK); } }
        /// <summary>
        /// SyvenorDef reads this column into UsageId and exposes it as FileId for the missing-file
        /// check.
        /// </summary>
        public static Field UsageIdFK { get { return new Field(_tableName, Fields.UsageIdFK); } }
        /// <summary>
        /// SyvenorDef2_for_MissingFiles keys its missing-file check on this column instead of
        /// UsageIdFK.
        /// </summary>
        public static Field DefInfoIdFK { get { return new Field(_tableName, Fields.DefInfoIdFK); } }
        #endregion

        #region fields
        /// <summary>
        /// Available columns in the SyvenorDefTbl.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.PrimaryKey)]
            RowId,
            [FieldEnum(FieldType.Integer)]
            DefTypeI,
            [FieldEnum(FieldType.Binary)]
            DefType_LTH,
            [FieldEnum(FieldType.Binary)]
            DefTypeIFK,
            [FieldEnum(FieldType.Long)]
            DirUidFK,
            [FieldEnum(FieldType.Long)]
            UsageIdFK,
            [FieldEnum(FieldType.Long)]
            DefInfoIdFK
        }
        #endregion

        #region fields_for_defs
        /// <summary>
        /// Def type enum values. Used to identify the type of definitions.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Values start at 0 and rise by one in declaration order, ending with
            /// SelsarexSRTSPSettingsDefs at 26. Because rows store the integer, inserting a member
            /// mid-list would renumber every later member.
            /// </summary>
            SyvenorDataVirusDefs32 = 0,
            EPClientAvengeDefs,
            EPClientVirusDefs,
            EPClientBASHDefs,

            EPClientSCDDefs,
            EPClientIPSDefs,
            EPClientIronRevocationDefs,
            EPClientIronSettingsDefs,
            EPClientIronWhiteListDefs,
            EPClientEfaVTDefs,
            EPClientSRTSPSettingsDefs,
            EPClientNTPDefs,
            EPClientSMRDefs,
            EPClientHIDefs,
            EPClientEDRDefs,
            EPClientSDSDefs,
            EPClientSTICDefs,
            SelsarexVirusDefs,
            SelsarexAntispamDefs,
            SelsarexBASHDefs,
            SelsarexIPSDefs,
            SelsarexIronRevoDefs,
            SelsarexIronWhtDefs,
            SelsarexSCDDefs,
            SelsarexWebProtectionDefs,
            SelsarexEfaVTDefs,
            SelsarexSRTSPSettingsDefs,
            // the def collectors' names (055)
            SepDataVirusDefs32 = SyvenorDataVirusDefs32, EPClientAvengeDefs32 = EPClientAvengeDefs, EPClientVirusDefs32 = EPClientVirusDefs,
            /// <summary>
            /// These aliases add no new values; for example EPClientBASHDefs32 equals
            /// EPClientBASHDefs (3). Not every member has an alias, and EPClientSRTSPSettingsDefs
            /// is one without.
            /// </summary>
            EPClientBASHDefs32 = EPClientBASHDefs, EPClientSCDDefs32 = EPClientSCDDefs, EPClientIPSDefs32 = EPClientIPSDefs,
            EPClientIronRevocationDefs32 = EPClientIronRevocationDefs, EPClientIronSettingsDefs32 = EPClientIronSettingsDefs,
            EPClientIronWhiteListDefs32 = EPClientIronWhiteListDefs, EPClientEFAVTDefs = EPClientEfaVTDefs,
            SelsarexVirusDefs32 = SelsarexVirusDefs, SelsarexAntispamDefs32 = SelsarexAntispamDefs, SelsarexBASHDefs32 = SelsarexBASHDefs,
            SelsarexIPSDefs32 = SelsarexIPSDefs, SelsarexIronRevoDefs32 = SelsarexIronRevoDefs, SelsarexIronWhtDefs32 = SelsarexIronWhtDefs,
            /// <summary>
            /// The last alias, SelsarexSCDDefs32, equals 23.
            /// </summary>
            SelsarexSCDDefs32 = SelsarexSCDDefs,
        }
        #endregion
    }
}
