/*
 * Lists the seven columns of a directory statistics table in the Fields enum and exposes a static
 * Field for each one, built from the table name and that member. Unlike the attributes that pass
 * an index kind, each FieldEnum here passes only a FieldType.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class FsDirectoryStatsTbl : Table
    {
        private const string _tableName = "FsDirectoryStatsTbl";

        /// <summary>
        /// Implicit values run 0 to 6 in declaration order, so reordering members changes their
        /// numbers. DirectoryUID is a Long, the two counts are Int, and the three sizes are Long.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Long)]
            DirectoryUID,
            [FieldEnum(FieldType.Bool)]
            Recursive_LTH,
            [FieldEnum(FieldType.Int)]
            FileCount_LTH,
            [FieldEnum(FieldType.Int)]
            SubdirCount_LTH,
            [FieldEnum(FieldType.Long)]
            LargestFileSize_LTH,
            [FieldEnum(FieldType.Long)]
            TotalFileSize_LTH,
            [FieldEnum(FieldType.Long)]
            TotalSizeOnDisk_LTH
        }

        /// <summary>
        /// Never set in this class, so it holds DirectoryUID, the enum's zero value.
        /// </summary>
        public Fields Columns { get; private set; }

        public new static string ToString()
        {
            return _tableName;
        }

        public FsDirectoryStatsTbl() { }

        /// <summary>
        /// Each read returns a newly built Field rather than a cached one.
        /// </summary>
        public static Field DirectoryUID
        {
            get { return new Field(_tableName, Fields.DirectoryUID); }
        }
        public static Field Recursive_LTH
        {
            get { return new Field(_tableName, Fields.Recursive_LTH); }
        }
        public static Field FileCount_LTH
        {
            get { return new Field(_tableName, Fields.FileCount_LTH); }
        }
        public static Field SubdirCount_LTH
        {
            get { return new Field(_tableName, Fields.SubdirCount_LTH); }
        }
        public static Field LargestFileSize_LTH
        {
            get { return new Field(_tableName, Fields.LargestFileSize_LTH); }
        }
        public static Field TotalFileSize_LTH
        {
            get { return new Field(_tableName, Fields.TotalFileSize_LTH); }
        }
        public static Field TotalSizeOnDisk_LTH
        {
            get { return new Field(_tableName, Fields.TotalSizeOnDisk_LTH); }
        }
    }
}
