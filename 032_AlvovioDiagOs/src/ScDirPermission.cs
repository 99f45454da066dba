using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>This is one of the collection [kernels] which will do the actual collection on a cookie</summary>
    public class ScDirPermission : DirScriptItem<ViewDirectory>
    {
        static LogCmds _LogCmds = new LogCmds(typeof(ScDirPermission), new List<string> { "SystemView", "ExpandBy", "Path" });
        protected override LogCmds LogCmds { get { return _LogCmds; } }

        /// <summary>
        /// Permissions are always read with the local system view, whatever SystemView is set to.
        /// Missing folders are skipped but still count as handled (true).
        /// </summary>
        protected override bool CollectDir(ScriptCmd scriptCmd, IFileInfoCollector collector, long uid)
        {
            var dir = DirectoryInfo.Lookup(scriptCmd.Db, uid, null);

            if (dir != null && dir.Exists)
            {
                var spath = dir.NativePath;
                collector.CollectDirectoryPermissions(spath, Framework.SystemView.LOCAL_SYSTEM);
            }
            return true;
        }
    }
}
