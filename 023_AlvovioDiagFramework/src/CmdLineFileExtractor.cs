/*
 * Exports content from a saved diagnostic report on the command line. The constructor turns the
 * command-data items after the first into path filters and reads the NoFlat option. ExtractFiles
 * builds a map from original path to FileSpec, first from file blobs in the database and then from
 * entries in the collected-files archive, which replace database entries for the same path. Each
 * spec that passes the filters exports itself to a free name chosen by GetDestinationPath.
 * ExtractEventLogs instead writes one .evt file per distinct event log name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;

using Alvovio.Help;
using Alvovio.Diag;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    class CmdLineFileExtractor
    {
        private readonly Db db;
        private readonly St7z archive;
        private readonly string dest_dir;

        /// <summary>
        /// Keyed by original path, so a later source for the same path replaces the earlier one.
        /// </summary>
        private Dictionary<string, FileSpec> exportable_files = new Dictionary<string, FileSpec>();
        private List<PathFilter> filters = new List<PathFilter>();
        /// <summary>
        /// True unless NoFlat is given. In flat mode every file lands directly in the destination
        /// folder instead of a subfolder named after its original directory.
        /// </summary>
        private bool flat;

        /// <summary>
        /// One exportable file. Each subclass knows where its bytes live and writes them to the
        /// path that GetDestinationPath chooses.
        /// </summary>
        abstract class FileSpec
        {
            public string OriginalPath { get; private set; }

            protected FileSpec(string original_path)
            {
                OriginalPath = original_path;
            }

            public abstract void Export(CmdLineFileExtractor extractor);
        }

        class DbFileSpec : FileSpec
        {
            private readonly long location;

            public DbFileSpec(string original_path, long blob_id)
                : base(original_path)
            {
                location = blob_id;
            }

            public override void Export(CmdLineFileExtractor extractor)
            {
                try
                {
                    string path = extractor.GetDestinationPath(OriginalPath);
                    Blob blob = Blob.GetBlob(extractor.db, location);

                    // CreateNew fails if the file already exists, but GetDestinationPath has
                    // already picked a name that is not taken.
                    using (FileStream fs = new FileStream(path, FileMode.CreateNew))
                    {
                        fs.Write(blob.data, 0, blob.data.Length);
                    }
                }
                catch (Exception e)
                {
                    // A failure is reported and only this file is skipped; the export loop goes
                    // on.
                    e.ReportToAlvovio();
                }
            }
        }

        class ArchiveFileSpec : FileSpec
        {
            private readonly string location;

            public ArchiveFileSpec(string original_path, string path_in_archive)
                : base(original_path)
            {
                location = path_in_archive;
            }

            public override void Export(CmdLineFileExtractor extractor)
            {
                try
                {
                    string path = extractor.GetDestinationPath(OriginalPath);
                    extractor.archive.ExtractFile(location, path);
                }
                catch (Exception e)
                {
                    e.ReportToAlvovio();
                }
            }
        }
        
        public CmdLineFileExtractor(Db db, string dest_dir, string archive_file)
        {
            this.db = db;
            this.dest_dir = dest_dir;

            if(!string.IsNullOrEmpty(archive_file))
            {
                archive = new St7z(archive_file);
            }

            // Index 0 is the report file itself; each later item becomes a filter.
            for (int i = 1; i < App.Current.CmdLine.CommandData.Length; i++)
            {
                filters.Add(new PathFilter(App.Current.CmdLine.CommandData[i], true));
            }

            flat = !App.Current.CmdLine.IsCmdLineOption(CmdLineOption.NoFlat);
        }

        public void ExtractFiles()
        {
            if (!Directory.Exists(dest_dir))
            {
                Directory.CreateDirectory(dest_dir);
            }

            EnumExportableFiles();
            foreach (KeyValuePair<string, FileSpec> item in exportable_files)
            {
                // Only files that pass the filters are exported.
                if (FileMatchesFilter(item.Key))
                {
                    item.Value.Export(this);
                }
            }
        }

        public void ExtractEventLogs()
        {
            if (!Directory.Exists(dest_dir))
            {
                Directory.CreateDirectory(dest_dir);
            }
            // Selects distinct log names, so each log produces one file even though its events
            // span many rows.
            Sql<EventLogTbl> logname_records = new Sql<EventLogTbl>(db);
            logname_records.AddFieldKeyword(EventLogTbl.LogName_LTH, SqlInst.Keyword.Distinct);
            foreach (DataRow logname_row in logname_records.ExecuteRows().Rows)
            {
                string filename = GetValidFileName(logname_row[0].ToString());
                string filepath = Path.Combine(dest_dir, filename + ".evt");
                // FileMode.Create overwrites an existing file of the same name, unlike file
                // export, which adds a counter.
                using (FileStream file = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                using (EventLogFileWriter writer = new EventLogFileWriter(file))
                    writer.Write(db, logname_row[0].ToString());
            }
        }

        /// <summary>
        /// Replace all invalid char for directories or file names by underscores.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string GetValidFileName(string fileName)
        {
            // After trimming, each run of characters other than letters, digits, underscore, dot
            // and space becomes a single underscore; for example, App/Ops: Log becomes App_Ops_
            // Log.
            return System.Text.RegularExpressions.Regex.Replace( fileName.Trim(), @"[^A-Za-z0-9_. ]+", "_" );
           
        }
        private void EnumExportableFiles()
        {
            // Files stored in FileSystem.sddb
            try
            {
                Sql<FsFiles> fileinfo_records = new Sql<FsFiles>(db);
                fileinfo_records.Join(SqlInst.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                fileinfo_records.AddField(FsDirectories.Path_LTH);
                fileinfo_records.AddField(FsFiles.Filename_LTH);
                fileinfo_records.AddField(FsFiles.Contents_LTH);
                fileinfo_records.Where.And(FsFiles.Contents_LTH, SqlWhere.Operator.NotEqualTo, 0); // Exclude folders
                foreach (DataRow row in fileinfo_records.ExecuteRows().Rows)
                {
                    string original_path = Path.Combine(row[0].ToString(), row[1].ToString());
                    // The contents column holds the blob id that DbFileSpec later loads.
                    int location = SdConvert.ChangeType<int>(row[2].ToString());
                    exportable_files[original_path] = new DbFileSpec(original_path, location);
                }
            }
            catch (Exception e)
            {
                e.ReportToAlvovio();
            }

            // Files stored in archive
            if (archive != null)
            {
                // Archive entries not yet claimed; each database mapping removes the entry it
                // uses.
                List<string> packedfiles = new List<string>();
                List<IZipFileInfo> items7z;
                if(archive.ListPackedFiles(out items7z))
                {
                    foreach (IZipFileInfo file in items7z)
                        packedfiles.Add(file.filename);
                }

                try
                {
                    Sql<FsFile7zMap> map_tbl = new Sql<FsFile7zMap>(db);
                    map_tbl.Join(SqlInst.JoinType.Inner, FsFiles.UID, FsFile7zMap.FileUID_LTH);
                    map_tbl.Join(SqlInst.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                    map_tbl.AddField(FsDirectories.Path_LTH);
                    map_tbl.AddField(FsFiles.Filename_LTH);
                    map_tbl.AddField(FsFile7zMap.PathIn7z_LTH);
                    foreach (DataRow row in map_tbl.ExecuteRows().Rows)
                    {
                        string original_path = Path.Combine(row[0].ToString(), row[1].ToString());
                        string location = row[2].ToString();
                        // A mapping counts only if the archive really holds that entry. Removing
                        // it keeps the entry from being added again below under its own name.
                        if (packedfiles.Contains(location))
                        {
                            exportable_files[original_path] = new ArchiveFileSpec(original_path, location);
                            packedfiles.Remove(location);
                        }
                    }
                }
                catch (Exception e)
                {
                    e.ReportToAlvovio();
                }

                // Archive entries without a database mapping are exported under their archive
                // path, except database files.
                foreach (string file in packedfiles)
                {
                    if (!file.EndsWith(".sddb", StringComparison.InvariantCultureIgnoreCase))
                        exportable_files[file] = new ArchiveFileSpec(file, file);
                }
            }
        }

        /// <summary>
        /// With no filters everything passes; otherwise a single matching filter is enough.
        /// </summary>
        private bool FileMatchesFilter(string original_path)
        {
            if (filters.Count == 0)
            {
                return true;
            }

            foreach (PathFilter pf in filters)
            {
                if (pf.Matches(original_path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds a free target path by adding a counter before the extension: if report.txt exists,
        /// report (1).txt is tried, then report (2).txt. In flat mode the original folders are
        /// dropped. Otherwise the original directory becomes one subfolder, named through
        /// TransformDir and created on demand.
        /// </summary>
        private string GetDestinationPath(string path)
        {
            if (flat)
            {
                string final_path = Path.Combine(dest_dir, Path.GetFileName(path));
                string min_path = Path.GetFileNameWithoutExtension(path);
                string ext = Path.GetExtension(path);

                int count = 0;
                while (File.Exists(final_path))
                {
                    ++count;
                    final_path = Path.Combine(dest_dir, min_path + " (" + count + ")" + ext);
                }
                return final_path;
            }
            else
            {
                string to_create = Path.Combine(dest_dir, TransformDir(Path.GetDirectoryName(path)));
                if (!Directory.Exists(to_create))
                {
                    Directory.CreateDirectory(to_create);
                }

                string final_path = Path.Combine(to_create, Path.GetFileName(path));
                string min_path = Path.GetFileNameWithoutExtension(path);
                string ext = Path.GetExtension(path);

                int count = 0;
                while (File.Exists(final_path))
                {
                    ++count;
                    final_path = Path.Combine(to_create, min_path + " (" + count + ")" + ext);
                }
                return final_path;
            }
        }

        /// <summary>
        /// Flattens a directory path into one folder name; for example, C:\Logs\App becomes
        /// C__Logs_App.
        /// </summary>
        private string TransformDir(string path)
        {
            return path.Replace('\\', '_').Replace('/', '_').Replace(':', '_');
        }
    }
}
