/*
 * Declares the schema of a table that keys a string value by a product short name and a lookup
 * name, both indexed, and records the value's type in a Long column and a String column. Its
 * static Field properties give query code column references, and the nested ValueType enum lists
 * the value kinds, numbered from NoType as 0.
 */
using System;
using Alvovio.Diag.Framework;
namespace Alvovio.Diag.Tables
{
    public class SdProdVarTbl : Table
    {
        #region name and columns

        private const string _tableName = "SdProdVarTbl";
        public static new string ToString()
        {
            return _tableName;
        } // ToString

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.String, FieldIndex.IndexOnly)]
            ShortNameFK,

            [FieldEnum(FieldType.String, FieldIndex.IndexOnly)]
            LookupName,

            [FieldEnum(FieldType.String)]
            Value,

            [FieldEnum(FieldType.Long)]
            ValueTypeI,

            [FieldEnum(FieldType.String)]
            ValueTypeStr,
        }

        public static Field ShortNameFK  { get { return new Field(_tableName, Fields.ShortNameFK); }}
        public static Field LookupName   { get { return new Field(_tableName, Fields.LookupName);  }}
        public static Field Value        { get { return new Field(_tableName, Fields.Value);       }}
        public static Field ValueTypeI   { get { return new Field(_tableName, Fields.ValueTypeI);  }}
        public static Field ValueTypeStr { get { return new Field(_tableName, Fields.ValueTypeStr);}}
        #endregion
        public SdProdVarTbl() { } // constructor

        public enum ValueType
        {
            /// <summary>
            /// NoType is 0, the default of an unset enum field, and FileGuid through RegKeyGuid
            /// follow as 1 to 4.
            /// </summary>
            NoType,
            FileGuid,
            FolderGuid,
            RegValueGuid,
            RegKeyGuid,
        }
    } // SdProdVarTbl

} // Alvovio.Diag.Tables
