using System;
using System.IO;
using System.Text;

using Alvovio.Diag.Framework;
using DataRow = System.Data.DataRow;

using Alvovio.Help.DC;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Mono.Unix;
using Alvovio.Diag;
using Mono.Unix.Native;
using Mono.Posix;

namespace Alvovio.Help.DC.LinuxFileSystem
    {
    /// <summary>
    /// A file system File object
    /// </summary>
    public class UnixFileInfoSd : UnixFs, IFileInfo
        {
        /// <summary>
        /// The nested archive path for the file - null if it's not collected in an archive
        /// </summary>
        string _path_in_archive;

        /// <summary>
        /// An indication of whether the path_in_archive has been requested - for performance reasons, 
        /// this query is only run on demand
        /// </summary>
        bool _path_in_archive_set;

        /// <summary>
        /// Contain the text extracted from the file if it has been collected.  Allows for "lazy" retrieval.
        /// </summary>
        string _collected_text;

        /// <summary>
        /// Default constructor
        /// </summary>
        public UnixFileInfoSd ()
            {
            AreContentsCollected = false;
            AreContentsCollectedInArchive = false;
            AreContentsCollectedInDatabase = false;
            CollectedText = String.Empty;
            ContentsHtmlID = long.MinValue;
            ContentsID = long.MinValue;
            ContentsPart = ContentPart.None;
            ExeFileType = ExecutableFileType.None;
            Extension = String.Empty;
            Format = FormatType.Unknown;
            IsHtmlContentCollectedInDatabase = false;
            IsProtected = false;
            MD5 = String.Empty;
            SHA1 = String.Empty;
            SHA256 = String.Empty;
            SigStatus = SigStatusType.Unknown;
            Size = 0;
            Version = null;
            HasPermissions = false;
            }

        /// <summary>
        /// Create a File object from a database row
        /// </summary>
        /// <param name="db">The SD database</param>
        /// <param name="row">A database row</param>
        public UnixFileInfoSd ( Db db, DataRow row, IDirectoryInfo parent = null ) : base ( db, row, parent )
            {
            var i = 0;
            // Columns 12 onward hold the file-specific fields; columns before 12 are read by the
            // base row constructor. Column 23 is never read here.
            Size = (ulong)SdConvert.ChangeType<long> ( row[12 + i], 0 );
            ContentsID = SdConvert.ChangeType<long> ( row[13 + i], 0 );
            ContentsPart = ( ContentPart )SdConvert.ChangeType<int> ( row[14 + i], 0 );
            MD5 = row[15 + i].ToString ();
            SHA1 = row[16 + i].ToString ();
            IsProtected = SdConvert.ChangeType<bool> ( row[17 + i], false );
            ExeFileType = (ExecutableFileType)SdConvert.ChangeType<int> ( row[18 + i], 0 );
            ContentsHtmlID = SdConvert.ChangeType<long> ( row[19 + i], 0 );
            Format = (FormatType)SdConvert.ChangeType<int> ( row[20 + i], 0 );
            SHA256 = row[21 + i].ToString ();
            // A direct cast with no default, so this column must hold a boxed SigStatusType or its
            // underlying value; a DBNull here throws instead of falling back.
            SigStatus = (SigStatusType)row[22 + i];
            BlocksAllocate = SdConvert.ChangeType<long>  ( row[24 + i], 0);
            BlockSize = SdConvert.ChangeType<long>  ( row[25 + i], 0);
            DeviceId = SdConvert.ChangeType<long>  ( row[26 + i], 0);
            DeviceType = SdConvert.ChangeType<long>  ( row[27 + i], 0);
            FileAccessPermission = SdConvert.ChangeType<UnixFileAccessPermissions>( row[28 + i], UnixFileAccessPermissions.None );
            // The string form of an enum value is never null or empty (None gives "None"), so this
            // sets the flag for every row that reaches it.
            if ( !string.IsNullOrEmpty(FileAccessPermission.ToString ()))
                {
                m_HasPermission = true;
                }
            FileSpecialAttributes = SdConvert.ChangeType<UnixFileSpecialAttributes>( row[29 + i], UnixFileSpecialAttributes.None );
            FileType = SdConvert.ChangeType<UnixFileTypes>( row[30 + i], UnixFileTypes.None );
            // Inode is narrowed to int here and again in Store, so inode numbers above
            // Int32.MaxValue come out wrapped.
            Inode = SdConvert.ChangeType<int>( row[31 + i], 0 );
            LinkCount = (uint)SdConvert.ChangeType<int>( row[32 + i], 0 );
            OwnerGroupId = SdConvert.ChangeType<int>( row[33 + i], 0 );
            OwnerUserId = SdConvert.ChangeType<int>( row[34 + i], 0 );
            }

        /// <summary>
        /// Create a File object from a native file
        /// </summary>
        /// <param name="path">The native file path</param>
        /// <param name="uid">The uid to use for this file</param>
        /// <param name="parent_uid">The uid of the files parent</param>
        public UnixFileInfoSd ( string path, long uid, long parent_uid ) : base ( new UnixFileInfo ( path ) )
            {
            m_UID = uid;
            m_ParentUID = parent_uid;
            // The UnixFileInfo wrapper is built in the base call, so m_Fso is already populated
            // and Length reflects a fresh stat of the path.
            Size = (ulong)m_Fso.Length;

            // Any execute bit marks the file as Linux executable.
            if ( ( m_Fso.FileAccessPermissions & ( FileAccessPermissions.GroupExecute | 
                 FileAccessPermissions.OtherExecute |
                 FileAccessPermissions.UserExecute ) ) != 0 )
                {
                ExeFileType = ExecutableFileType.Linux;
                }

            m_Exist = true;
            }

        /// <summary>
        /// Create a File object from a native file
        /// </summary>
        /// <param name="path">The native file path</param>
        /// <param name="uid">The uid to use for this file</param>
        /// <param name="parent_uid">The uid of the files parent</param>
        public UnixFileInfoSd ( string path, long uid, long parent_uid, Int64 errorCode )
            {
            m_UID = uid;
            m_ParentUID = parent_uid;
            m_Error = errorCode;
            m_Name = UnixPath.GetFileName ( path );
            m_NativePath = path;
            m_Exist = false;
            }

        /// <summary>
        /// Save an HTML translation
        /// </summary>
        /// <param name="db">The SD database</param>
        /// <param name="htmlStream">An HTML stream</param>
        public void AddHtml ( Db db, Stream htmlStream, Blob.EncodingType streamEncoding )
            {
            // The HTML is stored against ContentsID, so ContentsID must already point at the
            // original blob. The transform lookup is keyed on that ID and the MimeText type.
            byte[] html = ReadStream ( htmlStream );
            ContentsHtmlID = AddTextFileTransform ( 
                _db: db,
                blob_id: ContentsID,
                type: TextFileTransform.Transform.MimeText,
                new_data: html,
                encoding: streamEncoding
                );
            // The Html flag is OR-ed into Format so earlier format bits are kept. UpdateHtml then
            // writes both the format and the new HTML blob ID back to the row.
            Format |= FormatType.Html;
            UpdateHtml ( db );
            }

        /// <summary>
        /// Read all the data from a stream into an array of bytes
        /// </summary>
        /// <param name="stream">Any <see cref="Stream"/></param>
        /// <returns>An array of bytes containing the stream content</returns>
        private byte[] ReadStream ( Stream stream )
            {
            // The initial buffer size comes from stream.Length, so the stream must be seekable or
            // Length throws. A zero-length stream gives an empty buffer, Read returns 0 at once,
            // and an empty array is returned.
            var buffer = new byte[stream.Length];
            int count = 0;
            int read;
            while ( ( read = stream.Read ( buffer, count, buffer.Length - count ) ) > 0 )
                {
                count += read;
                // When the buffer fills, one extra byte is probed to tell a true end from a stream
                // that grew past its reported Length. On growth the buffer doubles, for example
                // from 4 to 8 bytes with the probed byte at index 4.
                if ( count == buffer.Length )
                    {
                    int next = stream.ReadByte ();
                    if ( next == -1 )
                        {
                        // The buffer is exactly full here, so it is returned without copying.
                        return buffer;
                        }
                    else
                        {
                        var longerBuffer = new byte[buffer.Length * 2];
                        Array.Copy ( buffer, longerBuffer, buffer.Length );
                        longerBuffer[count] = (byte)next;
                        buffer = longerBuffer;
                        count++;
                        }
                    }
                }
            // The result is trimmed to the bytes actually read, because a doubled buffer or a
            // short stream leaves unused tail space.
            var result = new byte[count];
            Array.Copy ( buffer, result, count );
            return result;
            }
        /// <summary>
        /// Update the database with an HTML file representation
        /// </summary>
        /// <param name="db">The SD database</param>
        private void UpdateHtml ( Db db )
            {
            var sql = new Sql<FsFiles> ( db );
            sql.AddField ( FsFiles.FormatTypeI, (int)Format );
            sql.AddField ( FsFiles.ContentsHtml, ContentsHtmlID );
            sql.Where.And ( FsFiles.UID, SqlWhere.Operator.Equal, UID );
            sql.Update ();
            }

        /// <summary>
        /// Add a new text transformation of a blob
        /// </summary>
        /// <param name="_db">The database to add to</param>
        /// <param name="blob_id">The ID of the original blob</param>
        /// <param name="type">The type of transformed blob</param>
        /// <param name="new_data">The bytes of the transformed blob</param>
        /// <param name="encoding">null to use the default encoding, otherwise the encoding to use for database storing</param>
        /// <returns>The ID of the blob holding the transformed data</returns>
        private long AddTextFileTransform ( Db _db, long blob_id, TextFileTransform.Transform type, byte[] new_data, Blob.EncodingType? encoding = null )
            {
            // There is at most one transform record per original blob and type. A repeat call
            // overwrites the existing transformed blob in place and keeps its ID, rather than
            // inserting a duplicate.
            var record = TextFileTransform.Lookup ( _db, blob_id, type );
            // create a new record
            if ( record == null )
                {
                long xform_blob_id = !encoding.HasValue ?
                    Blob.InsertBlob ( _db, new_data ) : Blob.InsertBlob ( _db, new_data, encoding.Value );
                record = new TextFileTransform {
                    OriginalBlobId = blob_id,
                    Type = type,
                    TransformedBlobId = xform_blob_id
                };
                record.Write ( _db );
                return xform_blob_id;
                }
            else // UPDATE
                {
                if ( !encoding.HasValue )
                    {
                    Blob.UpdateBlob ( _db, record.TransformedBlobId, new_data );
                    }
                else
                    {
                    Blob.UpdateBlob ( _db, record.TransformedBlobId, new_data, encoding.Value );
                    }
                return record.TransformedBlobId;
                }
            }
        #region IFileObject Members

        /// <summary>
        /// Returns true if any contents have been collected for this file
        /// </summary>
        public bool AreContentsCollected
            {
            get
                {
                // A file that was never read (the error constructor) reports no contents, even if
                // an archive map entry exists for its UID.
                if ( !Exists )
                    return false;

                return AreContentsCollectedInDatabase || AreContentsCollectedInArchive;
                }
            set
                {
                }
            }

        /// <summary>
        /// Returns true if collected contents can be found in a nested archive - access from GetPathInArchive method
        /// </summary>
        public bool AreContentsCollectedInArchive
            {
            get
                {
                // Each call goes through GetPathInArchive. The first call may query the database,
                // and later calls use the cached value.
                var pathInArchive = GetPathInArchive ();
                return !String.IsNullOrEmpty ( pathInArchive );
                }
            set
                {
                }
            }

        /// <summary>
        /// Returns true if any collected contents are in the SD database
        /// </summary>
        public bool AreContentsCollectedInDatabase
            {
            get
                {
                // only if the file was collected successfully
                return Exists && Error == 0
                   && ContentsID > 0;
                }
            set
                {
                }
            }

        /// <summary>
        /// Gets the text for this file (if any) from a nested archive or the SD database.
        /// </summary>
        public string CollectedText
            {
            get
                {
                // Only a null is treated as "not yet loaded". A failed or empty lookup leaves the
                // field null, so the next get tries again.
                if ( _collected_text == null )
                    {
                    try
                        {
                        if ( AreContentsCollectedInArchive )
                            {
                            string nested_path = GetPathInArchive ();
                            IArchive archive = SdFactory.CreateArgs<IArchive> ( TranslationContext.MultiThreaded, UnixPath.Combine ( BrileRoProperties.Current.PrivateTempDir.Path, "Files.7z" ) );

                            string tempPath;
                            int idx = 0;
                            // Numbered names are probed until an unused one is found, so that a
                            // leftover temp file from an earlier extraction is never overwritten.
                            // The first candidate is __temp1.txt.
                            do
                                {
                                tempPath = UnixPath.Combine ( BrileRoProperties.Current.PrivateTempDir.Path, "__temp" + ( ++idx ) + ".txt" );
                                }
                            while ( File.Exists ( tempPath ) );

                            if ( archive.ExtractFile ( nested_path, tempPath ) )
                                {
                                _collected_text = ReadTextFromFile ( tempPath );
                                // The temp file is deleted only after a successful extraction and
                                // read. If ReadTextFromFile throws, the catch below runs and the
                                // file stays on disk.
                                File.Delete ( tempPath );
                                }

                            }
                        else if ( AreContentsCollectedInDatabase )
                            {
                            Blob blob = null;
                            DoDb ( new Action<Db> ( ( db ) =>
                                {
                                blob = Blob.GetBlob ( db, ContentsID );
                                } ) );
                            // If DoDb finds no blob, this line dereferences null. The outer catch
                            // then turns that into a null result.
                            if ( blob.Encoding != Blob.EncodingType.None )
                                {
                                _collected_text = blob.ToString ();
                                }
                            }
                        }
                    catch ( Exception )
                        {
                        _collected_text = null;
                        }
                    }
                return _collected_text;
                }
            set
                {
                }
            }

        /// <summary>
        /// Extracts text from a file using appropriate encoding
        /// </summary>
        /// <param name="file_path">Path to the file containing text</param>
        /// <returns>The text or null if error</returns>
        private string ReadTextFromFile ( string file_path )
            {
            var bytes = File.ReadAllBytes ( file_path );
            if ( bytes == null )
                return null;
            // An empty file yields an empty string rather than null, so callers can tell
            // "collected but empty" apart from an unknown encoding.
            if ( bytes.LongLength == 0 )
                return "";
            switch ( Blob.DetectEncoding ( bytes ) )
                {
                case Blob.EncodingType.ANSI:
                case Blob.EncodingType.ASCII: // Not technically ANSI - could have high order chars outside of range, but generally good enough
                case Blob.EncodingType.CodePage:
                    return Encoding.Default.GetString ( bytes );
                case Blob.EncodingType.UTF8:
                    return Encoding.UTF8.GetString ( bytes );
                case Blob.EncodingType.UTF16:
                    return Encoding.Unicode.GetString ( bytes );
                default:
                    return null;
                }
            }

        /// <summary>
        /// The UID of the html representation in the SD Database
        /// </summary>
        public long ContentsHtmlID { get; set; }

        /// <summary>
        /// The ID of the content record in the SD Database
        /// </summary>
        public long ContentsID { get; set; }

        /// <summary>
        /// The contents of the part
        /// </summary>
        public ContentPart ContentsPart { get; set; }

        /// <summary>
        /// The exe file type
        /// </summary>
        public ExecutableFileType ExeFileType { get; set; }

        /// <summary>
        /// The file extension (overridden for Files because there's no "Name" attribute - instead it's expected to be found by Name.ext)
        /// </summary>
        public new string Extension
            {
            get
                {
                // The text after the first dot is returned, so "a.tar.gz" gives "tar.gz". A
                // leading dot (index 0), as in ".bashrc", gives an empty extension.
                if ( m_Name.IndexOf ( '.' ) > 0 )
                    return m_Name.Substring ( Name.IndexOf ( '.' ) + 1 );
                else
                    return "";
                }
            set
                {
                }
            }

        public FormatType Format { get; set; }

        /// <summary>
        /// Returns the date that this object was operated on
        /// </summary>
        /// <param name="which">Which date to return.  The more recent of Created or Modified returned in the Latest case.</param>
        /// <returns>The requested date</returns>
        public DateTime GetDate ( FileDateType which )
            {
            switch ( which )
                {
                case FileDateType.Latest:
                    // Latest returns the later of the two times; on a tie, TimeModified is
                    // returned.
                    if ( TimeCreated > TimeModified )
                        return TimeCreated;
                    return TimeModified;
                case FileDateType.LastAccessed:
                    return TimeAccessed;
                case FileDateType.LastModified:
                    return TimeModified;
                case FileDateType.Creation:
                    return TimeCreated;
                case FileDateType.Unknown:
                default:
                    return DateTime.MinValue;
                }
            }

        /// <summary>
        /// If one or more nested contents exists, method returns the complete nested path of 7Zip archives to find target contents
        /// </summary>
        /// <returns>The path or null if there's no nested archives holding the object's contents</returns>
        public string GetPathInArchive ()
            {
            // A cached result, including a cached null, is returned without querying the database.
            // SetPathInArchive also fills this cache.
            if ( _path_in_archive_set )
                return _path_in_archive;
            // UID 0 marks a file with no stored row, so the query is skipped. Nothing is cached in
            // that case.
            if ( UID == 0 )
                return null;

            string retval = null;
            DoDb ( new Action<Db> ( ( db ) =>
                {
                try
                    {
                    var sql = new Sql<FsFile7zMap> ( db );
                    sql.AddField ( FsFile7zMap.PathIn7z_LTH );
                    sql.Where.And ( FsFile7zMap.FileUID_LTH, SqlWhere.Operator.Equal, UID );
                    retval = _path_in_archive = sql.ExecuteScalar<string> ();
                    _path_in_archive_set = true;
                    }
                catch ( DbException )
                    {
                    retval = null;
                    }
                } ) );
            return retval;
            }

        /// <summary>
        /// Performs an action within an SD database.
        /// </summary>
        /// <remarks>
        /// If no open SD database is held by this object, an SD database is opened, the action is performed, and then the database is closed once finished.
        /// Otherwise the held SD database is used.
        /// </remarks>
        /// <param name="action">The action to perform within an open database</param>
        private void DoDb ( Action<Db> action )
            {
            // A temporary database is opened and disposed for each call when no usable one is
            // held. Repeated lazy getters therefore each open their own connection.
            if ( m_Db == null || m_Db.IsDisposed )
                {
                using ( var testdb = UserSdb.Current.OpenDb () )
                    {
                    action ( testdb );
                    }
                }
            else
                action ( m_Db );
            }

        /// <summary>
        /// Returns true if an HTML representation of the contents is in the SD database
        /// </summary>
        public bool IsHtmlContentCollectedInDatabase { get; set; }

        /// <summary>
        /// Returns true if the file is known to be protected
        /// </summary>
        public bool IsProtected { get; set; }

        /// <summary>
        /// File MD5 hash
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// File SHA1 hash
        /// </summary>
        public string SHA1 { get; set; }

        /// <summary>
        /// File SHA256 hash
        /// </summary>
        public string SHA256 { get; set; }

        /// <summary>
        /// Sets the path of nested 7Zip archives that are required to extract _contents_only_ (not ever the file's contents)
        /// The path is relative in that it does not include the "Files.7z" archive name itself.
        /// </summary>
        /// <remarks>
        /// This is not the same as unzipping the contents of an archive and finding a compressed file as an entry in an archive.  This
        /// is meant to support a completely different data storage scheme - the physical containment of copies of this file's contents
        /// enclosed in a series of nested 7Zip archives.
        /// </remarks>
        /// <param name="path"></param>
        public void SetPathInArchive ( string path )
            {
            // An empty string is normalized to null, so null is the only "not in an archive" value
            // seen by callers.
            _path_in_archive = String.IsNullOrEmpty ( path ) ? null : path;
            _path_in_archive_set = true;
            }

        /// <summary>
        /// Trust status for digital signature
        /// </summary>
        public SigStatusType SigStatus { get; set; }

        /// <summary>
        /// The file size
        /// </summary>
        public ulong Size { get; set; }

        /// <summary>
        /// Writes the object to the SD database
        /// </summary>
        /// <param name="db">The SD database</param>
        public void Store ( Db db )
            {
            Sql<FsFiles> sql = new Sql<FsFiles> ( db );
            sql.AddField ( FsFiles.UID, m_UID );
            sql.AddField ( FsFiles.ParentDirectory_LTH, m_ParentUID );
            // -1 is written for the parent-directory column that has no Linux counterpart,
            // alongside an empty short name.
            sql.AddField ( FsFiles.Wow64ParentDirectory_LTH, -1 );
            sql.AddField ( FsFiles.Filename_LTH, m_Name );
            sql.AddField ( FsFiles.Extension_LTH, Extension );
            sql.AddField ( FsFiles.ShortName_LTH, "" );
            sql.AddField ( FsFiles.TimeCreated_LTH, m_TimeCreated );
            sql.AddField ( FsFiles.TimeAccessed_LTH, m_TimeAccessed );
            sql.AddField ( FsFiles.TimeModified_LTH, m_TimeModified );
            sql.AddField ( FsFiles.Size_LTH, (long)Size );
            sql.AddField ( FsFiles.Attributes_LTH, (Int32)Attributes );
            sql.AddField ( FsFiles.ReparseTag_LTH, (Int32)ReparseTag);
            sql.AddField ( FsFiles.Exists_LTHD, Exists );
            sql.AddField ( FsFiles.Error_LTHD, (Int32)Error );
            sql.AddField ( FsFiles.Contents_LTH, ContentsID );
            sql.AddField ( FsFiles.ContentsHtml, ContentsHtmlID );
            sql.AddField ( FsFiles.FormatTypeI, (int)Format );
            sql.AddField ( FsFiles.ContentsPart_LTHD, (int)ContentsPart );
            sql.AddField ( FsFiles.MD5_LTH, MD5 );
            sql.AddField ( FsFiles.SHA1_LTH, SHA1 );
            sql.AddField ( FsFiles.SHA256_LTH, SHA256 );
            sql.AddField ( FsFiles.IsProtected_LTH, IsProtected );
            sql.AddField ( FsFiles.ExecutableFileType_LTHD, (int)ExeFileType );
            sql.AddField ( FsFiles.SigStatusI, (int)SigStatus );
            // SigStatus is stored twice: once as its integer for queries and once as its name for
            // display.
            sql.AddField ( FsFiles.SigStatus_LTH, SigStatus.ToString () );
            sql.AddField ( FsFiles.BlockAllocated_LTH, BlocksAllocate );
            sql.AddField ( FsFiles.BlockSize_LTH, BlockSize );
            sql.AddField ( FsFiles.DeviceId_LTH, DeviceId );
            sql.AddField ( FsFiles.DeviceType_LTH, DeviceType );
            sql.AddField ( FsFiles.FileSpecialAttributes_LTH, (Int32)FileSpecialAttributes);
            sql.AddField ( FsFiles.FileType_LTH, (Int32)FileType);
            sql.AddField ( FsFiles.FileAccessPermission_LTH, (Int32)FileAccessPermission );
            sql.AddField ( FsFiles.Inode_LTH, (Int32)Inode);
            // Store always inserts, never updates, so calling it twice for the same UID attempts a
            // duplicate row.
            sql.AddField ( FsFiles.LinkCount_LTH, (long)LinkCount );
            sql.AddField ( FsFiles.OwnerGroupId_LTH, OwnerGroupId );
            sql.AddField ( FsFiles.OwnerUserId_LTH, OwnerUserId );
            sql.Insert ();
            }

        /// <summary>
        /// Gets or sets the version info of this file
        /// </summary>
        public IFileVersion Version
            {
            get
                {
                // Null means "not looked up". Lookup returns null when there is no row, so a file
                // without version data is queried again on every get.
                if ( m_version == null )
                    {
                    DoDb ( ( db ) =>
                    {
                        m_version = UnixFileVersion.Lookup ( db, UID );
                    } );
                    }
                return m_version;
                }
            set
                {
                m_version = value;
                }
            }
        #endregion

        private IFileVersion m_version;
        }
    }
