/*
 * Records NTFS volume geometry only for drives whose DiskStatus is true and whose format is NTFS.
 * WriteFSDriveGeometry reads the geometry for the drive name once and copies its sizes and counts.
 * Each large counter is stored both as a long and as a 0x-prefixed 16-digit uppercase hex string
 * from ToHex16. The row is written through its own database connection, and any exception is
 * reported to BrileRo and not rethrown, so a caller looping over drives continues.
 */
using System;
using System.Management;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Os
{
    using FileSystem = Alvovio.Diag.Framework.WinApi.FileSystem;
    public class FSGeometry : IFSGeometry
    {
        public void Set(FsDrive fsDrive)
        {
            // Drives with DiskStatus false or any other format get no geometry row.
            if (fsDrive.DiskStatus && fsDrive.FormatType == FsDriveTbl.FormatType.NTFS)
            {
                this.WriteFSDriveGeometry(fsDrive);
            }
        }
        internal void WriteFSDriveGeometry(FsDrive DriveData)
        {
            try
            {
                FSDriveGeometry driveGeomList = new FSDriveGeometry();
                // This one call supplies every value copied below; if it throws, nothing is
                // written for this drive.
                FileSystem.DriveGeoemetry driveData = FileSystem.GetGeometryData(DriveData.Name);
                driveGeomList.DriveUID = DriveData.DriveUID;
                driveGeomList.NTFSVersion = driveData.NTFSVersion;
                driveGeomList.BytesPerCluster = driveData.BytesPerCluster;
                driveGeomList.BytesPerFileRecordSegment = driveData.BytesPerFileRecordSegment;
                driveGeomList.BytesPerSector = driveData.BytesPerSector;
                driveGeomList.ClustersPerFileRecordSegment = driveData.ClustersPerFileRecordSegment;
                // Each counter below is stored twice, as hex text and as the raw long, from the
                // same field of driveData.
                driveGeomList.FreeClustersHex = this.ToHex16(driveData.FreeClusters);
                driveGeomList.FreeClustersLong = driveData.FreeClusters;
                driveGeomList.MFT2StartLcnHex  = this.ToHex16(driveData.Mft2StartLcn);
                driveGeomList.MFT2StartLcnLong = driveData.Mft2StartLcn;
                driveGeomList.MFTStartLcnHex = this.ToHex16(driveData.MftStartLcn);
                driveGeomList.MFTStartLcnLong = driveData.MftStartLcn;

                driveGeomList.MFTValueDataLengthHex = this.ToHex16(driveData.MftValidDataLength);
                driveGeomList.MFTValueDataLengthLong = driveData.MftValidDataLength;
                driveGeomList.MFTZoneStartHex = this.ToHex16(driveData.MftZoneStart);
                driveGeomList.MFTZoneStartLong = driveData.MftZoneStart;
                driveGeomList.MFTZoneStopHex = this.ToHex16(driveData.MftZoneEnd);
                driveGeomList.MFTZoneStopLong = driveData.MftZoneEnd;
                driveGeomList.NTFSVolSerialNumHex = this.ToHex16(driveData.VolumeSerialNumber);
                driveGeomList.NTFSVolSerialNumLong = driveData.VolumeSerialNumber;
                driveGeomList.NumOfSectorsHex = this.ToHex16(driveData.NumberSectors);
                driveGeomList.NumOfSectorsLong = driveData.NumberSectors;
                driveGeomList.TotalClustersHex = this.ToHex16(driveData.TotalClusters);
                driveGeomList.TotalClustersLong = driveData.TotalClusters;
                driveGeomList.TotalReservedHex = this.ToHex16(driveData.TotalReserved);
                driveGeomList.TotalReservedLong = driveData.TotalReserved;
                using (Db db = UserSdb.Current.OpenDb())
                {
                    driveGeomList.Write(db);
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.BrileRo);
            }
            
        }
        /// <summary>
        /// X16 gives uppercase digits zero-padded to 16, so 255 gives 0x00000000000000FF; a
        /// negative long shows its two's-complement bits, so -1 gives 0xFFFFFFFFFFFFFFFF.
        /// </summary>
        internal string ToHex16(long iValue)
        {
            return string.Format("0x{0:X16}", iValue);
        }
    }
}
