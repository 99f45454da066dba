/*
 * Reads and writes TextFiles rows, each linking a collected file's UID to product, description,
 * misc text and a comma-joined group string, and merges the rows that share a file into one
 * summary. TextFileInfo objects are built from rows in two ways: by querying FileInfo once per
 * row, or from a dictionary of files fetched beforehand. Store inserts a row only when no row for
 * the same file already holds the same four text values. LookupAllInGroups runs three
 * group-filtered queries that share one SqlWhere, attaches archive paths and permission flags to
 * the fetched files, then groups the text entries by file UID for CollectedTextFileInfo.
 */
using System;
using Alvovio.Diag.Framework;
using System.Data;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using H = Alvovio.Help.DC;
using System.Linq;

namespace Alvovio.Diag.Os
{
    public class TextFileInfo
    {
        /// <summary>
        /// The order of these columns sets the row indexes that both private constructors read: 0
        /// file UID, 1 product, 2 description, 3 misc, 4 groups.
        /// </summary>
        static Field[] columns = 
        {
            TextFiles.FileUID_LTH,
            TextFiles.Product_LTH,
            TextFiles.Description_LTH,
            TextFiles.Misc_LTH,
            TextFiles.Groups_LTH,
        };

        /// <summary>
        /// Makes one FileInfo query for each row. A UID that converts to 0 leaves FileEntry null.
        /// </summary>
        private TextFileInfo(Db db, DataRow row)
        {
            long uid = SdConvert.ChangeType(row[0], 0L);
            if (uid != 0)
                FileEntry = FileInfo.Lookup(db, uid);

            // Calling ToString on a DBNull cell gives an empty string, so a NULL column reads back
            // the same way as the empty strings the public constructor stores.
            Product = row[1].ToString();
            Description = row[2].ToString();
            Misc = row[3].ToString();
            Groups = row[4].ToString();
        }

        /// <summary>
        /// Takes the file from a map that was loaded earlier, so each row needs no query of its
        /// own. A UID that is missing from the map also leaves FileEntry null, and
        /// LookupAllInGroups then drops the row.
        /// </summary>
        private TextFileInfo(DataRow row, Dictionary<long, H.IFileInfo> files)
        {
            long uid = SdConvert.ChangeType(row[0], 0L);
            if (uid != 0)
            {
                H.IFileInfo file;
                if (files.TryGetValue(uid, out file))
                    FileEntry = file;
            }

            Product = row[1].ToString();
            Description = row[2].ToString();
            Misc = row[3].ToString();
            Groups = row[4].ToString();
        }

        /// <summary>
        /// Create and initialize the object
        /// </summary>
        /// <param name="db">Database where everything resides</param>
        /// <param name="fileUid">UID to the file which has the collected content (maps to the FsFiles table)</param>
        /// <param name="product">Product description for the text file.  Examples are: Intrusion Detection System, Antivirus System</param>
        /// <param name="description">A description of the text file.</param>
        /// <param name="groups">The levels of collections that these files is a part of.</param>
        internal TextFileInfo(Db db, long fileUid, string product, string description, string misc, List<string> groups)
        {
            // Nulls are turned into empty strings here so that Store's equality check compares
            // values in the same form as rows read back through ToString.
            FileEntry = FileInfo.Lookup(db, fileUid);
            Product = (product == null) ? string.Empty : product;
            Description = (description == null) ? string.Empty : description;
            Misc = (misc == null) ? string.Empty : misc;
            Groups = groups == null ? string.Empty : SdConvert.FromList(groups, ",");
        }

        /// <summary>
        /// Entry in FsFiles entry that refers to this text file.
        /// </summary>
        public H.IFileInfo FileEntry { get; private set; }

        /// <summary>
        /// Product description for the text file.  Examples are: Intrusion Detection System, Antivirus System
        /// </summary>
        public string Product { get; private set; }

        /// <summary>
        /// A description of the text file.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Miscellaneous information about this text file; currently used only by the search provider.
        /// </summary>
        public string Misc { get; private set; }

        /// <summary>
        /// Comma-separated list of the collection groups this text file is a part of.
        /// </summary>
        public string Groups { get; private set; }

        /// <summary>
        /// Add this text file to the database.
        /// </summary>
        /// <param name="db"></param>
        internal void Store(Db db)
        {
            // FileEntry is needed in practice: without it the UID is 0, and Lookup rejects 0 with
            // ArgumentOutOfRangeException.
            long fileUid = FileEntry == null ? 0 : FileEntry.UID;

            // Check if an entry already exists with this file
            var tfs = Lookup(db, fileUid);
            // A file can have several rows. An exact match on all four text values means this
            // entry is already stored. If only Groups differs, a second row is inserted for the
            // same file.
            foreach (TextFileInfo tf in tfs)
            {
                if (tf.Product == this.Product
                && tf.Description == this.Description
                && tf.Misc == this.Misc
                && tf.Groups == this.Groups)
                {
                    return;
                }
            }

            // If not found, insert entry to database
            var inserter = new Sql<TextFiles>(db);
            inserter.AddField(TextFiles.FileUID_LTH, fileUid);
            inserter.AddField(TextFiles.Product_LTH, Product);
            inserter.AddField(TextFiles.Description_LTH, Description);
            inserter.AddField(TextFiles.Misc_LTH, Misc);
            inserter.AddField(TextFiles.Groups_LTH, Groups);
            inserter.Insert();
        }

