/*
 * Declares the SdJson table's name and its three string columns, ClassName, SdupdateValue and
 * Json; no static Field getters are defined for them here.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdJson : Table
    {
        private const string _tableName = "SdJson";
        new public static string ToString ()
        {
            return _tableName;
        }

        public SdCmdTbl.Fields Columns { get; private set; }

        public enum Fields : int
        {
            [FieldEnumAttribute(FieldType.String)]
            ClassName,
            [FieldEnumAttribute(FieldType.String)]
            SdupdateValue,
            [FieldEnumAttribute(FieldType.String)]
            Json,
        }
    }
}
