/*
 * Describes one table of per-drive extended information and the row object that carries it.
 * FSDriveExtInfoTbl lists the columns as Fields enum members, each tagged with a FieldEnum giving
 * its type and index kind. It also hands out Field values that pair the table name with one
 * member. FSDriveExtInfo mirrors the same columns as typed properties whose FieldProperty
 * attributes point back at those members. The enum, the accessors and the row properties are kept
 * in step by hand, and nothing in this class checks them against one another.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class FSDriveExtInfoTbl : Table
    {
        /// <summary>
        /// Single source for the table name: ToString and every static Field accessor read it, so
        /// changing it here changes the name every Field from this class carries.
        /// </summary>
        private const string _tableName = "FSDriveExtInfoTbl";

        /// <summary>
        /// Members take implicit values in declaration order, DriveUID_LTH at 0 through
        /// IndexingOn_LTH at 11, so inserting or reordering a member shifts the value of every
        /// later one. DriveUID_LTH is the only member marked FieldIndex.Clustered.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.String, FieldIndex.Clustered)]
            DriveUID_LTH,
            [FieldEnum(FieldType.DateTime, FieldIndex.None)]
            CreateTime_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            UserSpaceLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            UserSpaceHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            TotalSpaceLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            TotalSpaceHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            TotalDriveSizeLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            TotalDriveSizeHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            DriveSerialNumberLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            DriveSerialNumberHex_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            FileSystemFlags_LTH,
            [FieldEnum(FieldType.Bool, FieldIndex.None)]
            IndexingOn_LTH,
        }
        /// <summary>
        /// No code in this class assigns it, so it holds the enum's zero value, DriveUID_LTH.
        /// </summary>
        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// Hides the inherited ToString with a static one, so FSDriveExtInfoTbl.ToString() yields
        /// the table name without an instance; a reference typed as a base class still calls the
        /// inherited method, because hiding is not overriding.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }
        /// <summary>
        /// Each accessor builds a new Field from _tableName and its enum member on every read
        /// instead of caching one.
        /// </summary>
        public static Field DriveUID_LTH
        {
            get { return new Field(_tableName, Fields.DriveUID_LTH); }
        }
        public static Field CreateTime_LTH
        {
            get { return new Field(_tableName, Fields.CreateTime_LTH); }
        }
        public static Field UserSpaceLong_LTH
        {
            get { return new Field(_tableName, Fields.UserSpaceLong_LTH); }
        }
        public static Field UserSpaceHex_LTH
        {
            get { return new Field(_tableName, Fields.UserSpaceHex_LTH); }
        }
        public static Field TotalSpaceLong_LTH
        {
            get { return new Field(_tableName, Fields.TotalSpaceLong_LTH); }
        }
        public static Field TotalSpaceHex_LTH
        {
            get { return new Field(_tableName, Fields.TotalSpaceHex_LTH); }
        }
        public static Field TotalDriveSizeLong_LTH
        {
            get { return new Field(_tableName, Fields.TotalDriveSizeLong_LTH); }
        }
        public static Field TotalDriveSizeHex_LTH
        {
            get { return new Field(_tableName, Fields.TotalDriveSizeHex_LTH); }
        }
        public static Field DriveSerialNumberLong_LTH
        {
            get { return new Field(_tableName, Fields.DriveSerialNumberLong_LTH); }
        }
        public static Field DriveSerialNumberHex_LTH
        {
            get { return new Field(_tableName, Fields.DriveSerialNumberHex_LTH); }
        }
        public static Field FileSystemFlags_LTH
        {
            get { return new Field(_tableName, Fields.FileSystemFlags_LTH); }
        }
        public static Field IndexingOn_LTH
        {
            get { return new Field(_tableName, Fields.IndexingOn_LTH); }
        }
        
        public FSDriveExtInfoTbl() { }
    }

    /// <summary>
    /// Row type, generic over itself and its table class, whose properties line up one to one with
    /// the Fields enum. Each property's CLR type matches the FieldType on its member: string for
    /// String, long for Long, DateTime for DateTime and Boolean for Bool.
    /// </summary>
    public class FSDriveExtInfo : TableRow<FSDriveExtInfo, FSDriveExtInfoTbl>
    {
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.DriveUID_LTH)]
        public string DriveUID { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.CreateTime_LTH)]
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Sizes and the serial number come in pairs of a long and a string property; neither is
        /// derived from the other, and an unset string stays null.
        /// </summary>
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.UserSpaceLong_LTH)]
        public long UserSpaceLong { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.UserSpaceHex_LTH)]
        public string UserSpaceHex { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.TotalSpaceLong_LTH)]
        public long TotalSpaceLong { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.TotalSpaceHex_LTH)]
        public string TotalSpaceHex { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.TotalDriveSizeLong_LTH)]
        public long TotalDriveSizeLong { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.TotalDriveSizeHex_LTH)]
        public string TotalDriveSizeHex { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveExtInfoTbl.Fields.DriveSerialNumberLong_LTH)]
        public long DriveSerialNumberLong { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.DriveSerialNumberHex_LTH)]
        public string DriveSerialNumberHex { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.FileSystemFlags_LTH)]
        public string FileSystemFlags { get; set; }
        [FieldProperty(typeof(FSDriveExtInfoTbl), FSDriveExtInfoTbl.Fields.IndexingOn_LTH)]
        public Boolean IndexingOn { get; set; }
    }
}