        /// <summary>
        /// Returns every TextFiles row for the file, as a list that is empty when there are none.
        /// Each row triggers its own FileInfo lookup. A null db or a UID of 0 throws before any
        /// query runs.
        /// </summary>
        public static List<TextFileInfo> Lookup(Db db, long uid)
        {
            var tis = new List<TextFileInfo>();

            if (db == null)
                throw new ArgumentNullException("db");

            if (uid == 0)
                throw new ArgumentOutOfRangeException("uid", uid, "Invalid UID.");

            var lookuper = new Sql<TextFiles>(db);
            lookuper.AddFields(columns);

            lookuper.Where.And(TextFiles.FileUID_LTH, SqlWhere.Operator.Eq, uid);

            var rows = lookuper.ExecuteRows().Rows;
            foreach (DataRow row in rows)
            {
                tis.Add(new TextFileInfo(db, row));
            }

            return tis;
        }

        public static DictionaryList<long, TextFileInfo> LookupAllInGroups(Db db, List<string> groups)
        {
            var lookuper = new Sql<TextFiles>(db);
            // Joins TextFiles to itself as X on the file UID. A file is selected when any one of
            // its rows matches a group, and then all of its rows come back, including rows whose
            // own groups do not match.
            lookuper.Join("LEFT JOIN TextFiles X ON X.FileUID_LTH=TextFiles.FileUID_LTH");
            lookuper.AddFields(columns);

            var sqlWhere = new SqlWhere();
            foreach (var group in groups)
            {
                // LIKE with wildcards on both sides matches substrings, so the group "net" also
                // matches a stored "network,db".
                lookuper.Where.Or("X.Groups_LTH" , SqlWhere.Operator.Like, "%" + group + "%");
                // This holds the same OR conditions against the table without an alias. The three
                // helper queries share it, so files, archive paths and permissions are loaded only
                // for files in the groups.
                sqlWhere.Or(TextFiles.Groups_LTH, SqlWhere.Operator.Like, "%" + group + "%");
            }

            var files = FileInfo.LookupReferenced(db, fieldLink: TextFiles.FileUID_LTH, extra_where: sqlWhere);
            var archiveEntries = LookupReferenced7zPaths(db, sqlWhere);
            var permissions = LookupPermissionsUIDs(db, sqlWhere);

            // Convert ICollection <FileInfo> to lookup table <Key: FileUID, Value: FileInfo>
            var fileLookup = new Dictionary<long, H.IFileInfo>();
            // If two files have the same UID, the later one overwrites the earlier one.
            foreach (H.IFileInfo file in files)
                fileLookup[file.UID] = file;

            string pathIn7z;

            foreach (H.IFileInfo file in fileLookup.Values)
            {
                // Files that have no archive mapping are given a null archive path.
                if (!archiveEntries.TryGetValue(file.UID, out pathIn7z))
                    pathIn7z = null;

                file.SetPathInArchive(pathIn7z);

                // A file's permission flag is true only when its UID is in the set returned by
                // LookupPermissionsUIDs.
                file.HasPermissions = permissions.Contains(file.UID);
            }

            var rows = lookuper.ExecuteRows().Rows;

            var filesResult = new DictionaryList<long, TextFileInfo>();
            foreach (DataRow row in rows)
            {
                var tfi = new TextFileInfo(row, fileLookup);

                // Rows whose file was not loaded are left out. Rows with the same UID are added
                // under the same key, and CollectedTextFileInfo.LookupAllInGroups reads each value
                // back as a list of entries for one file.
                if (tfi.FileEntry != null)
                    filesResult.Add(tfi.FileEntry.UID, tfi);
            }

            return filesResult;
        }

        /// <summary>
        /// File/Path In Archive lookup table
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where">Constraints specifying which files to load</param>
        /// <returns>Key: FileUID, Value: PathInArchive</returns>
        static Dictionary<long, string> LookupReferenced7zPaths(Db db, SqlWhere where)
        {
            var loader = new Sql<FsFile7zMap>(db);
            // The inner join keeps only files that have both a TextFiles row and an archive entry,
            // and the shared where clause narrows these to the requested groups.
            loader.Join(SqlInst.JoinType.InnerJoin, TextFiles.FileUID_LTH, FsFile7zMap.FileUID_LTH);
            loader.Where = where;
            loader.AddField(FsFile7zMap.FileUID_LTH);
            loader.AddField(FsFile7zMap.PathIn7z_LTH);

            var lookup = new Dictionary<long, string>();

            foreach (DataRow row in loader.ExecuteRows().Rows)
            {
                var fileUID = SdConvert.ChangeType<long>(row[0]);
                // If a UID appears more than once, the last path read is the one kept.
                lookup[fileUID] = (row[1] ?? string.Empty).ToString();
            }

            return lookup;
        }

