using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Diag.Tables;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>This is one of the collection [kernels] which will do the actual collection on a cookie</summary>
    public class ScDir :  DirScriptItem<ViewDirectory>
    {
        /// <summary>
        /// Names the properties that get logged for this command.
        /// </summary>
        static LogCmds _LogCmds = new LogCmds(typeof(ScDir), new List<string> { "Collect", "SystemView", "ExpandBy", "Path" });
        protected override LogCmds LogCmds { get { return _LogCmds; } }

        /// <summary>
        /// Never adds errors of its own; it returns whatever status was set during collection.
        /// </summary>
        public override SdCmdTbl.Status ResultCheck(Collector scriptCmd)
        {
            return _CmdStatus;
        }

        /// <summary> Called from ScDirs to collect stats (Sc or View implementation defined here)</summary>
        internal void CollectStats(IFileInfoCollector collector, Collector scriptCmd)
        { 
            // Collects stats for each expanded path, honouring the same excluded subfolders.
            foreach (var path in _ExpandedPaths)
            {
                collector.CollectDirectoryStats(path.Path, SystemView, Collect, ExcludeSubdirs);
            }
        }

        /// <summary>
        /// Example output: {ScDir: Path="C:\x" (LOCAL_SYSTEM) -[ tmp ] - All+Files}
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append("{ScDir: Path=\"");
            sb.Append(Path);
            sb.Append("\" (");
            sb.Append(SystemView.ToString());
            sb.Append(")");
            if (ExpandBy != ExpandBy.None)
            {
                sb.Append(" ExpandBy=" + ExpandBy.ToString());
            }
            if (ExcludeSubdirs.Count > 0)
            {
                sb.Append("-[");
                foreach (string e in ExcludeSubdirs)
                {
                    sb.Append(" ");
                    sb.Append(e);
                }
                sb.Append(" ]");
            }
            sb.Append(" - " + Collect.ToString());
            if (CollectFiles)
            {
                sb.Append("+Files");
            }
            return sb.ToString() + "}";
        }
    }
}
