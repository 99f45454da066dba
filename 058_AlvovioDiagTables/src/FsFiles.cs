/*
 * Defines the file table's schema. The Fields enum lists every column with its storage type and
 * index role, and each static property wraps one member in a Field tagged with the table name, so
 * queries name columns through typed members instead of strings. UID is the only primary index and
 * ParentDirectory_LTH the only secondary one; the rest pass just a type. The class is partial, and
 * FsFiles_DDF.cs adds query helpers that join on UID and ParentDirectory_LTH and filter on
 * Error_LTHD.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public partial class FsFiles : Framework.Table
    {
        /// <summary>
        /// Table name shared by ToString and every Field getter below; changing it changes the
        /// table that every column refers to.
        /// </summary>
        const string _tableName = "FsFiles";
        /// <summary>
        /// Static method that hides the inherited ToString, so FsFiles.ToString() yields the table
        /// name.
        /// </summary>
        public static new string ToString() { return _tableName; }

        public Fields Columns { get; private set; } // Intellisense support

        /// <summary>
        /// Each getter builds a new Field on every read, so two reads of the same property return
        /// separate objects carrying the same table and column.
        /// </summary>
        public static Framework.Field UID { get { return new Framework.Field(_tableName, Fields.UID); } }
        public static Framework.Field ParentDirectory_LTH { get { return new Framework.Field(_tableName, Fields.ParentDirectory_LTH); } }
        public static Framework.Field Wow64ParentDirectory_LTH { get { return new Framework.Field(_tableName, Fields.Wow64ParentDirectory_LTH); } }
        public static Framework.Field Filename_LTH { get { return new Framework.Field(_tableName, Fields.Filename_LTH); } }
        public static Framework.Field Extension_LTH { get { return new Framework.Field(_tableName, Fields.Extension_LTH); } }
        public static Framework.Field ShortName_LTH { get { return new Framework.Field(_tableName, Fields.ShortName_LTH); } }
        public static Framework.Field TimeCreated_LTH { get { return new Framework.Field(_tableName, Fields.TimeCreated_LTH); } }
        public static Framework.Field TimeAccessed_LTH { get { return new Framework.Field(_tableName, Fields.TimeAccessed_LTH); } }
        public static Framework.Field TimeModified_LTH { get { return new Framework.Field(_tableName, Fields.TimeModified_LTH); } }
        public static Framework.Field Size_LTH { get { return new Framework.Field(_tableName, Fields.Size_LTH); } }
        public static Framework.Field Attributes_LTH { get { return new Framework.Field(_tableName, Fields.Attributes_LTH); } }
        public static Framework.Field ReparseTag_LTH { get { return new Framework.Field(_tableName, Fields.ReparseTag_LTH); } }
        public static Framework.Field Exists_LTHD { get { return new Framework.Field(_tableName, Fields.Exists_LTHD); } }
        public static Framework.Field Error_LTHD { get { return new Framework.Field(_tableName, Fields.Error_LTHD); } }
        public static Framework.Field Contents_LTH { get { return new Framework.Field(_tableName, Fields.Contents_LTH); } }
        public static Framework.Field ContentsHtml { get { return new Framework.Field(_tableName, Fields.ContentsHtml); } }
        public static Framework.Field FormatTypeI { get { return new Framework.Field(_tableName, Fields.FormatTypeI); } }
        public static Framework.Field ContentsPart_LTHD { get { return new Framework.Field(_tableName, Fields.ContentsPart_LTHD); } }
        public static Framework.Field MD5_LTH { get { return new Framework.Field(_tableName, Fields.MD5_LTH); } }
        public static Framework.Field SHA1_LTH { get { return new Framework.Field(_tableName, Fields.SHA1_LTH); } }
        public static Framework.Field IsProtected_LTH { get { return new Framework.Field(_tableName, Fields.IsProtected_LTH); } }
        public static Framework.Field ExecutableFileType_LTHD { get { return new Framework.Field(_tableName, Fields.ExecutableFileType_LTHD); } }
        public static Framework.Field SHA256_LTH { get { return new Framework.Field(_tableName, Fields.SHA256_LTH); } }
        public static Framework.Field SigStatusI { get { return new Framework.Field(_tableName, Fields.SigStatusI); } }
        public static Framework.Field SigStatus_LTH { get { return new Framework.Field(_tableName, Fields.SigStatus_LTH); } }
        /// <summary>
        /// The property is named BlockAllocated_LTH but wraps Fields.BlocksAllocated_LTH; search
        /// for both spellings when tracing this column.
        /// </summary>
        public static Framework.Field BlockAllocated_LTH { get { return new Framework.Field(_tableName, Fields.BlocksAllocated_LTH); } }
        public static Framework.Field BlockSize_LTH { get { return new Framework.Field(_tableName, Fields.BlockSize_LTH); } }
        public static Framework.Field DeviceId_LTH { get { return new Framework.Field(_tableName, Fields.DeviceId_LTH); } }
        /// <summary>
        /// The property DeviceType_LTH wraps the enum member spelled Devicetype_LTH; the two names
        /// differ only in letter case.
        /// </summary>
        public static Framework.Field DeviceType_LTH { get { return new Framework.Field(_tableName, Fields.Devicetype_LTH); } }
        public static Framework.Field FileAccessPermission_LTH { get { return new Framework.Field(_tableName, Fields.FileAccessPermission_LTH); } }
        public static Framework.Field FileSpecialAttributes_LTH { get { return new Framework.Field(_tableName, Fields.FileSpecialAttributes_LTH); } }
        public static Framework.Field FileType_LTH { get { return new Framework.Field(_tableName, Fields.FileType_LTH); } }
        public static Framework.Field Inode_LTH { get { return new Framework.Field(_tableName, Fields.Inode_LTH); } }
        public static Framework.Field LinkCount_LTH { get { return new Framework.Field(_tableName, Fields.LinkCount_LTH); } }
        public static Framework.Field OwnerGroupId_LTH { get { return new Framework.Field(_tableName, Fields.OwnerGroupId_LTH); } }
        public static Framework.Field OwnerUserId_LTH { get { return new Framework.Field(_tableName, Fields.OwnerUserId_LTH); } }

        /// <summary>
        /// Members take implicit integer values by position, starting with UID at 0. The v2.1.14
        /// columns sit after SigStatus_LTH, so adding new columns at the end leaves earlier values
        /// unchanged, while inserting one in the middle shifts the value of every later member.
        /// </summary>
        public enum Fields
        {
            [Framework.FieldEnum(Framework.FieldType.Long, Framework.FieldIndex.Primary)]
            UID,                      // fullpath+filename is primary key

            /// <summary>
            /// Secondary index on the parent directory key. DisplayFileColumns in FsFiles_DDF.cs
            /// joins it against FsDirectories.UID to bring in the path of each file.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Long, Framework.FieldIndex.Secondary)]
            ParentDirectory_LTH,
            [Framework.FieldEnum(Framework.FieldType.Long)]
            Wow64ParentDirectory_LTH,   // Different filesystem not candidate for Primary or Secondary index.

            [Framework.FieldEnum(Framework.FieldType.String)]
            Filename_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Extension_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            ShortName_LTH,
            [Framework.FieldEnum(Framework.FieldType.DateTime)]
            TimeCreated_LTH,
            [Framework.FieldEnum(Framework.FieldType.DateTime)]
            TimeAccessed_LTH,
            [Framework.FieldEnum(Framework.FieldType.DateTime)]
            TimeModified_LTH,

            [Framework.FieldEnum(Framework.FieldType.Long)]
            Size_LTH,
            [Framework.FieldEnum(Framework.FieldType.Int)]
            Attributes_LTH,
            [Framework.FieldEnum(Framework.FieldType.Int)]
            ReparseTag_LTH,

            [Framework.FieldEnum(Framework.FieldType.Bool)]
            Exists_LTHD,

            /// <summary>
            /// GetMissingFileXRefs selects only files whose value here is not 0, so 0 is the value
            /// that keeps a file out of that result.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Int)]
            Error_LTHD,               // Set when file not to be scanned due to file system or reparse tag.

            /// <summary>
            /// Contents_LTH and ContentsHtml are both declared Long, not String, so each holds a
            /// number rather than text.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Long)]
            Contents_LTH,

            [Framework.FieldEnum(Framework.FieldType.Long)]
            ContentsHtml,

            [Framework.FieldEnum(Framework.FieldType.Int)]
            FormatTypeI,              // [s][i]  Integer to the FormatType, Guessed via string format.

            /// <summary>
            /// Declared String, while Contents_LTH above is Long, so this partial data and the
            /// Contents_LTH value are stored in different forms.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.String)]
            ContentsPart_LTHD,        // Beginning part of the data which includes the attribute and entry bytes.

            [Framework.FieldEnum(Framework.FieldType.String)]
            MD5_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            SHA1_LTH,

            /// <summary>
            /// DisplayFileColumns adds this column at the front of its select list only when it is
            /// called with isProtected set to true.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Bool)]
            IsProtected_LTH,          // Set only if the file was protected by the SMS.

            [Framework.FieldEnum(Framework.FieldType.Int)]
            ExecutableFileType_LTHD,  // Pointer into the enumeration ExecutableFileTypes.

            [Framework.FieldEnum(Framework.FieldType.String)]
            SHA256_LTH,
            /// <summary>
            /// SigStatusI and SigStatus_LTH describe the same status, one as an Int and one as
            /// text, so a writer that sets one should set the other.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Int)]
            SigStatusI,               // Signature status pointer to enumeration Wintrust Status Code. (SymSigStatusCode).
            [Framework.FieldEnum(Framework.FieldType.String)]
            SigStatus_LTH,            // String value of the Wintrust Status Code.            

            /// Added for version v2.1.14
            [Framework.FieldEnum(Framework.FieldType.Long)]
            BlocksAllocated_LTH,
            /// <summary>
            /// BlockSize_LTH through OwnerUserId_LTH belong to the same v2.1.14 block as
            /// BlocksAllocated_LTH. Block, device, inode and owner columns are Long, while the
            /// permission, special attribute, file type and link count columns are Int.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Long)]
            BlockSize_LTH,
            [Framework.FieldEnum(Framework.FieldType.Long)]
            DeviceId_LTH,
            [Framework.FieldEnum(Framework.FieldType.Long)]
            Devicetype_LTH,
            [Framework.FieldEnum(Framework.FieldType.Int)]
            FileAccessPermission_LTH, // File permissions in the form xyz Eg 777
            [Framework.FieldEnum(Framework.FieldType.Int)]
            FileSpecialAttributes_LTH,// Value in hexadecimal form Eg 0060
            [Framework.FieldEnum(Framework.FieldType.Int)]
            FileType_LTH, // Value in hexadecimal form Eg 8461
            [Framework.FieldEnum(Framework.FieldType.Long)]
            Inode_LTH,
            [Framework.FieldEnum(Framework.FieldType.Int)]
            LinkCount_LTH,
            [Framework.FieldEnum(Framework.FieldType.Long)]
            OwnerGroupId_LTH,
            /// <summary>
            /// Last member and the only one without a trailing comma; a new column added after it
            /// needs a comma here.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Long)]
            OwnerUserId_LTH
        }; 
    }   
}