        static Set<long> LookupPermissionsUIDs(Db db, SqlWhere where)
        {
            var loader = new Sql<PermissionsOwner>(db);
            loader.Join(SqlInst.JoinType.InnerJoin, TextFiles.FileUID_LTH, PermissionsOwner.ItemUID_LTH);
            // Only owner rows with item type 1 count here. The group filter is added after this
            // with And.
            loader.Where.And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Eq, 1);
            loader.Where.And(where);
            loader.AddField(TextFiles.FileUID_LTH);

            var lookup = new Set<long>();

            foreach (DataRow row in loader.ExecuteRows().Rows)
            {
                var fileUID = SdConvert.ChangeType<long>(row[0]);
                lookup.Add(fileUID);
            }

            return lookup;
        }

        /// <summary>
        /// Returns every TextFiles row without any filter, with one FileInfo query per row.
        /// </summary>
        public static ICollection<TextFileInfo> LookupAll(Db db)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            var lookuper = new Sql<TextFiles>(db);
            lookuper.AddFields(columns);

            var tis = new List<TextFileInfo>();

            var rows = lookuper.ExecuteRows().Rows;
            foreach (DataRow row in rows)
            {
                tis.Add(new TextFileInfo(db, row));
            }

            return tis;
        }
    }

    /// <summary>
    /// Information composite table of text file information 
    /// </summary>
    public class CollectedTextFileInfo
    {
        /// <summary>
        /// Keeps each value once, in the order it was first seen; for example, products AV, IDS, AV
        /// become AV, IDS. FileEntry ends up as the last entry's file, so every entry is expected
        /// to belong to the same file. An empty list leaves FileEntry null and all three lists
        /// empty.
        /// </summary>
        private CollectedTextFileInfo(List<TextFileInfo> entries)
        {
            Products = new List<string>();
            Descriptions = new List<string>();
            Misc = new List<string>();
            foreach (TextFileInfo entry in entries)
            {
                FileEntry = entry.FileEntry;
                if (!Products.Contains(entry.Product)) {
                    Products.Add(entry.Product);
                }
                if (!Descriptions.Contains(entry.Description))
                {
                    Descriptions.Add(entry.Description);
                }

                if(!Misc.Contains(entry.Misc))
                {
                    Misc.Add(entry.Misc);
                }
            }
        }

        public H.IFileInfo FileEntry { get; private set; }

        public List<string> Products { get; private set; }

        public string ProductsText
        {
            // Products are joined with a comma, while descriptions and misc text use a semicolon.
            get { return SdConvert.FromList(Products, ", "); }
        }

        public List<string> Descriptions { get; private set; }

        public string DescriptionsText
        {
            get { return SdConvert.FromList(Descriptions, "; "); }
        }

        public List<string> Misc { get; private set; }

        public string MiscText
        {
            get { return SdConvert.FromList(Misc, "; "); }
        }

        public static CollectedTextFileInfo Lookup(Db db, long uid)
        {
            // Passes on Lookup's exceptions for a null db or a UID of 0. A file with no rows still
            // gives a summary, with empty lists.
            List<TextFileInfo> entries = TextFileInfo.Lookup(db, uid);
            CollectedTextFileInfo ctfi = new CollectedTextFileInfo(entries);

            return ctfi;
        }

        public static List<CollectedTextFileInfo> LookupAllInGroups(Db db, List<string> groups)
        {
            var groupedFiles = TextFileInfo.LookupAllInGroups(db, groups);

            var textFiles = new List<CollectedTextFileInfo>();
            foreach(List<TextFileInfo> entry in groupedFiles.Values)
            {
                textFiles.Add(new CollectedTextFileInfo(entry));
            }

            return textFiles;
        }

        public static ICollection<CollectedTextFileInfo> LookupAll(Db db)
        {
            ICollection<TextFileInfo> entries = TextFileInfo.LookupAll(db);

            // Collects the distinct UIDs in the order they are first seen, with 0 standing for
            // entries that have no file. For example, entries with UIDs 5, 7, 5 become two
            // summaries: one for 5 holding two entries, and one for 7.
            List<long> uids = new List<long>();
            foreach (TextFileInfo entry in entries)
            {
                long uid = entry.FileEntry == null ? 0 : entry.FileEntry.UID;
                if (!uids.Contains(uid))
                {
                    uids.Add(uid);
                }
            }

            var finEntries = new List<CollectedTextFileInfo>();

            var current = new List<TextFileInfo>();
            foreach (long uid in uids)
            {
                // The same list is reused for each UID. Clearing it does not affect summaries
                // already built, because the constructor copies the values into its own lists and
                // keeps only FileEntry.
                current.Clear();
                foreach (TextFileInfo entry in entries)
                {
                    if (entry.FileEntry == null)
                    {
                        if (uid == 0)
                            current.Add(entry);
                    }
                    else if (entry.FileEntry.UID == uid)
                        current.Add(entry);
                }

                finEntries.Add(new CollectedTextFileInfo(current));
            }

            return finEntries;
        }
    }
}
