namespace Alvovio.Help.DC
{
    /// <summary>
    /// Which date of a file IFileInfo.GetDate returns; the default is the later of created and
    /// modified.
    /// </summary>
    public enum FileDateType
    {
        Newest,
        Latest = Newest,
        Created,
        Creation = Created,
        Accessed,
        LastAccessed = Accessed,
        Modified,
        LastModified = Modified,
        Unknown
    }
}
