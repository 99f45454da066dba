namespace Alvovio.Help.DC
{
    //! Purpose: OS specific drive data that ScDrives sets on each FsDrive row
    public interface IDriveExtended : ISetFsDrive
    {
    }

    public interface IFSExtended : ISetFsDrive
    {
    }

    public interface IFSGeometry : ISetFsDrive
    {
    }
}
