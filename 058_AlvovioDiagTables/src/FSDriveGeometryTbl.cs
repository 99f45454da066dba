/*
 * Describes one table of drive geometry and file-system layout values and the row object that
 * carries them. FSDriveGeometryTbl lists the 26 columns as Fields enum members, each tagged with a
 * FieldEnum giving its FieldType and index kind. For each column it returns a Field that pairs the
 * table name with the member. FSDriveGeometry repeats the columns as typed properties whose
 * FieldProperty attributes point back at those members. A new column needs an enum member, a
 * static accessor and a row property, with the property's CLR type matching the FieldType.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class FSDriveGeometryTbl : Table
    {
        /// <summary>
        /// Table name read by ToString and by every static accessor below, so this one constant
        /// decides the name each Field carries.
        /// </summary>
        private const string _tableName = "FSDriveGeometryTbl";

        /// <summary>
        /// The 26 members take implicit values 0 through 25 in declaration order, DriveUID_LTH at 0
        /// and MFTZoneStopHex_LTH at 25. Inserting a member mid-list shifts every value after it.
        /// Only DriveUID_LTH carries FieldIndex.Clustered.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.String, FieldIndex.Clustered)]
            DriveUID_LTH,
            /// <summary>
            /// Most quantities appear as a Long column followed by a String column of the same
            /// stem, for example NumOfSectorsLong_LTH at 4 and NumOfSectorsHex_LTH at 5. This class
            /// keeps each pair side by side but does not compute one from the other.
            /// </summary>
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            NTFSVolSerialNumLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            NTFSVolSerialNumHex_LTH,
            /// <summary>
            /// NTFSVersion_LTH stands alone as a String column with no Long partner.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.None)]
            NTFSVersion_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            NumOfSectorsLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            NumOfSectorsHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            TotalClustersLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            TotalClustersHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            FreeClustersLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            FreeClustersHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            TotalReservedLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            TotalReservedHex_LTH,
            /// <summary>
            /// These four size members are the only Int columns, values 12 to 15, and they map to
            /// int properties rather than long.
            /// </summary>
            [FieldEnum(FieldType.Int, FieldIndex.None)]
            BytesPerSector_LTH,
            [FieldEnum(FieldType.Int, FieldIndex.None)]
            BytesPerCluster_LTH,
            [FieldEnum(FieldType.Int, FieldIndex.None)]
            BytesPerFileRecordSegment_LTH,
            [FieldEnum(FieldType.Int, FieldIndex.None)]
            ClustersPerFileRecordSegment_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            MFTValueDataLengthLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            MFTValueDataLengthHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            MFTStartLcnLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            MFTStartLcnHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            MFT2StartLcnLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            MFT2StartLcnHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            MFTZoneStartLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            MFTZoneStartHex_LTH,
            [FieldEnum(FieldType.Long, FieldIndex.None)]
            MFTZoneStopLong_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)]
            MFTZoneStopHex_LTH
        }
        /// <summary>
        /// Nothing in this class sets it, so it keeps the enum default, DriveUID_LTH.
        /// </summary>
        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// Static method hiding the inherited ToString: FSDriveGeometryTbl.ToString() returns the
        /// table name without an instance, while calls through a base-typed reference still reach
        /// the inherited method.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Each accessor constructs a new Field on every read from _tableName and one enum member;
        /// none of them caches its result.
        /// </summary>
        public static Field DriveUID_LTH
        {
            get { return new Field(_tableName, Fields.DriveUID_LTH); }
        }
        public static Field NTFSVolSerialNumLong_LTH
        {
            get { return new Field(_tableName, Fields.NTFSVolSerialNumLong_LTH); }
        }
        public static Field NTFSVolSerialNumHex_LTH
        {
            get { return new Field(_tableName, Fields.NTFSVolSerialNumHex_LTH); }
        }
        public static Field NTFSVersion_LTH
        {
            get { return new Field(_tableName, Fields.NTFSVersion_LTH); }
        }
        public static Field NumOfSectorsLong_LTH
        {
            get { return new Field(_tableName, Fields.NumOfSectorsLong_LTH); }
        }
        public static Field NumOfSectorsHex_LTH
        {
            get { return new Field(_tableName, Fields.NumOfSectorsHex_LTH); }
        }
        public static Field TotalClustersLong_LTH
        {
            get { return new Field(_tableName, Fields.TotalClustersLong_LTH); }
        }
        public static Field TotalClustersHex_LTH
        {
            get { return new Field(_tableName, Fields.TotalClustersHex_LTH); }
        }
        public static Field FreeClustersLong_LTH
        {
            get { return new Field(_tableName, Fields.FreeClustersLong_LTH); }
        }
        public static Field FreeClustersHex_LTH
        {
            get { return new Field(_tableName, Fields.FreeClustersHex_LTH); }
        }
        public static Field TotalReservedLong_LTH
        {
            get { return new Field(_tableName, Fields.TotalReservedLong_LTH); }
        }
        public static Field TotalReservedHex_LTH
        {
            get { return new Field(_tableName, Fields.TotalReservedHex_LTH); }
        }
        public static Field BytesPerSector_LTH
        {
            get { return new Field(_tableName, Fields.BytesPerSector_LTH); }
        }
        public static Field BytesPerCluster_LTH
        {
            get { return new Field(_tableName, Fields.BytesPerCluster_LTH); }
        }
        public static Field BytesPerFileRecordSegment_LTH
        {
            get { return new Field(_tableName, Fields.BytesPerFileRecordSegment_LTH); }
        }
        public static Field ClustersPerFileRecordSegment_LTH
        {
            get { return new Field(_tableName, Fields.ClustersPerFileRecordSegment_LTH); }
        }
        public static Field MFTValueDataLengthLong_LTH
        {
            get { return new Field(_tableName, Fields.MFTValueDataLengthLong_LTH); }
        }
        public static Field MFTValueDataLengthHex_LTH
        {
            get { return new Field(_tableName, Fields.MFTValueDataLengthHex_LTH); }
        }
        public static Field MFTStartLcnLong_LTH
        {
            get { return new Field(_tableName, Fields.MFTStartLcnLong_LTH); }
        }
        public static Field MFTStartLcnHex_LTH
        {
            get { return new Field(_tableName, Fields.MFTStartLcnHex_LTH); }
        }
        public static Field MFT2StartLcnLong_LTH
        {
            get { return new Field(_tableName, Fields.MFT2StartLcnLong_LTH); }
        }
        public static Field MFT2StartLcnHex_LTH
        {
            get { return new Field(_tableName, Fields.MFT2StartLcnHex_LTH); }
        }
        public static Field MFTZoneStartLong_LTH
        {
            get { return new Field(_tableName, Fields.MFTZoneStartLong_LTH); }
        }
        public static Field MFTZoneStartHex_LTH
        {
            get { return new Field(_tableName, Fields.MFTZoneStartHex_LTH); }
        }
        public static Field MFTZoneStopLong_LTH
        {
            get { return new Field(_tableName, Fields.MFTZoneStopLong_LTH); }
        }
        public static Field MFTZoneStopHex_LTH
        {
            get { return new Field(_tableName, Fields.MFTZoneStopHex_LTH); }
        }

        /// <summary>
        /// Parameterless constructor with no body, so Columns stays at its default.
        /// </summary>
        public FSDriveGeometryTbl() { }
    }

    /// <summary>
    /// Row type, generic over itself and its table class, with one property per enum member in the
    /// same order. Each property carries FieldProperty naming the table type and its matching
    /// member.
    /// </summary>
    public class FSDriveGeometry : TableRow<FSDriveGeometry, FSDriveGeometryTbl>
    {
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.DriveUID_LTH)]
        public string DriveUID { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.NTFSVolSerialNumLong_LTH)]
        public long NTFSVolSerialNumLong { get; set; }
        /// <summary>
        /// The string twin of each pair is a separate auto-property, so filling only the long
        /// leaves the string at null, the default for string.
        /// </summary>
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.NTFSVolSerialNumHex_LTH)]
        public string NTFSVolSerialNumHex { get; set; }
        /// <summary>
        /// Declared string to match the String FieldType of NTFSVersion_LTH, unlike the numeric
        /// columns around it.
        /// </summary>
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.NTFSVersion_LTH)]
        public string NTFSVersion { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.NumOfSectorsLong_LTH)]
        public long NumOfSectorsLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.NumOfSectorsHex_LTH)]
        public string NumOfSectorsHex { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.TotalClustersLong_LTH)]
        public long TotalClustersLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.TotalClustersHex_LTH)]
        public string TotalClustersHex { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.FreeClustersLong_LTH)]
        public long FreeClustersLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.FreeClustersHex_LTH)]
        public string FreeClustersHex { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.TotalReservedLong_LTH)]
        public long TotalReservedLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.TotalReservedHex_LTH)]
        public string TotalReservedHex { get; set; }
        /// <summary>
        /// int follows the Int FieldType of these four members. Changing one to long would also
        /// need its FieldEnum changed to Long to keep the two matched.
        /// </summary>
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.BytesPerSector_LTH)]
        public int BytesPerSector { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.BytesPerCluster_LTH)]
        public int BytesPerCluster { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.BytesPerFileRecordSegment_LTH)]
        public int BytesPerFileRecordSegment { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.ClustersPerFileRecordSegment_LTH)]
        public int ClustersPerFileRecordSegment { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTValueDataLengthLong_LTH)]
        public long MFTValueDataLengthLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTValueDataLengthHex_LTH)]
        public string MFTValueDataLengthHex { get; set; }
        /// <summary>
        /// The start positions and the zone bounds are separate long properties, each with its own
        /// string twin, and the row stores whatever values it is given.
        /// </summary>
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTStartLcnLong_LTH)]
        public long MFTStartLcnLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTStartLcnHex_LTH)]
        public string MFTStartLcnHex { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFT2StartLcnLong_LTH)]
        public long MFT2StartLcnLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFT2StartLcnHex_LTH)]
        public string MFT2StartLcnHex { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTZoneStartLong_LTH)]
        public long MFTZoneStartLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTZoneStartHex_LTH)]
        public string MFTZoneStartHex { get; set; }
        /// <summary>
        /// Last property, paired with MFTZoneStopLong_LTH at value 24; its string twin below closes
        /// the list at 25.
        /// </summary>
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTZoneStopLong_LTH)]
        public long MFTZoneStopLong { get; set; }
        [FieldProperty(typeof(FSDriveGeometryTbl), FSDriveGeometryTbl.Fields.MFTZoneStopHex_LTH)]
        public string MFTZoneStopHex { get; set; }
    }
}
