/*
 * Five startup item kinds, numbered implicitly from Registry 0 to Service 4.
 */
namespace Alvovio.Diag.Tables
{
    public enum CtuStartupItemType
    {
        Registry,
        FileSystemCommon,
        FileSystemUser,
        ScheduledTask,
        Service,
    };
}
