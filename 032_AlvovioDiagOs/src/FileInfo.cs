/*
 * Represents one collected file record, built from a database row, from Win32 find data, or as an
 * error entry, and written to the files table by Store. Version info, the archive path, the
 * permissions flag and the collected text are each loaded on first use through DoDb and cached in
 * fields. A file's contents can sit in a database blob referenced by ContentsID, or in the 7z
 * archive through the FsFile7zMap table; AreContentsCollected checks both places. Most static
 * members forward to FileUtils, while CollectByPath and CollectFromPathInRegistry first collect
 * the file and then look it up, throwing FileException when nothing is present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;

using WinApi = Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.DC;
using Alvovio.Help.DataCollector.FileSys;

namespace Alvovio.Diag.Os
{
    //----------------------------------------------------
    // Class FileInfo
    //
    // Description:
    //      Manages a file record
    //

    public class FileInfo : FsObject, Alvovio.Help.DC.IFileInfo
    {
        /// <summary>
        /// Cached version; while null, the Version getter queries the database again.
        /// </summary>
        private IFileVersion m_version;

        /// <summary>
        /// Thrown by CollectByPath and CollectFromPathInRegistry when no present file results.
        /// </summary>
        public class FileException : Exception
        {
            public FileException(string reason)
                : base(reason)
            {
            }
        }
        
        // this constructor exists to allow the instance of this class to be
        // constructed in a generic fashion, it should never be used otherwise
        public FileInfo() : base()
        {
        }

        #region Constructors

        //-------------------------------------------------
        // Name:
        //      FileInfo
        //
        // Description:
        //      Constructs a FileInfo from a DataRow

        public FileInfo(Db db, DataRow row, IDirectoryInfo parent = null)
            : base(db, row, parent)
        {
            // Columns are read by position (12 to 22), so the query that produces the row must
            // keep this column order.
            Size = (ulong)SdConvert.ChangeType<long>(row[12], 0);
            ContentsID = SdConvert.ChangeType<long>(row[13], 0);
            ContentsHtmlID = SdConvert.ChangeType<long>(row[19], 0);
            Format = (FormatType)SdConvert.ChangeType<int>(row[20], 0);
            ContentsPart = (ContentPart)SdConvert.ChangeType<int>(row[14], 0);
            // The hash columns are read with ToString, so a DBNull becomes "".
            MD5 = row[15].ToString();
            SHA1 = row[16].ToString();
            IsProtected = SdConvert.ChangeType<bool>(row[17], false);
            ExeFileType = (ExecutableFileType)SdConvert.ChangeType<int>(row[18], 0);
            SHA256 = row[21].ToString();
            // Unlike the other columns, this one is unboxed directly with no conversion, so a
            // DBNull here throws InvalidCastException.
            SigStatus = (SigStatusType)row[22];
        }

        //-------------------------------------------------
        // Name:
        //      FileInfo
        //
        // Description:
        //      Initializes a File from windows

        public FileInfo(WinApi.FileSystem.WIN32_FIND_DATA data, long uid, long parent_uid, long wow64parent_uid, long blob_id, FormatType format, ContentPart contents_part, bool is_protected, ExecutableFileType type)
            : base(data, uid, parent_uid, wow64parent_uid)
        {
            // Attributes has already been filled from the find data by the base constructor, so
            // directory entries are rejected here.
            if ((Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                throw new ArgumentException("Not a file.", "data");
            }

            // Joins the high and low 32-bit halves of the size; for example, high 1 and low 0
            // gives 4294967296.
            Size = SdConvertWin.MakeUlong(data.nFileSizeHigh, data.nFileSizeLow);
            ContentsID = blob_id;
            Format = format;
            // The HTML id reuses the same blob only when the Html bit is set in the format;
            // otherwise it keeps its default of 0.
            if (((uint)format & (uint)FormatType.Html) == (uint)FormatType.Html)
            {
                ContentsHtmlID = blob_id;
            }
            ContentsPart = contents_part;
            // Hashes start empty and the signature status starts unknown; this constructor
            // computes neither.
            MD5 = SHA1 = SHA256 = "";
            SigStatus = SigStatusType.Unknown;
            IsProtected = is_protected;
            ExeFileType = type;
        }

        //------------------------------------------------
        // Name:
        //      FileInfo
        //
        // Description:
        //      Initializes an error File

        public FileInfo(string name, WinError error, long uid, long parent_uid, long wow64parent_uid)
            : base(name, error, uid, parent_uid, wow64parent_uid)
        {
            // An error entry carries no size, contents or hashes, and its content part is marked
            // Entire.
            Size = 0;
            ContentsID = 0;
            ContentsHtmlID = 0;
            ContentsPart = ContentPart.Entire;
            MD5 = SHA1 = SHA256 = "";
            SigStatus = SigStatusType.Unknown;
            IsProtected = false;
            ExeFileType = ExecutableFileType.Unknown;
        }

        #endregion

        #region Fields

        public ulong Size
        {
            get;
            set;
        }

        public long ContentsID
        {
            get;
            set;
        }

        public long ContentsHtmlID
        {
            get;
            set;
        }

        public FormatType Format
        {
            get;
            set;
        }

        public ContentPart ContentsPart
        {
            get;
            set;
        }

        public string MD5
        {
            get;
            set;
        }

        public string SHA1
        {
            get;
            set;
        }

        public string SHA256
        {
            get;
            set;
        }
        
        public bool IsProtected
        {
            get;
            set;
        }

        public ExecutableFileType ExeFileType
        {
            get;
            set;
        }

        public SigStatusType SigStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Always derived from Name; the setter ignores assigned values.
        /// </summary>
        public string Extension
        {
            get
            {
                return LongPath.GetFileExtension(this.Name);
            }
            set
            {
            }
        }

        public bool AreContentsCollectedInDatabase
        {
            get
            {
                // Database contents count only for an existing, error-free file with a positive
                // blob id.
                return Exists && (Error == 0) && (ContentsID > 0);
            }
            set
            {
            }
        }

        public bool IsHtmlContentCollectedInDatabase
        {
            get
            {
                // Also requires a positive HTML blob id, on top of the database-contents
                // conditions.
                return Exists && (Error == 0) && (ContentsID > 0) && (ContentsHtmlID > 0);
            }
            set
            {
            }
        }

        public bool AreContentsCollectedInArchive
        {
            get
            {
                // The first call may run a database query through GetPathInArchive; later calls
                // use its cached result.
                string path = this.GetPathInArchive();
                if (!string.IsNullOrEmpty(path))
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        public bool AreContentsCollected
        {
            get
            {
                // A missing file reports false even if an archive mapping or a blob id exists.
                if (!Exists)
                {
                    return false;
                }
                return AreContentsCollectedInDatabase || AreContentsCollectedInArchive;
            }
            set
            {
            }
        }

        public IFileVersion Version
        {
            get
            {
                // If the lookup returns null, the next access will query the database again.
                if (null == m_version)
                {
                    DoDb((db) =>
                    {
                        m_version = Alvovio.Diag.Os.FileVersion.Lookup(db, this.UID);
                    });
                }
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// Null means the text is not loaded; a failed load leaves it null, so the next access
        /// tries again.
        /// </summary>
        private string _collected_text = null;
        public string CollectedText
        {
            get
            {
                if (_collected_text == null)
                {
                    try
                    {
                        // The archive copy takes priority over the database blob whenever an
                        // archive is present and a path is mapped.
                        if (Alvovio.Diag.Framework.App.Current.IsArchivePresent && AreContentsCollectedInArchive)
                        {
                            string p7z = GetPathInArchive();
                            Alvovio.Help.IArchive archive = App.Current.OpenFiles7z();
                            string temp_file;
                            // Probes names "__temp1.txt", "__temp2.txt", and so on in the private
                            // temp directory until it finds one that does not exist.
                            int i = 0;
                            do
                            {
                                temp_file = LongPath.Combine(App.Current.PrivateTempDir, "__temp" + (++i).ToString() + ".txt");
                            } while (File.Exists(temp_file));
                            // If extraction fails, the text stays null; the temp file is removed
                            // only after a successful read.
                            if (archive.ExtractFile(p7z, temp_file, null))
                            {
                                _collected_text = ReadTextFromFile(temp_file);
                                File.Delete(temp_file);
                            }
                        }
                        else if (AreContentsCollectedInDatabase)
                        {
                            Blob blob = null;
                            DoDb((db) =>
                            {
                                blob = Blob.GetBlob(db, ContentsID);
                            });
                            // Raw-encoded blobs yield no text, so the text stays null for them.
                            if (blob.Encoding != Blob.EncodingType.Raw)
                            {
                                _collected_text = blob.ToString();
                            }
                        }
                    }
                    catch
                    {
                        _collected_text = null;
                    }
                }
                return _collected_text;
            }
            set { }
        }

        /// <summary>
        /// Reads the whole file and picks a decoder from the detected encoding: the ASCII and
        /// multibyte kinds use the system default code page, UTF-8 uses UTF8, UTF-16 uses
        /// little-endian Unicode, and any other kind gives null. An empty file gives "".
        /// </summary>
        private string ReadTextFromFile(string file_path)
        {
            byte[] file = File.ReadAllBytes(file_path);
            if (file == null) { return null; }

            if(file.LongLength == 0) { return ""; }

            switch (Blob.DetectEncoding(file))
            {
                case Blob.EncodingType.Ascii:
                case Blob.EncodingType.MultibyteAscii:
                case Blob.EncodingType.MultibyteUtf8:
                    return Encoding.Default.GetString(file);
                case Blob.EncodingType.Utf8:
                    return Encoding.UTF8.GetString(file);
                case Blob.EncodingType.Utf16:
                    return Encoding.Unicode.GetString(file);
                default:
                    return null;
            }
        }


        #endregion

        #region Table Access

        /// <summary>
        /// Inserts a new row holding every field of this record, including the derived extension;
        /// SigStatus is written both as its integer and as its enum name. Failures are handled as
        /// DbException.Throw.Inner selects, unlike UpdateHtml, which passes Throw.None.
        /// </summary>
        public void Store(Db db)
        {
            Sql<Alvovio.Diag.Tables.FsFiles> sql = new Sql<Alvovio.Diag.Tables.FsFiles>(db);
            sql.AddField(FsFiles.UID, UID);
            sql.AddField(FsFiles.ParentDirectory_LTH, ParentUID);
            sql.AddField(FsFiles.Wow64ParentDirectory_LTH, Wow64ParentUID);
            sql.AddField(FsFiles.Filename_LTH, Name);
            sql.AddField(FsFiles.Extension_LTH, Extension);
            sql.AddField(FsFiles.ShortName_LTH, ShortName);
            sql.AddField(FsFiles.TimeCreated_LTH, TimeCreated);
            sql.AddField(FsFiles.TimeAccessed_LTH, TimeAccessed);
            sql.AddField(FsFiles.TimeModified_LTH, TimeModified);
            // The unchecked cast turns sizes above long.MaxValue into negative numbers in the
            // column.
            sql.AddField(FsFiles.Size_LTH, (Int64)Size);
            sql.AddField(FsFiles.Attributes_LTH, (Int32)Attributes);
            sql.AddField(FsFiles.ReparseTag_LTH, (Int32)ReparseTag);
            sql.AddField(FsFiles.Exists_LTHD, Exists);
            sql.AddField(FsFiles.Error_LTHD, (Int32)Error);
            sql.AddField(FsFiles.Contents_LTH, ContentsID);
            sql.AddField(FsFiles.ContentsHtml, ContentsHtmlID);
            sql.AddField(FsFiles.FormatTypeI, (Int32)Format);
            sql.AddField(FsFiles.ContentsPart_LTHD, (Int32)ContentsPart);
            sql.AddField(FsFiles.MD5_LTH, MD5);
            sql.AddField(FsFiles.SHA1_LTH, SHA1);
            sql.AddField(FsFiles.SHA256_LTH, SHA256);
            sql.AddField(FsFiles.IsProtected_LTH, IsProtected);
            sql.AddField(FsFiles.ExecutableFileType_LTHD, (Int32)ExeFileType);
            sql.AddField(FsFiles.SigStatusI, (Int32)SigStatus);
            sql.AddField(FsFiles.SigStatus_LTH, SigStatus.ToString());
            sql.Insert(DbException.Throw.Inner);
        }

        public static IFileInfo Lookup(Db db, long uid)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.Lookup(db, uid);
        }

        /// <summary>
        /// Returns null when the directory part or the file name is empty, or when the parent
        /// directory is not in the database; otherwise it searches that directory by name.
        /// </summary>
        public static IFileInfo LookupByPath(Db db, string bare_path, SystemView view)
        {
            string path = LongPath.GetDirectory_NoPrefix(bare_path);
            if (string.IsNullOrEmpty(path)) { return null; }
            string name = LongPath.GetFilename(bare_path);
            if (string.IsNullOrEmpty(name)) { return null; }
            IDirectoryInfo parent = DirectoryInfo.LookupByPath(db, path, view);
            if (parent == null) { return null; }

            return LookupByName(db, parent, name, view);
        }

        public static IFileInfo LookupByName(Db db, IDirectoryInfo dir, string name, SystemView view)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupByName(db, dir, name, view);
        }

        /// <summary>
        /// Reads the raw registry value (not the expanded form that ExpandFromReg uses), removes
        /// its quotes, collects the file it names, and returns the stored record. Every exception
        /// along the way is swallowed, so both failure and absence end in FileException.
        /// </summary>
        public static IFileInfo CollectFromPathInRegistry(Db db, string keyPath, string valueName, SystemView view)
        {
            Alvovio.Diag.Os.RegistryCollector col = new RegistryCollector(db);
            SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Normal, db);

            try
            {
                StRegValue val = StRegValue.Lookup(db, col.CollectValue(keyPath, valueName, view));

                if (val.IsPresent())
                {
                    // The collector returns the new file uid, which is then read back through
                    // Lookup.
                    long file_uid = FileInfoCollector.CollectFileInfo(db, WinApi.Path.UnquoteSpaces(val.Value), view);
                    IFileInfo ret = Lookup(db, file_uid);
                    if (FsObject.IsPresent(ret))
                    {
                        return ret;
                    }
                }
            }
            catch (Exception)
            {
            }
            throw new FileInfo.FileException("No file");
        }

        /// <summary>
        /// Collects the file at the given path after removing its quotes, then looks it up; an
        /// exception or a record that is not present ends in FileException.
        /// </summary>
        public static IFileInfo CollectByPath(Db db, string FilePath, SystemView view)
        {
            new FileInfoCollector(db);

            try
            {
                long file_uid = FileInfoCollector.CollectFileInfo(db, WinApi.Path.UnquoteSpaces(FilePath), view);
                IFileInfo ret = Lookup(db, file_uid);
                if (FsObject.IsPresent(ret))
                {
                    return ret;
                }
            }
            catch (Exception)
            {
            }
            throw new FileInfo.FileException("No file");
        }
        
        public static ICollection<IFileInfo> LookupAllInDirectory(Db db, IDirectoryInfo dir, SystemView view)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupAllInDirectory(db, dir, view);
        }

        public static ICollection<IFileInfo> LookupAllWithContentsInArchive(Db db)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupAllWithContentsInArchive(db);
        }

        // Just like "LookupAllWithContentsInArchive" except that this checks the database and the archve
        public static ICollection<IFileInfo> LookupAllWithCollectedContents(Db db)
        {
            // Matches files that have a positive blob id, or a mapping row whose archive path is
            // not null.
            return LookupWithConditions(db,
                new SqlWhere()
                .And<int>(FsFiles.Contents_LTH,
                    SqlWhere.Operator.GreaterThanPreferringNulls, 0)
                .Or<String>(FsFile7zMap.PathIn7z_LTH,
                    SqlWhere.Operator.IsNotNull3, ""
                    // "" is converted into null in SQL, See: Sql.cs--PortableEncode()/PortableDecode()
            ));
        }

        public static ICollection<KeyValuePair<IFileInfo, string>> LookupAllMappingsWithContentsInArchive(Db db)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupAllMappingsWithContentsInArchive(db);
        }


        //------------------------------------------------
        // Name:
        //      CollectValue
        //
        // Description:
        //      Collects all the information about the file at the specified location
        //
        // Parameters:
        //      db        [I/-] - Database to store into
        //      filePath  [I/-] - Path of the file to collect information about

        public static IFileInfo CollectValue(Db db, string filePath, SystemView view)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.CollectValue(db, filePath, view);
        }


        //------------------------------------------------
        // Name:
        //      GetPathInArchive, SetPathInArchive
        //
        // Description:
        //      Used to get and set the path inside the archive where
        //      file contents are stored.
        //
        //      FileDelete.Delete() uses these methods.
        //
        // Parameters:
        //      [none]

        private bool _path_in_archive_set = false;
        private string _path_in_archive = null;
        /// <summary>
        /// Caches a successful query result, including a null one, so it runs at most once; a UID
        /// of 0 returns null without caching, and a DbException returns null without caching, so a
        /// later call retries.
        /// </summary>
        public string GetPathInArchive()
        {
            if (_path_in_archive_set) { return _path_in_archive; }

            if (UID == 0) { return null; }

            string retval = null;
            DoDb((db) =>
            {
                try
                {
                    Sql<Alvovio.Diag.Tables.FsFile7zMap> sql = new Sql<Alvovio.Diag.Tables.FsFile7zMap>(db);
                    sql.AddField(FsFile7zMap.PathIn7z_LTH);
                    sql.Where.And(FsFile7zMap.FileUID_LTH, SqlWhere.Operator.Equal, UID);
                    retval = _path_in_archive = sql.ExecuteScalar<string>();
                    _path_in_archive_set = true;
                }
                catch (DbException)
                {
                    retval = null;
                }
            });
            return retval;
        }

        /// <summary>
        /// Stores an empty path as null and marks the value cached, so later GetPathInArchive calls
        /// skip the database.
        /// </summary>
        public void SetPathInArchive(string path)
        {
            _path_in_archive = string.IsNullOrEmpty(path) ? null : path;
            _path_in_archive_set = true;
        }
        #endregion

        #region Additional information

        /// <summary>
        /// Three states: null means unknown; otherwise it holds the result of counting
        /// permission-owner rows for this file's UID with the File item kind. A failed query leaves
        /// it null, so the getter returns false and retries on the next access.
        /// </summary>
        private bool? _has_permissions = default(bool?);
        public override bool HasPermissions
        {
            get
            {
                if (_has_permissions == null)
                {
                    DoDb((db) =>
                    {
                        try
                        {
                            Sql<PermissionsOwner> sql = new Sql<PermissionsOwner>(db);
                            sql.Where
                              .And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Equal, (int)SecurityDescriptor.Kind.File)
                              .And(PermissionsOwner.ItemUID_LTH, SqlWhere.Operator.Equal, this.UID);
                            _has_permissions = (sql.RowCount() > 0);
                        }
                        catch
                        {
                        }
                    });
                }
                return _has_permissions == true;
            }
            set
            {
                _has_permissions = value;
            }
        }
        #endregion

        #region Modification
        /// <summary>
        /// Reads the whole stream, stores it as an HTML transform linked to ContentsID, adds the
        /// Html bit to Format, and writes those two columns back to this file's row.
        /// </summary>
        public void AddHtml(Db db, System.IO.Stream htmlStream, Blob.EncodingType streamEncoding)
        {
            byte[] data = ReadStream(htmlStream);
            ContentsHtmlID = FileInfoCollector.AddTextFileTransform(db, ContentsID, TextFileTransform.Transform.Html, data, streamEncoding);
            // make sure to set the formattype
            this.Format |= FormatType.Html;

            this.UpdateHtml(db);
        }

        /// <summary>
        /// Starts with a buffer of stream.Length bytes; when the buffer fills, it reads one probe
        /// byte and, if one comes, doubles the buffer. For example, with Length 4 and 6 actual
        /// bytes: it reads 4, the probe gets the 5th, the buffer grows to 8, a further read gets
        /// the 6th, the next read returns 0, and a 6-byte copy is returned. A Length of 0 gives an
        /// empty array, because the first Read asks for zero bytes.
        /// </summary>
        private byte[] ReadStream(System.IO.Stream stream)
        {
            byte[] data = new byte[stream.Length];
            int pos = 0;
            int read;
            while ((read = stream.Read(data, pos, data.Length - pos)) > 0)
            {
                pos += read;
                if (pos == data.Length)
                {
                    int b = stream.ReadByte();
                    if (b == -1)
                    {
                        return data;
                    }
                    byte[] next = new byte[data.Length * 2];
                    Array.Copy(data, next, data.Length);
                    next[pos] = (byte)b;
                    data = next;
                    pos++;
                }
            }
            byte[] ret = new byte[pos];
            Array.Copy(data, ret, pos);
            return ret;
        }

        /// <summary>
        /// Updates only the format and HTML id columns of the row that matches UID, passing
        /// DbException.Throw.None.
        /// </summary>
        private void UpdateHtml(Db db)
        {
            Sql<Alvovio.Diag.Tables.FsFiles> sql = new Sql<Alvovio.Diag.Tables.FsFiles>(db);
            sql.AddField(FsFiles.FormatTypeI, (Int32)Format);
            sql.AddField(FsFiles.ContentsHtml, ContentsHtmlID);
            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equal, UID);
            sql.Update(DbException.Throw.None);
        }
        #endregion

        #region Database Manipulation

        public static ICollection<IFileInfo> LookupWithConditions(Db db, SqlWhere clause)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupWithConditions(db, clause);
        }

        public static ICollection<IFileInfo> LookupReferenced(Db db, Field fieldLink, SqlWhere extra_where = null)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupReferenced(db, fieldLink, extra_where);
        }

        public static ICollection<IFileInfo> LookupAllWithPermissions(Db db)
        {
            return Alvovio.Help.DataCollector.FileSys.FileUtils.LookupAllWithPermissions(db);
        }

        #endregion

        /// <summary>
        /// Passes the uid to FileDelete and returns its result.
        /// </summary>
        public static bool Delete(Db db, long uid)
        {
            return new FileDelete(db).Delete(uid);
        }

        /// <summary>
        /// Newest compares only the created and modified times; a tie returns the modified time,
        /// and the access time is never considered.
        /// </summary>
        public DateTime GetDate(FileDateType which)
        {
            switch (which)
            {
                case FileDateType.Accessed:
                    return this.TimeAccessed;
                case FileDateType.Created:
                    return this.TimeCreated;
                case FileDateType.Modified:
                    return this.TimeModified;
                case FileDateType.Newest:
                    return (TimeCreated > TimeModified) ? TimeCreated : TimeModified;
                default:
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Compares name, short name, size, and the created and modified times with case-sensitive
        /// equality; attributes, hashes and the access time are not compared.
        /// </summary>
        internal bool IsSameAs(FileInfo that)
        {
            return
                   Name.Equals(that.Name)
                && ShortName.Equals(that.ShortName)
                && Size == that.Size
                && TimeCreated.Equals(that.TimeCreated)
                && TimeModified.Equals(that.TimeModified);
        }

        /// <summary>
        /// Produces text such as { "a.txt" (A~1.TXT) Size=10 Attr=Archive }, putting an existing
        /// file's name in quotes and a missing file's name in square brackets. Error, reparse tag
        /// and blob id appear only when they are non-zero.
        /// </summary>
        public override string ToString()
        {
            string s = "{ ";
            s += (Exists ? "\"" : "[") + Name + (Exists ? "\"" : "]");
            if (!string.IsNullOrEmpty(ShortName))
            {
                s += " (" + ShortName + ")";
            }
            s += " Size=" + Size;
            s += " Attr=" + Attributes;
            if (Error != 0)
            {
                s += " Error=" + Error;
            }
            if (ReparseTag != 0)
            {
                s += " Reparse=" + ReparseTag;
            }
            if (ContentsID != 0)
            {
                s += " Blob=" + ContentsID.ToString();
            }
            s += " }";
            return s;
        }
    }
}
