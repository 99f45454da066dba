/*
 * Defines the feature table for installed packages: its name, the column enum with each column's
 * type and index marker, and static getters that pair each enum member with the table name in a
 * new Field.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class MsiFeatureTbl : Table
    {
        private const string _tableName = "MsiFeatureTbl";

        public static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// ProductGuid_LTH and FeatureName_LTH are the only columns marked FieldIndex.Index.
            /// The install state is kept twice, as an Int in InstallStateI and as a String in
            /// InstallState_LTHD.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.Index)] ProductGuid_LTH,
            [FieldEnum(FieldType.String, FieldIndex.Index)] FeatureName_LTH,
            [FieldEnum(FieldType.String)] ParentFeatureName_LTH,
            [FieldEnum(FieldType.Int)] InstallStateI,
            [FieldEnum(FieldType.String)] InstallState_LTHD,
        }

        /// <summary>
        /// Every getter creates a fresh Field on each access, for example Field("MsiFeatureTbl",
        /// Fields.ProductGuid_LTH) here.
        /// </summary>
        public static Field ProductGuid_LTH { get { return new Field(_tableName, Fields.ProductGuid_LTH); } }

        public static Field FeatureName_LTH { get { return new Field(_tableName, Fields.FeatureName_LTH); } }

        public static Field ParentFeatureName_LTH { get { return new Field(_tableName, Fields.ParentFeatureName_LTH); } }

        public static Field InstallStateI { get { return new Field(_tableName, Fields.InstallStateI); } }

        public static Field InstallState_LTHD { get { return new Field(_tableName, Fields.InstallState_LTHD); } }

    }
}
