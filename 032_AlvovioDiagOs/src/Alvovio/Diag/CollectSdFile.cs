#region Using

using System;
using System.IO;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help;
using static Alvovio.Help.ReportException;

#endregion

namespace Alvovio.Diag
{
    // Give collect tools a tool to collect temporary files generated using ScTempFile
    // or files contained in SD resources in a SdSfwTools assembly.

    public class CollectSdTempFile : ICollectSdTempFile
    {
        protected Collector ScriptCmd { get; private set; }

        // Set to true to collect executable files, otherwise they will be skipped.
        public bool AllowExecutables { get; set; }

        public CollectSdTempFile(Collector scriptCmd)
        {
            ScriptCmd = scriptCmd;
        }

        // Collects the supplied file and places it in the workspace as a binary.
        // Returns the id of the new file.
        public long Archive(string file)
        {
            // Kept in a local so its FileUID can be read once DirectCmd returns.
            var collectBinary = new ScBinaryFile
            {
                Path         = file,
                ExpandBy     = ExpandBy.Normal,
                SystemView   = SystemView.Default,
                AllowExecutables = AllowExecutables
            };

            var container = new ScBinaryFiles();
            container.Items.Add(collectBinary);
            container.Name = ScriptCmd.Name;

            try
            {
                // The command name joins the collector name and the bare file name, e.g. collector
                // "Cfg" and file "C:\t\a.log" give "Cfg.a.log".
                container.DirectCmd(new ObjectName(this), ScriptCmd.Name + "." + Path.GetFileName(file), ScriptCmd);
                return collectBinary.FileUID;
            }
            catch (Exception ex)
            {
                // Failures are reported to the debug channel and not rethrown, so callers only see
                // the 0 below.
                ex.ReportTo(To.Debug, ScriptCmd.Db);
            }

            // 0 means nothing was archived.
            return 0;
        }
    }

    public class CollectResourceFile : CollectSdTempFile
    {
        public CollectResourceFile(Collector scriptCmd) : base(scriptCmd)
        {
        }

        // Extracts the file from an SD resource, caching it in a local temporary file, places the file in the workspace
        // as a binary.
        public long Collect(string resource)
        {
            // GetCallingAssembly names whoever called this public method, so the resource is
            // looked up in the caller's assembly. Moving this call into another method changes
            // which assembly is searched.
            return Collect(Assembly.GetCallingAssembly(), resource);
        }

        long Collect(Assembly assembly, string resource)
        {
            string file;

            // Extract the supplied file.
            if (IsExtracted(assembly, resource, out file))
            {
                return Archive(file);
            }

            // for we failed to extract and archive.
            return 0;
        }

        /// <summary>
        /// Any failure while reading the resource or writing the copy is reported and gives false,
        /// with file set to an empty string.
        /// </summary>
        bool IsExtracted(Assembly assembly, string resource, out string file)
        {
            try
            {
                var stream = SdResource.GetStream(assembly, resource);
                file = GetFileName(resource);
                var buffer = new byte[1024];
                // FileMode.Create overwrites an earlier copy with the same name, so two resources
                // ending in the same two name parts share one file.
                using (var output = new FileStream(file, FileMode.Create))
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ex.ReportTo(To.Debug, ScriptCmd.Db);
            }

            // The out parameter must be assigned on every path, including after a failure.
            file = string.Empty;
            return false;
        }

        string GetFileName(string resource)
        {
            var splitResource = resource.Split('.');
            // Only the last two dot-separated parts are kept, e.g. "A.B.Res.conf.txt" gives
            // "conf.txt". A name with no dot is used whole.
            var fileName = (splitResource.Length < 2) ? resource : string.Format("{0}.{1}", splitResource[splitResource.Length - 2], splitResource[splitResource.Length - 1]);

            return Path.Combine(Alvovio.Help.Globals.BrileRoProperties.Current.PrivateTempDir.Path, fileName);
        }
    }
}
