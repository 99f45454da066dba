using System;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table definition. The Fields enum gives the columns, and each static property returns a new
    /// Field bound to this table name, so callers never share one Field instance.
    /// </summary>
    public class FsDriveTbl : Framework.Table
    {
        const string _tableName = "FsDriveTbl";
        /// <summary>
        /// Hides object.ToString with a static method so that the table name can be had without an
        /// instance.
        /// </summary>
        public static new string ToString() { return _tableName; }

        /// <summary>
        /// Never assigned. It exists only so the editor can list the column names.
        /// </summary>
        public Fields Columns { get; private set; } // Intellisense support

        public static Framework.Field Name_LTH { get { return new Framework.Field(_tableName, Fields.Name_LTH); } }
        public static Framework.Field TypeI { get { return new Framework.Field(_tableName, Fields.TypeI); } }
        public static Framework.Field Type_LTHD { get { return new Framework.Field(_tableName, Fields.Type_LTHD); } }
        public static Framework.Field BusTypeI { get { return new Framework.Field(_tableName, Fields.BusTypeI); } }
        public static Framework.Field BusType_LTHD { get { return new Framework.Field(_tableName, Fields.BusType_LTHD); } }
        public static Framework.Field Label_LTH { get { return new Framework.Field(_tableName, Fields.Label_LTH); } }
        public static Framework.Field FormatI { get { return new Framework.Field(_tableName, Fields.FormatI); } }
        public static Framework.Field Format_LTHD { get { return new Framework.Field(_tableName, Fields.Format_LTHD); } }
        public static Framework.Field AvailableFreeSpaceI_LTH { get { return new Framework.Field(_tableName, Fields.AvailableFreeSpaceI_LTH); } }
        public static Framework.Field AvailableFreeSpace_LTH { get { return new Framework.Field(_tableName, Fields.AvailableFreeSpace_LTH); } }
        public static Framework.Field TotalFreeSpaceI_LTH { get { return new Framework.Field(_tableName, Fields.TotalFreeSpaceI_LTH); } }
        public static Framework.Field TotalFreeSpace_LTH { get { return new Framework.Field(_tableName, Fields.TotalFreeSpace_LTH); } }
        public static Framework.Field TotalSizeI_LTH { get { return new Framework.Field(_tableName, Fields.TotalSizeI_LTH); } }
        public static Framework.Field TotalSize_LTH { get { return new Framework.Field(_tableName, Fields.TotalSize_LTH); } }
        public static Framework.Field IsDynamic_LTH { get { return new Framework.Field(_tableName, Fields.IsDynamic_LTH); } }
        public static Framework.Field PartitionStyle_LTHD { get { return new Framework.Field(_tableName, Fields.PartitionStyle_LTHD); } }
        public static Framework.Field PartitionStyleI { get { return new Framework.Field(_tableName, Fields.PartitionStyleI); } }
        public static Framework.Field IsCompressed_LTH { get { return new Framework.Field(_tableName, Fields.IsCompressed_LTH); } }
        public static Framework.Field Drive_UID_LTH { get { return new Framework.Field(_tableName, Fields.Drive_UID_LTH); } }
        public static Framework.Field DiskStatus_LTH { get { return new Framework.Field(_tableName, Fields.DiskStatus_LTH); } }

        /// <summary>
        /// Column order follows declaration order. New columns are appended after the version
        /// comments and none are inserted earlier, so existing member values stay the same.
        /// </summary>
        public enum Fields
        {
            [Framework.FieldEnum(Framework.FieldType.String)]
            Name_LTH,
            [Framework.FieldEnum(Framework.FieldType.Int)]
            TypeI,                       // [i] - Integer to the DriveType

            [Framework.FieldEnum(Framework.FieldType.String)]
            Type_LTHD,                   // [d]Drive type Eg Fixed, Remote, ...
            [Framework.FieldEnum(Framework.FieldType.Int)]
            BusTypeI,                   // [i] - Integer to the BusType            
            [Framework.FieldEnum(Framework.FieldType.String)]
            BusType_LTHD,           // Eg SCSI, USB, ...

            [Framework.FieldEnum(Framework.FieldType.String)]
            Label_LTH,                   // Disk volume label
            [Framework.FieldEnum(Framework.FieldType.Int)]
            FormatI,                     // [i] - Integer to the Format      

            [Framework.FieldEnum(Framework.FieldType.String)]
            Format_LTHD,            // Eg NTFS, FAT, FAT32

            [Framework.FieldEnum(Framework.FieldType.Long)]
            AvailableFreeSpaceI_LTH,
            [Framework.FieldEnum(Framework.FieldType.String)]
            AvailableFreeSpace_LTH, // Available free space for the current user

            [Framework.FieldEnum(Framework.FieldType.Long)]
            TotalFreeSpaceI_LTH,
            [Framework.FieldEnum(Framework.FieldType.String)]
            TotalFreeSpace_LTH,     // Total # of bytes of free space available on the drive

            [Framework.FieldEnum(Framework.FieldType.Long)]
            TotalSizeI_LTH,
            [Framework.FieldEnum(Framework.FieldType.String)]
            TotalSize_LTH,          // Total # of bytes on the drive
 
            // Added for version v2.1.9
            [Framework.FieldEnum(Framework.FieldType.Bool)]
            IsDynamic_LTH,          // If the volume is a dynamic volume

            [Framework.FieldEnum(Framework.FieldType.String)]
            PartitionStyle_LTHD,    // Style of the partition Eg: MBR, GPT

            /// <summary>
            /// Paired with PartitionStyle_LTHD in the same way TypeI pairs with Type_LTHD.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Int)]
            PartitionStyleI,        // [i] - Integer to the Partition Style Type, see PartitionType

            [Framework.FieldEnum(Framework.FieldType.Bool)]
            IsCompressed_LTH,       // Flag to mark if the volume is compressed or not

            // Added for version v2.1.51
            [Framework.FieldEnum(Framework.FieldType.String)]
            Drive_UID_LTH,          // UID of the drive in the form
            //<root>\<hostname>\<drivetype>\subtype#<drive> Eg: /alvovio/localHost/LogicalDrive/drive#C
            [Framework.FieldEnum(Framework.FieldType.Bool, Framework.FieldIndex.None)]
            DiskStatus_LTH, // Specifies the disk status Eg: Online/Offline
        };

        /// <summary>
        /// Stored in FormatI by integer value, so members must only be appended. Inserting or
        /// reordering would change the meaning of saved rows. Both Windows and Unix file system
        /// names are listed.
        /// </summary>
        public enum FormatType
        {
            Unknown,
            Unrecognized = Unknown, // ThreatScan's name for a format no other member names
            NotReady,
            FAT,
            FAT32,
            NTFS,
            CDFS,
            UDF,
            ReFS,
            sysfs,
            rootfs,
            ramfs,
            bdev,
            proc,
            cgroup,
            cpuset,
            tmpfs,
            devtmpfs,
            binfmt_misc,
            debugfs,
            securityfs,
            socksfs,
            pipefs,
            anon_inodefs,
            configfs,
            devpts,
            hugetlbfs,
            autofs,
            pstore,
            mqueue,
            ext,
            ext2,
            ext3,
            ext4,
            nfs,
            nfs4,
            fuseblk,            // block device as fuse.
            fuse,
            fusectl,
            iso9660,
            iso,
            usbdev,
            xfs,
            HGFS
        }
    }
}
