using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table class for CtuCleanupTbl for use in Alvovio Diagnostic Frameowork
    /// </summary>
    public class CtuCleanupTbl:Table
    {

        /// <summary>
        /// Also returned by ToString and passed to every Field below, so renaming it changes the
        /// table the fields point at.
        /// </summary>
        private const string _tableName = "CtuCleanupTbl";

        /// <summary>
        /// Returns the Name of the table as a string
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Collection of the Fields in the Current Table and their attributes
        /// </summary>
        public enum Fields
        {

            /// <summary>
            /// Description:	Unique ID, this is autoincremented integer
			/// Notes:
            /// </summary>
            [FieldEnum(FieldType.Int64)]
			Id,

            /// <summary>
            /// Data field with the default index and a length of 50. Selection uses the same
            /// settings.
            /// </summary>
            [FieldEnum(FieldType.Data, FieldIndex.Default, 50)]

			Location,

            [FieldEnum(FieldType.Data, FieldIndex.Default, 50)]

			Selection,

            /// <summary>
            /// Description:	absolute file path
			/// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data, default(FieldIndex), 500)]

			Path,

            /// <summary>
            /// Description:	File size in bytes
			/// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt64)]

			Size,

            /// <summary>
            /// Description:	Set to 1 if error happened during deletion, 0 otherwise
			/// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Bool)]

			IsError,

            /// <summary>
            /// Description:	Set to 1 is deleted, 0 otherwise
			/// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Bool)]

			IsDeleted,

            /// <summary>
            /// Row creation time. ModifiedOn is the time of the last change.
            /// </summary>
            [FieldEnum(FieldType.DateTime)]

			CreatedOn,

            [FieldEnum(FieldType.DateTime)]
			ModifiedOn,

        }

        /// <summary>
        /// The enum for the above Field Enumeration
        /// </summary>
        public Fields Columns { get; private set; }

        /// <summary>
        /// Description:	Unique ID, this is autoincremented integer
        /// Notes:	
        /// </summary>
        public static Field Id
        {
            // Each access returns a new Field bound to this table.
            get { return new Field(_tableName, Fields.Id); }
        }

        public static Field Location
        {
            get { return new Field(_tableName, Fields.Location); }
        }

        public static Field Selection
        {
            get { return new Field(_tableName, Fields.Selection); }
        }

        /// <summary>
        /// Description:	absolute file path
        /// Notes:	
        /// </summary>
        public static Field Path
        {
            get { return new Field(_tableName, Fields.Path); }
        }

        /// <summary>
        /// Description:	File size in bytes
        /// Notes:	
        /// </summary>
        public static Field Size
        {
            get { return new Field(_tableName, Fields.Size); }
        }

        /// <summary>
        /// Description:	Set to 1 if error happened during deletion, 0 otherwise
        /// Notes:	
        /// </summary>
        public static Field IsError
        {
            get { return new Field(_tableName, Fields.IsError); }
        }

        /// <summary>
        /// Description:	Set to 1 is deleted, 0 otherwise
        /// Notes:	
        /// </summary>
        public static Field IsDeleted
        {
            get { return new Field(_tableName, Fields.IsDeleted); }
        }

        public static Field CreatedOn
        {
            get { return new Field(_tableName, Fields.CreatedOn); }
        }

        public static Field ModifiedOn
        {
            get { return new Field(_tableName, Fields.ModifiedOn); }
        }

    }
}
