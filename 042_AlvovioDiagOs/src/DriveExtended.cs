/*
 * Fills an FsDrive's bus type, dynamic-disk flag and partition style from WinApi queries keyed by
 * the first character of the drive's name.
 */
using System.Management;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Help;
namespace Alvovio.Diag.Os
{
    using FileSystem = Alvovio.Diag.Framework.WinApi.FileSystem;
    public class DriveExtended : IDriveExtended
    {
        public void Set(FsDrive fsDrive)
        {
            // Both queries use only Name[0], so a name like "C:\" is queried as 'C', and an empty
            // name throws on the index.
            fsDrive.BusType = FileSystem.GetDriveBusType(fsDrive.Name[0]);
            FileSystem.DiskDataType partInfo = new FileSystem.DiskDataType(true);
            partInfo = FileSystem.GetPartInfo(fsDrive.Name[0]);
            fsDrive.IsDynamic = partInfo.Dynamic;
            fsDrive.PartitionStyleI = partInfo.PartStyle;
        }
    }
}
