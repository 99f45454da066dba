using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using Alvovio.Help.DC;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    /// <summary>This is one of the collection [kernels] which will do the actual collection on a cookie</summary>
    public class ScFilePermission : FileScriptItem<ViewFiles>
    {
        static LogCmds _LogCmds = new LogCmds(typeof(ScFilePermission), new List<string> { "SystemView", "ExpandBy", "Path" });
        protected override LogCmds LogCmds { get { return _LogCmds; } }

        /// <summary>
        /// Permissions are always read with the local system view. Missing files are skipped but
        /// still count as handled (true).
        /// </summary>
        protected override bool CollectFile(ScriptCmd scriptCmd, IFileInfoCollector collector, long uid)
        {
            var file = FileInfo.Lookup(scriptCmd.Db, uid);

            if (file != null && file.Exists)
            {
                var spath = file.NativePath;
                collector.CollectFilePermissions(spath, Framework.SystemView.LOCAL_SYSTEM);
            }
            return true;
        }
    }
}
