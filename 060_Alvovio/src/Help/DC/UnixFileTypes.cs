using System;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// Unix permission bits with the values Mono.Unix gives them, so a cast from
    /// Mono.Unix.FileAccessPermissions keeps every bit; 0666 is the three ReadWrite values together.
    /// </summary>
    [Flags]
    public enum UnixFileAccessPermissions
    {
        None           = 0,
        OtherReadWrite = 6,     // 0006
        GroupReadWrite = 48,    // 0060
        UserReadWrite  = 384,   // 0600
    }

    /// <summary>
    /// Set-user-id, set-group-id and sticky bits, cast from Mono.Unix.FileSpecialAttributes.
    /// </summary>
    [Flags]
    public enum UnixFileSpecialAttributes
    {
        None = 0,
    }

    /// <summary>
    /// File type bits of the stat mode, cast from Mono.Unix.FileTypes.
    /// </summary>
    public enum UnixFileTypes
    {
        None = 0,
    }
}
