using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using System;
using System.Linq;
using DataRow = System.Data.DataRow;

namespace Alvovio.Help.DC.LinuxFileSystem
    {
    /// <summary>
    /// Container for metadata stored in the FsFileVersion Table
    /// </summary>
    public class UnixFileVersion : IFileVersion
        {
        /// <summary>
        /// The primary key identifying the file
        /// </summary>
        public long FileUID { get; private set; }

        /// <summary>
        /// Out-of-band version recorded in meta-data of this object, containing version info. (if available)
        /// </summary>
        public string Version { get; private set; }
        /// <summary>
        /// Out-of-band file Description recorded in meta-data of this object, containing version info. (if available)
        /// </summary>
        public string FileDescription { get; private set; }
        /// <summary>
        /// Out-of-band Comments recorded in meta-data of this object, containing version info. (if available)
        /// </summary>
        public string Comments { get; private set; }
        /// <summary>
        /// Out-of-band CompanyName recorded in meta-data of this object, containing version info. (if available)
        /// </summary>
        public string CompanyName { get; protected set; }
        /// <summary>
        /// Out-of-band ProductName recorded in meta-data of this object, containing version info. (if available)
        /// </summary>
        public string ProductName { get; protected set; }
        /// <summary>
        /// Out-of-band ProductVersion recorded in meta-data of this object, containing version info. (if available)
        /// </summary>
        public string ProductVersion { get; protected set; }
        /// <summary>
        /// True if this file version object was collected and stored in the database
        /// </summary>
        public bool Collected { get { return this.FileUID != 0; } }

        /// <summary>
        /// C'tor - creates an empty instance
        /// </summary>
        public UnixFileVersion ()
            {
            }

        /// <summary>
        /// Creates an instance for the given file with "N/A" placeholder values
        /// </summary>
        /// <param name="uid"></param>
        public UnixFileVersion ( long uid )
            {
            // The "N/A" values are real stored text, not empty strings. IsPresentInRow therefore
            // treats such a record as present.
            FileUID = uid;
            Version = "N/A";
            FileDescription = "N/A";
            Comments = "N/A";
            CompanyName = "N/A";
            ProductName = "N/A";
            ProductVersion = "N/A";
            }

        /// <summary>
        /// Indicates no version data
        /// </summary>
        public static UnixFileVersion None = new UnixFileVersion ();

        /// <summary>
        /// Constructor for loading row from SD database FsFileVersion
        /// </summary>
        /// <param name="row">Row from the FsFileVersion table</param>
        /// <param name="offset">Starting point, if there's more than one object stored in parameter</param>
        public UnixFileVersion ( DataRow row, int offset = 0 )
            {
            // Column order must match the order of columns below, because Lookup selects exactly
            // those fields and passes offset 0.
            FileUID = SdConvert.ChangeType<long> ( row[0 + offset], 0 );
            Version = row[1 + offset].ToString ();
            FileDescription = row[2 + offset].ToString ();
            Comments = row[3 + offset].ToString ();
            CompanyName = row[4 + offset].ToString ();
            ProductName = row[5 + offset].ToString ();
            ProductVersion = row[6 + offset].ToString ();
            }

        /// <summary>
        /// The order of this array defines the column positions read by the row constructor.
        /// Reordering it silently shifts every field.
        /// </summary>
        internal static Field[] columns = new Field[] {
            FsFileVersion.FileUIDFK,
            FsFileVersion.FileVersion_LTH,
            FsFileVersion.FileDescription_LTH,
            FsFileVersion.Comments_LTH,
            FsFileVersion.CompanyName_LTH,
            FsFileVersion.ProductName_LTH,
            FsFileVersion.ProductVersion_LTH
        };

        /// <summary>
        /// Writes the object to the database
        /// </summary>
        /// <param name="db">The SD database</param>
        public void Store ( Db db )
            {
            Sql<FsFileVersion> sql = new Sql<FsFileVersion> ( db );
            sql.AddField ( FsFileVersion.FileUIDFK, FileUID );
            sql.AddField ( FsFileVersion.FileVersion_LTH, Version );
            sql.AddField ( FsFileVersion.FileDescription_LTH, FileDescription );
            sql.AddField ( FsFileVersion.Comments_LTH, Comments );
            sql.AddField ( FsFileVersion.CompanyName_LTH, CompanyName );
            sql.AddField ( FsFileVersion.ProductName_LTH, ProductName );
            sql.AddField ( FsFileVersion.ProductVersion_LTH, ProductVersion );
            sql.Insert ();
            }

        /// <summary>
        /// Query the SD database for an in-band version given the UID
        /// </summary>
        ///<param name="uid">Unique ID for the FsFileVersion to retrieve</param>
        ///<returns>The version object or null if not found</returns>
        public static IFileVersion Lookup ( Db db, long uid )
            {
            Sql<FsFileVersion> sql = new Sql<FsFileVersion> ( db );
            sql.AddFields ( columns );
            sql.Where.And ( FsFileVersion.FileUIDFK, SqlWhere.Operator.Equal, uid );
            // Only the first matching row is used; any further rows for the same UID are ignored.
            foreach ( DataRow row in sql.ExecuteRows ().Rows )
                return new UnixFileVersion ( row );
            return null;
            }

        /// <summary>
        /// A local helper method to determine if in-band version information is present - has a version
        /// </summary>
        /// <param name="row"></param>
        /// <param name="offset"></param>
        /// <returns>True if present</returns>
        internal static bool IsPresentInRow ( DataRow row, int offset )
            {
            // Only the column at offset is checked, which is FileUIDFK when the columns array
            // order is used. A DBNull there gives an empty string, which means "not present".
            return !String.IsNullOrEmpty ( row[offset].ToString () );
            }
        }
    }
