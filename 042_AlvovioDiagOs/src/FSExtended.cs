/*
 * For a drive whose DiskStatus is true, writes an FSDriveExtInfo row to the user database. The row
 * holds free and total space and size as numbers and as hex, plus creation time, file-system
 * flags, serial number and indexing state read from the drive's name. Any failure while gathering
 * or writing the row is reported to BrileRo and swallowed, so one bad drive does not stop the
 * caller.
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
using System.IO;
namespace Alvovio.Diag.Os
{
    using FileSystem = Alvovio.Diag.Framework.WinApi.FileSystem;
    public class FSExtended : IFSExtended
    {
        public void Set(FsDrive fsDrive)
        {
            if (fsDrive.DiskStatus)
            {
                this.WriteFSDriveExtInfo(fsDrive);
            }
        }
        internal void WriteFSDriveExtInfo(FsDrive DriveData)
        {
           

            try
            {
                FSDriveExtInfo fsdriveList = new FSDriveExtInfo();
                fsdriveList.DriveUID = DriveData.DriveUID;
                fsdriveList.CreateTime = Directory.GetCreationTime(DriveData.Name);
                fsdriveList.UserSpaceLong = DriveData.AvailFreeSpaceI;
                // x16 pads to 16 lowercase hex digits, so 1048576 bytes becomes
                // 0x0000000000100000.
                fsdriveList.UserSpaceHex = "0x" + DriveData.AvailFreeSpaceI.ToString("x16");
                fsdriveList.TotalSpaceLong = DriveData.TotalFreeSpaceI;
                fsdriveList.TotalSpaceHex = "0x" + DriveData.TotalFreeSpaceI.ToString("x16");
                fsdriveList.TotalDriveSizeLong = DriveData.TotalSizeI;
                fsdriveList.TotalDriveSizeHex = "0x" + DriveData.TotalSizeI.ToString("x16");
                long driveSerialNumber = 0;
                // One call returns the flags as a string and fills the serial number through the
                // out parameter.
                fsdriveList.FileSystemFlags = FileSystem.GetFSFlagsSerialNumAsString(DriveData.Name, out  driveSerialNumber);
                fsdriveList.DriveSerialNumberLong = driveSerialNumber;
                // The serial number is not padded, unlike the space fields, so 305419896 gives
                // 0x12345678.
                fsdriveList.DriveSerialNumberHex = "0x" + driveSerialNumber.ToString("x");
                fsdriveList.IndexingOn = FileSystem.IsFileSystemIndexOn(DriveData.Name);
                using (Db db = UserSdb.Current.OpenDb())
                {
                    fsdriveList.Write(db);
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.BrileRo);
            }
            
        }
    }
}
