/*
 * Describes a table named "Blobs" with four columns: a numeric UID, a size, an encoding string and
 * the binary data itself. As in the other table classes, a static property per column returns a
 * new Field that pairs the table name with a member of the nested Fields enum.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;
    
    public class Blobs : Table
    {
        private const string _tableName = "Blobs";

        // Methods
        public static string ToString()
        {
            return _tableName;
        }

        // Properties
        public Blobs.Fields Columns { get; private set; }

        public static Field UID_LTH
        {
            get
            {
                return new Field(_tableName, Blobs.Fields.UID_LTH);
            }
        }

        public static Field Size_LTH
        {
            get
            {
                return new Field(_tableName, Blobs.Fields.Size_LTH);
            }
        }

        public static Field Encoding_LTH
        {
            get
            {
                return new Field(_tableName, Blobs.Fields.Encoding_LTH);
            }
        }

        public static Field Data_LTH
        {
            get
            {
                return new Field(_tableName, Blobs.Fields.Data_LTH);
            }
        }

        // Nested Types
        public enum Fields
        {
            /// <summary>
            /// UID is the only column given an index argument, IndexClustered, and the other three
            /// attributes give just a field type.
            /// </summary>
            [FieldEnum(FieldType.Integral, FieldIndex.IndexClustered)]
            UID_LTH,
            [FieldEnum(FieldType.Integral)]
            Size_LTH,
            [FieldEnum(FieldType.Varchar)]
            Encoding_LTH,
            /// <summary>
            /// The only column of type Blob; Size and Encoding sit beside it as separate columns.
            /// </summary>
            [FieldEnum(FieldType.Blob)]
            Data_LTH
        }
    }
}
