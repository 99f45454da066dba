/*
 * Attribute placed on field enum members that records a column's type, index and size. It turns
 * them into a SQL column type string or a .NET display type, and Field reads it through reflection
 * to find a field's display type.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public class FieldEnumAttribute : System.Attribute
    {

        public FieldType Type { get; private set; }
        public FieldIndex Index { get; private set; }
        public FieldNull FieldNull { get; private set; }

        /// <summary>
        /// NOTE: *Must* be set.  Makes *no sense* otherwise
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// The size of a string column.
        /// </summary>
        public int MaxLength { get { return Size; } set { Size = value; } }

        /// <summary>
        /// Every public constructor chains here, so Size starts at 10 unless a length argument
        /// replaces it.
        /// </summary>
        private FieldEnumAttribute() {
            Size = 10;
        }

        public FieldEnumAttribute(FieldType type) : this() {
            Type = type;
        }


        public FieldEnumAttribute(FieldType type, int length) : this(type) {
            Size = length;
        }

        public FieldEnumAttribute(FieldType type, FieldIndex index) : this(type) {
            Index = index;
        }

        public FieldEnumAttribute(FieldType type, FieldIndex index, int length) : this(type, index) {
            Size = length;
        }



        /// <summary>
        /// Kinds without a case here, frowid and UNUSED among them, give an empty string.
        /// </summary>
        public string GetFieldTypeStr() {

            string s = "";
            switch(Type) {
                case FieldType.fblob:
                    s = "BLOB";
                    break;
                case FieldType.fbool:
                    s = "BOOL";
                    break;
                case FieldType.fdatetime:
                    s = "DATETIME DEFAULT '1000-01-01 00:00:00'";
                    break;
                case FieldType.fint32:
                    s = "INT";
                    break;
                case FieldType.fint64:
                    s = "BIGINT";
                    break;
                case FieldType.fintegerPrimaryKey:
                    s = "INTEGER PRIMARY KEY";
                    break;
                case FieldType.fstring:
                    // Size is used only here: an fstring attribute built with length 64 gives
                    // VARCHAR(64), and one built with no length gives VARCHAR(10).
                    s = String.Format("VARCHAR({0})", Size);
                    break;
                case FieldType.ftimestamp:
                    s = "TIMESTAMP";
                    break;
                case FieldType.ffloat:
                    s = "REAL";
                    break;
            }

            return s;

        }// GetFieldTypeStr

        /// <summary>
        /// UNUSED has no display type; every other kind goes through ToCSharpType.
        /// </summary>
        public Type GetDisplayType() {
            if(Type == FieldType.UNUSED)
                return null;

            return Type.ToCSharpType();
        }// DisplayType


    }
}
