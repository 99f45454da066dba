/*
 * Declares the SyvenorDefFileTbl layout: its table name, one static Field accessor per column,
 * each column's type and index in Fields, and the Sha1Status codes. Each accessor builds a new
 * Field from the table name and an enum member, so a column's name is kept in one place.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region SyvenorDefFileTbl_RowLayout
    public class SyvenorDefFileTbl : Table
    {
        #region table
        private const string _tableName = "SyvenorDefFileTbl";

        /// <summary>
        /// The static new method hides the inherited ToString, so SyvenorDefFileTbl.ToString()
        /// returns the table name without an instance.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        /// <summary>
        /// Every getter returns a new Field on each call rather than a cached one.
        /// </summary>
        public static Field DirUidFK { get { return new Field(_tableName, Fields.DirUidFK); } }
        public static Field FileUidFK { get { return new Field(_tableName, Fields.FileUidFK); } }
        public static Field InDir { get { return new Field(_tableName, Fields.InDir); } }
        public static Field InCat { get { return new Field(_tableName, Fields.InCat); } }
        public static Field InVGrd { get { return new Field(_tableName, Fields.InVGrd); } }
        public static Field VGrdSha1 { get { return new Field(_tableName, Fields.VGrdSha1); } }
        public static Field Sha1StatusI { get { return new Field(_tableName, Fields.Sha1StatusI); } }
        public static Field Sha1Status_LTH { get { return new Field(_tableName, Fields.Sha1Status_LTH); } }
        public static Field CatSections { get { return new Field(_tableName, Fields.CatSections); } }
        public static Field Source { get { return new Field(_tableName, Fields.Source); } }
        #endregion

        #region fields
        /// <summary>
        /// The first five members, the two Long keys and the three Boolean flags, are marked
        /// FieldIndex.Unique; the rest have no index.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Long, FieldIndex.Unique)]
            DirUidFK,
            [FieldEnum(FieldType.Long, FieldIndex.Unique)]
            FileUidFK,
            [FieldEnum(FieldType.Boolean, FieldIndex.Unique)]
            InDir,
            [FieldEnum(FieldType.Boolean, FieldIndex.Unique)]
            InCat,
            [FieldEnum(FieldType.Boolean, FieldIndex.Unique)]
            InVGrd,
            [FieldEnum(FieldType.Binary)]
            VGrdSha1,
            [FieldEnum(FieldType.Integer)]
            Sha1StatusI,
            [FieldEnum(FieldType.Binary)]
            Sha1Status_LTH,
            [FieldEnum(FieldType.Binary)]
            CatSections,
            [FieldEnum(FieldType.Binary)]
            Source
        }
        #endregion

        #region fields_for_withdefcs
        /// <summary>
        /// Sha1Status has four distinct codes, 0 to 3. The later names are aliases that share those
        /// values, so Matched equals Ok (0) and DirFileMissing equals FileNotPresent (3).
        /// </summary>
        public enum Sha1Status
        {
            /// <summary>
            /// Because names share values, which name Enum.ToString returns for 0 to 3 is not
            /// fixed, so compare by value rather than by name text.
            /// </summary>
            Ok = 0,
            Error = 1,
            Sha1NotAvailable = 2,
            FileNotPresent = 3,
            // the def collectors' names (055)
            Matched = Ok, Mismatched = Error, CatFileMissing = Sha1NotAvailable, DirFileMissing = FileNotPresent
        }
        #endregion
    }
    #endregion
}
