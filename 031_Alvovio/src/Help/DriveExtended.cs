/*
 * Declares a drive extension whose Set ignores the FsDrive it receives, and an error suppressor
 * whose virtual Dispose does nothing unless overridden.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Help
{
namespace DC
{
namespace Nix
{
namespace FileSystem
{
    public class DriveExtended : IDriveExtended, ISetFsDrive
    {
        public void Set(FsDrive fsDrive)
        {
        }
    }

    public class ErrorSuppressor : DC.OS.Files.IErrorSuppressor, IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}  // namespace Nix.FileSystem
}  // namespace Nix
}  // namespace DC
}  // namespace Help
