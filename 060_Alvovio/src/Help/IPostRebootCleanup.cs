/*
 * Single hook for cleanup work after a reboot.
 */
namespace Alvovio.Help
{
    public interface IPostRebootCleanup
    {
        void PostRebootCleanup();
    }
}
