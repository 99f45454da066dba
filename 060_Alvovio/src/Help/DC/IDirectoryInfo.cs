/*
 * Declares two callback delegates and a directory object. The directory object lists its
 * subdirectories and files separately for each system view, and IsComplete reports a completion
 * state.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.IO;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC
{
    public delegate bool FileExaminerFn(IFileInfo info, FileStream contents_stream);
    /// <summary>
    /// The attribute fixes the StdCall convention used when this delegate is marshalled to native
    /// code as a function pointer; pos and range carry the progress position and its extent.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool ProgressCallbackFn(ulong pos, ulong range);

    /// <summary>
    /// The old NGS directory class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
    public interface IDirectoryInfo : IFsObject
    {
        bool IsComplete { get; }

        ICollection<IDirectoryInfo> GetSubdirs(SystemView view);
        ICollection<IFileInfo> GetFiles(SystemView view);
    }
}
