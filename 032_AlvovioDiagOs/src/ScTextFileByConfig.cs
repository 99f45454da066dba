using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Collections.Concurrent;
using System.Windows.Markup;
using System.Text;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// In XAML, child content is assigned to ConfigFile.
    /// </summary>
    [ContentProperty(nameof(ConfigFile))]
    public class ScTextFileByConfig : ScTextFile
    {
        /// <summary>
        /// The config file is collected first, and its properties fill the %name% tokens in Path.
        /// </summary>
        public ScTextFile ConfigFile { protected get; set; }

        public override void CollectItem(IFileInfoCollector collector, Collector scriptCmd, Dictionary<long, PathMap> outRelativePathMap = null)
        {
            if (IsConfigFileNull())
                return;

            try
            {
                // The config file is collected with no path map, so it gets no relative path entry
                // of its own.
                ConfigFile.CollectItem(collector, scriptCmd, null);

                if (!SetPath(scriptCmd))
                    return;

                // No files or directories
                ExpandBy = ExpandBy.None;

                base.CollectItem(collector, scriptCmd, outRelativePathMap);
            }
            catch(Exception e)
            {
                var moreinfo = $"Description: {Description}, Path: {Path}";
                e.ReportTo(ReportException.To.DebugLog, moreinfo);
            }
        }

        private bool IsConfigFileNull()
        {
            if (ConfigFile != null)
                return false;

            var moreinfo = $"ScTextFileByConfig.ConfigFile is NULL.  Description: {Description}, Path: {Path}";
            new NullReferenceException(moreinfo).ReportTo(ReportException.To.DebugLog);
            return true;
        }

        private bool SetPath(Collector scriptCmd)
        {
            // Splitting on '%' puts literal text at even indexes and property names at odd ones.
            // For example, "a%X%b" gives ["a","X","b"]. An unmatched '%' makes the last segment a
            // property name.
            string[] tokens = Path.Split(new[] { '%' });
            StringBuilder sb = new StringBuilder(Path.Length * 2);
            for (int i = 0; i < tokens.Length; i++)
            {
                if ((i & 1) == 0)
                {
                    sb.Append(tokens[i]);
                }
                else
                {
                    string value = ConfigFileInfo.LookupProperty(scriptCmd.Db, ConfigFile.FileUID, tokens[i]);
                    if (string.IsNullOrEmpty(value))
                    {
                        scriptCmd.Log(new CmdLogEntry(new ObjectName(),
                            SdCmdLogTbl.EntryType.Other,
                            "Could not expand config file property " + tokens[i] + " from " + ConfigFile.Path));
                        // One property that is missing or empty stops the whole file, and Path is
                        // left unexpanded.
                        return false;
                    }
                    sb.Append(value);
                }
            }
            Path = sb.ToString();
            return true;
        }
    }
}
