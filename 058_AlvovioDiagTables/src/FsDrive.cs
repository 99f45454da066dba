/*
 * Describes one drive row by binding each property to a column of FsDriveTbl through a
 * FieldProperty attribute, so this class and FsDriveTbl.Fields must change together. Enum-valued
 * properties name both their integer column and the matching descriptive string column. The long
 * and string pairs hold the same space figure once as a number and once as text.
 */
using System.IO;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class FsDrive : TableRow<FsDrive, FsDriveTbl>
    {
        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.Name_LTH)]
        public string Name { get; set; }

        /// <summary>
        /// DriveType comes from System.IO; the attribute names TypeI for the integer and Type_LTHD
        /// for the text, the same text column that DriveTypeStr binds on its own.
        /// </summary>
        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.TypeI, FsDriveTbl.Fields.Type_LTHD)]
        public DriveType DriveType { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.Type_LTHD, true)]
        public string DriveTypeStr { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.Label_LTH)]
        public string Label { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.FormatI, FsDriveTbl.Fields.Format_LTHD)]
        public FsDriveTbl.FormatType FormatType { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.AvailableFreeSpaceI_LTH)]
        public long AvailFreeSpaceI { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.AvailableFreeSpace_LTH)]
        public string AvailFreeSpaceStr { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.TotalFreeSpaceI_LTH)]
        public long TotalFreeSpaceI { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.TotalFreeSpace_LTH)]
        public string TotalFreeSpaceStr { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.TotalSizeI_LTH)]
        public long TotalSizeI { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.TotalSize_LTH)]
        public string TotalSizeStr { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.BusTypeI, FsDriveTbl.Fields.BusType_LTHD)]
        public BusType BusType { get; set; }

        /// <summary>
        /// MinDbVersion marks columns that exist only from that database version on; this property
        /// and the next two match the v2.1.9 block of FsDriveTbl.Fields.
        /// </summary>
        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.IsDynamic_LTH, MinDbVersion = "2.1.9")]
        public bool IsDynamic { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.PartitionStyleI, FsDriveTbl.Fields.PartitionStyle_LTHD, MinDbVersion = "2.1.9")]
        public PartitionType PartitionStyleI { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.IsCompressed_LTH, MinDbVersion = "2.1.9")]
        public bool IsCompressed { get; set; }

        /// <summary>
        /// DriveUID and DiskStatus carry the later 2.1.51 minimum and match the last two members of
        /// FsDriveTbl.Fields.
        /// </summary>
        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.Drive_UID_LTH, MinDbVersion = "2.1.51")]
        public string DriveUID { get; set; }

        [FieldProperty(typeof(FsDriveTbl), FsDriveTbl.Fields.DiskStatus_LTH, MinDbVersion = "2.1.51")]
        public bool DiskStatus { get; set; }
    }
}
