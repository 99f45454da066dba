/*
 * Reads appSettings entries from one or more .NET application configuration files and records them
 * as product variables. Run expands ExePath with ExpandFromReg or Expand, as ExpandBy selects, and
 * collapses "\..\" segments in each resulting path. It then opens each file's configuration and
 * writes either every setting or only those named in Settings. Paths that cannot be collapsed are
 * dropped before any file is opened.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products;
using Alvovio.Diag.Os;
using System.Configuration;
using System.Windows.Markup;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Scriptlet to collect application configuration file settings.
    /// Uses property Settings (list of setting names) to configure collection settings
    /// 
    /// Default setting:  collect-all = false
    /// </summary>
    [ContentProperty("Settings")]
    public class ScAppConfig : Collector
    {
        public ScAppConfig()
            : base()
        {
            CollectAll = false;
            Settings = new List<string>();
        }

        /// <summary>
        /// Required: Run logs a fatal error and returns Failed when this is null or empty.
        /// </summary>
        public string ExePath { get; set; }
        /// <summary>
        /// Used only when CollectAll is false. Each name is trimmed before lookup, and names that
        /// are absent from the file are skipped.
        /// </summary>
        public List<string> Settings { get; set; }
        public bool CollectAll { get; set; }
        public ExpandBy ExpandBy { get; set; }

        public override string ProgressOperation
        {
            get { return LtString.Format("ScAppConfig_LT", ForProduct); }
        }

        public override SdCmdTbl.Status Run()
        {
            if (string.IsNullOrEmpty(ExePath))
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.FatalError, "Configuration file path not specified").Write(Db);
                return SdCmdTbl.Status.Failed;
            }

            foreach (string fileName in ExpandPath(this, true))
            {
                // OpenExeConfiguration takes the executable's path and opens its associated
                // .config file. The paths come from ExpandPath called with hasFilename true.
                Configuration config = ConfigurationManager.OpenExeConfiguration(fileName);

                if (CollectAll)
                {
                    foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
                    { new SdProdVar(ForProduct, setting.Key, SdProdVarTbl.ValueType.Generic, setting.Value).Write(Db); }
                }

                else
                {
                    foreach (string name in Settings)
                    {
                        string trimmedName = name.Trim();
                        // The indexer returns null for a missing key, and the next check uses that
                        // to skip it.
                        KeyValueConfigurationElement kvce = config.AppSettings.Settings[trimmedName];
                        if (kvce != null)
                        { new SdProdVar(ForProduct, kvce.Key, SdProdVarTbl.ValueType.Generic, kvce.Value).Write(Db); }
                    }
                }
            }
            return SdCmdTbl.Status.Successful;
        }

        /// <summary>
        /// Registry modes yield a single value wrapped in a one-item list, while other modes may
        /// yield several. A null set becomes an empty list, so Run's loop does nothing. Null, empty
        /// and uncollapsible paths are removed, so the result can be shorter than the expansion.
        /// </summary>
        public List<string> ExpandPath(ScriptCmd scriptCmd, bool hasFilename)
        {
            List<string> result;
            if (ExpandBy == ExpandBy.Registry || ExpandBy == ExpandBy.RegistryRule)
                result = new List<string> { ExpandFromReg.Value(scriptCmd.Db, ExpandBy, ExePath, scriptCmd.RowId, new ObjectName()) };
            else
                result = Expand.ValueSet(scriptCmd.Db, ExpandBy, ExePath, scriptCmd.RowId, new ObjectName()) ?? new List<string>();

            var parsed_result = new List<string>();
            foreach (var path in result)
            {
                var p = ParseDotDotTerms(path, hasFilename);
                if (!string.IsNullOrEmpty(p))
                    parsed_result.Add(p);
            }
            return parsed_result;
        }

        /// <summary>
        /// Collapses each "dir\..\" pair after turning '/' into '\'. Example: in "C:\a\b\..\c.exe"
        /// the search finds "\..\" at index 6 and the separator before "b" at index 4. Removing the
        /// five characters "\b\.." leaves "C:\a\c.exe". The method returns null when no separator
        /// precedes the dots, as in "a\..\b".
        /// </summary>
        private string ParseDotDotTerms(string path, bool hasFilename)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            // normalize 
            path = path.Replace('/', '\\');

            // scan for "\..\"
            int dot_start = path.IndexOf(@"\..\");
            // A "\..\" at index 0 ends the loop unchanged, because there is no directory before it
            // to remove.
            while (dot_start > 0)
            {
                // find the directory separator preceding the dots
                int preceding_sep = FindLastDirSep(path, dot_start - 1);
                if (preceding_sep <= 0)
                {
                    return null;
                }

                // remove the dir and the dots
                path = path.Remove(preceding_sep, dot_start - preceding_sep + 3);

                // The search restarts at the removal point, so "C:\a\b\c\..\..\d" collapses one
                // level per pass to "C:\a\d".
                dot_start = path.IndexOf(@"\..\", preceding_sep);
            }

            // last ditch check to process something like "dir\.."
            if (!hasFilename && path.EndsWith(@"\.."))
            {
                int preceding_sep = FindLastDirSep(path, path.Length - 4);
                if (preceding_sep <= 0)
                {
                    return null;
                }

                path = path.Substring(0, preceding_sep);
            }

            return path;
        }

        /// <summary>
        /// Walks back from starting_position, first over any separators there, then to the first
        /// backslash of the preceding separator run, so "\\" counts once. Returns that index, or 0
        /// when none is found above index 0, which the callers treat as failure.
        /// </summary>
        private int FindLastDirSep(string path, int starting_position)
        {
            int i = starting_position;
            while (i > 0 && path[i] == '\\')
                i--;

            for (; i > 0; i--)
                if (path[i] == '\\' && path[i - 1] != '\\')
                    break;

            return i;
        }
    }
}
