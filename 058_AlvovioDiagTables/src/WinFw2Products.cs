/*
 * Declares the WinFw2Products table: its name, four static Field accessors and a Fields enum whose
 * attributes type each column. FileUID_LTH is NormalString; the other three are LongText.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw2Products : Table
    {
        private const string _tableName = "WinFw2Products";

        #region ---- Public static methods ----
        public static new string ToString() { return WinFw2Products._tableName; }
        public WinFw2Products.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        /// <summary>
        /// Each read returns a new Field joining the table name to the matching enum member.
        /// </summary>
        public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
        public static Field Path_LTH { get { return new Field(_tableName, Fields.Path_LTH); } }
        public static Field FileUID_LTH { get { return new Field(_tableName, Fields.FileUID_LTH); } }
        public static Field RuleCategories_LTH { get { return new Field(_tableName, Fields.RuleCategories_LTH); } }
        #endregion

        #region ---- Field Enum ----
        /// <summary>
        /// Implicit values 0 to 3 follow declaration order; reordering changes them.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.LongText)]
            Name_LTH,
            [FieldEnum(FieldType.LongText)]
            Path_LTH,
            [FieldEnum(FieldType.NormalString)]
            FileUID_LTH,
            [FieldEnum(FieldType.LongText)]
            RuleCategories_LTH,
        };
        #endregion
    }
}
