using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using System.Data;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table to match scripts to groups
    /// This is currently not being used for anything because we don't know what groups they are submitting.
    /// If we do, or we have another use for this table, have the UID as a foreign key to SdCmd.Id
    /// </summary>
    public class SdGroupsTbl : Table
    {
        /// <summary>
        /// Rows are keyed by type plus uid plus group. Duplicates are avoided only by the check in
        /// AddGroupForItem, since the table has no key.
        /// </summary>
        private const string _tableName = "SdGroupsTbl";
        new public static string ToString ()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field ItemUID_LTH
        {
           get
           {
              return new Field ( _tableName, Fields.ItemUID_LTH );
           }
        }
        
        public static Field TypeI_LTHD
        {
           get
           {
              return new Field ( _tableName, Fields.TypeI_LTHD );
           }
        }
        
        public static Field Group_LTH
        {
           get
           {
              return new Field ( _tableName, Fields.Group_LTH );
           }
        }

        /// <summary>
        /// The fileItem can point to a file, reg key or reg value table
        /// </summary>
        public enum ItemType : int
        {
            TextFile,
            BinaryFile,
            /// <summary>
            /// File is an alias of BinaryFile and stores the same int. Members after it go on
            /// numbering from BinaryFile.
            /// </summary>
            File = BinaryFile,
            FILE_BINARY = BinaryFile,
            RegKey,
            RegValue,
            Directory
        }

        /// <summary>
        /// Checks whether the row exists, then inserts it, in two separate statements. Two callers
        /// at once could both insert.
        /// </summary>
        public static void AddGroupForItem(Db db, ItemType type, long uid, string group)
        {
            using (Sql<SdGroupsTbl> sql = new Sql<SdGroupsTbl>(db))
            {
                // If this item code and group pair does not exist, add it.
                sql.Where.And(TypeI_LTHD, SqlWhere.Operator.Equal, (int)type);
                sql.Where.And(ItemUID_LTH, SqlWhere.Operator.Equal, uid);
                sql.Where.And(Group_LTH, SqlWhere.Operator.Equal, group);
                if (sql.RowCount() == 0)
                {
                    using (Sql<SdGroupsTbl> add = new Sql<SdGroupsTbl>(db))
                    {
                        add.AddField(TypeI_LTHD, (int)type);
                        add.AddField(ItemUID_LTH, uid);
                        add.AddField(Group_LTH, group);
                        add.Insert();
                    }
                }
            }
        }

        /// <summary>
        /// Each group is checked on its own, so duplicates in the input add only one row. A null
        /// collection throws.
        /// </summary>
        public static void AddGroupsForItem(Db db, ItemType type, long uid, ICollection<string> groups)
        {
            // If this item code and group pair does not exist, add it.
            foreach(string group in groups)
                AddGroupForItem(db, type, uid, group);
        }

        /// <summary>
        /// Returns an empty list when nothing matches. Groups come back in whatever order the
        /// database returns them.
        /// </summary>
        public static List<string> LookupGroupsForItem(Db db, ItemType type, long uid)
        {
            List<string> groups = new List<string>();
            using (Sql<SdGroupsTbl> sql = new Sql<SdGroupsTbl>(db))
            {
                sql.AddField(Group_LTH);
                sql.Where.And(TypeI_LTHD, SqlWhere.Operator.Equal, (int)type);
                sql.Where.And(ItemUID_LTH, SqlWhere.Operator.Equal, uid);
                DataRowCollection rows = sql.ExecuteRows().Rows;
                foreach (DataRow row in rows)
                {
                    // Column 0 is Group_LTH, because it is the only field selected.
                    groups.Add(row[0].ToString());
                }
            }
            return groups;
        }
        public enum Fields : int
        {
            [FieldEnumAttribute ( FieldType.Long )]
            ItemUID_LTH,
            [FieldEnumAttribute ( FieldType.Int )]
            TypeI_LTHD,
            [FieldEnumAttribute ( FieldType.String )]
            Group_LTH,
        }
    }
}
