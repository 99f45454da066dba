/*
 * Defines two metadata views of file-system entries. IFsObject holds identity, names, timestamps,
 * attributes and error state common to files and directories, and links upward through both a
 * normal and a Wow64 parent. IUnixFs holds stat-style Unix fields such as inode, owner ids, link
 * count and block counts.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Alvovio.Diag.Framework;
using FileAttributes = System.IO.FileAttributes;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// The old NGS file or directory class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
    public interface IFsObject
    {
        /// <summary>
        /// Separate parent UIDs exist for the normal and the Wow64 view; Parent and Wow64Parent
        /// below are the matching object references.
        /// </summary>
        long UID { get; }
        long ParentUID { get; }
        long Wow64ParentUID { get; }

        string          Name            { get; } 
        string          ShortName       { get; }
        System.DateTime TimeCreated     { get; }
        System.DateTime TimeAccessed    { get; }
        System.DateTime TimeModified    { get; }
        bool            Exists          { get; }
        long            Error           { get; }
        /// <summary>
        /// Typed as System.IO.FileAttributes through the alias at the top, not any project type of
        /// the same name.
        /// </summary>
        FileAttributes  Attributes      { get; }
        /// <summary>
        /// Tag from the Windows reparse-point model, read alongside the ReparsePoint bit in
        /// Attributes.
        /// </summary>
        uint            ReparseTag      { get; }
        bool            IsError         { get; }
        string          NativePath      { get; }
        /// <summary>
        /// HasPermissions, Parent and Wow64Parent are the only settable members, so these can be
        /// filled in after the object exists.
        /// </summary>
        bool            HasPermissions  { get; set; }

        IDirectoryInfo  Parent          { get; set; }
        IDirectoryInfo  Wow64Parent     { get; set; }
    }

    /// <summary>
    /// The old NGS unix file or directory class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
    public interface IUnixFs
    {
        /// <summary>
        /// Every IUnixFs member is settable, and IUnixFs does not inherit IFsObject, so an
        /// implementation must combine the two itself.
        /// </summary>
        long            BlocksAllocate    { get; set; }
        long            BlockSize         { get; set; }
        long            DeviceId          { get; set; }
        long            DeviceType        { get; set; }
        UnixFileAccessPermissions  FileAccessPermission      { get; set; }
        UnixFileSpecialAttributes  FileSpecialAttributes     { get; set; }
        UnixFileTypes              FileType       { get; set; }
        long            Inode             { get; set; }
        uint            LinkCount         { get; set; }
        long            OwnerGroupId      { get; set; }
        long            OwnerUserId       { get; set; }
        /// <summary>
        /// Time of the last inode status change, the stat ctime, which is distinct from
        /// TimeModified.
        /// </summary>
        System.DateTime StatusChangedTime { get; set; }
    }
}
