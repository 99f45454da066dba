using System;
using System.IO;
using System.Text;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Security.Permissions;

namespace Alvovio.Diag.Os
{
    public class ScCustomFiles : Collector
    {
        /// <summary>
        /// The Name is added to the source so that each instance's results stay separate.
        /// </summary>
        protected override bool AddNameToSource { get { return true; } }

        // SD_INTERNAL_START //
        private static int _next_seq = 0;

        /// <summary>
        /// The counter is static and not thread-safe. It gives each instance created in the process
        /// a unique Name.
        /// </summary>
        private static int NextSequence()
        {
            return _next_seq++;
        }
        // SD_INTERNAL_END//

        public ScCustomFiles()
        {
            Name = NextSequence().ToString();
        }

        /// <summary>
        /// Runs this script cmd.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public override SdCmdTbl.Status Run()
        {
            // Takes one path per line from CustomFiles.Pending. Each line can become up to three
            // items.
            var collect_sub_cmd = new ScBinaryFiles { Name = Name }; // COLLECT name must be same as PROCESS name
            var pending = DbVar.Get<string>(this.Db, "CustomFiles.Pending");
            if (!string.IsNullOrEmpty(pending))
            {
                // Lines are split on '\n' only, so a '\r' from CRLF text stays at the end of the
                // path.
                foreach (var line in pending.Split(new[] { '\n' }))
                {
                    try
                    {
                        // V2RU-13592 - Allow escaped paths used to be allowed in CustomFiles like single files. Every other path in the files backend does this.
                        var item = new ScBinaryFile { Path = line, SystemView = Framework.SystemView.LOCAL_SYSTEM };

                        // V2RU-13592 - Items begining with a plus is a sign that the path has wildcards that should not be escaped, however we need them in path. 
                        if (line.StartsWith("+"))
                        {
                            var non_wild_line = line.Substring(1);
                            // For example, "+C:\a\*.log" becomes "C:\a\**\*.log", which puts the
                            // recursive wildcard between the folder and the file name.
                            item.Path = LongPath.Combine(LongPath.Combine(LongPath.GetDirectory(non_wild_line), "**"), LongPath.GetFilename(non_wild_line)); // Make sure wildcards are always in correct locations
                        }

                        // check if need to make 2 items: expand and none (add expand first:  necessary? V3NH-19625) 
                        // 6/30/2016 changing to separate out "\" and "\Sub\" substitution, as it causes too many problems.
                        if (line.IndexOf('%') >= 0)  // if any expansions would have affect
                        {
                            item.ExpandBy = ExpandBy.SD_PATH; // 6/30/2016 - second functionality; gets removed
                            collect_sub_cmd.Items.Add( new ScBinaryFile {
                                        Path        = item.Path,
                                        SystemView  = item.SystemView,
                                        ExpandBy    = ExpandBy.SD_CUSTOM_FILES});
                            collect_sub_cmd.Items.Add( new ScBinaryFile {
                                        Path        = item.Path,
                                        SystemView  = item.SystemView,
                                        ExpandBy    = ExpandBy.SYSTEM_PATH_NO_SUB}); // wasn't originally intended that this be no-sub, but just "System"
                        }

                        collect_sub_cmd.Items.Add(item);
                    }
                    catch { }  // illegal values would cause exception and error, but because this is a raw list, just be dumb and ignore errors.
                }
            }

            // The collection runs even when nothing is pending.
            collect_sub_cmd.DirectCmd(new ObjectName(), this);

            string[] groups = { "CustomFiles" };
            var errors = new System.Text.StringBuilder();
            foreach (long uid in collect_sub_cmd.ItemUIDs)
            {
                var fi = FileInfo.Lookup(Db, uid);
                // Files that did not land in the archive are added to the newline-separated error
                // list instead of the group.
                if (fi.AreContentsCollectedInArchive)
                    SdGroupsTbl.AddGroupsForItem(Db, SdGroupsTbl.ItemType.FILE_BINARY, uid, groups);
                else
                    errors.AppendDelimited(fi.NativePath, "\n");
            }

            // Clearing the pending list means the same list is not collected again on the next
            // run.
            DbVar.Set(Db, "CustomFiles.Pending", "");
            DbVar.Set(Db, "CustomFiles.Errors", errors.ToString());

            return SdCmdTbl.Status.NS;
        }
    }
}
