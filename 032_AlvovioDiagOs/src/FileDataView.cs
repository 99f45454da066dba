/*
 * Holds a file's version-resource strings, keyed by the file's UID. An instance can be built in
 * three ways: from Win32 version info read from the file, from a DataRow, or empty. Instances are
 * written to and read back from the FsFileVersion table. The columns array and the DataRow
 * constructor share one column order. A UID of 0 marks a version that was not collected, as with
 * None and the tester subclass.
 */
using System;
using System.Data;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

using Alvovio.Diag.Tables;

using FileSystemApi = Alvovio.Diag.Framework.WinApi.FileSystem;

namespace Alvovio.Diag.Os
{
public class FileVersion : Alvovio.Help.DC.IFileVersion
	{

	// all fields are nullable
	public static FileVersion None = new FileVersion();

	/// <summary>
	/// This leaves FileUID at 0 and every string null, so Collected reads false.
	/// </summary>
	internal FileVersion()
		{
		FileUID = 0;
		}

	FileVersion( FileSystemApi.VersionInfo info, long uid )
		{
		FileUID = uid;
		Version = info.FileVersion;
		FileDescription = info.FileDescription;
		Comments = info.Comments;
		CompanyName = info.CompanyName;
		ProductName = info.ProductName;
		ProductVersion = info.ProductVersion;
		}

	/// <summary>
	/// Reads seven consecutive columns starting at offset, in the same order as columns. For
	/// example, offset 3 takes the UID from row[3] and ProductVersion from row[9]. A DBNull string
	/// column becomes an empty string.
	/// </summary>
	public FileVersion( DataRow row, int offset = 0 )
		{
		FileUID = SdConvert.ChangeType<long>(row[offset + 0]);
		Version = row[offset + 1].ToString();
		FileDescription = row[offset + 2].ToString();
		Comments = row[offset + 3].ToString();
		CompanyName = row[offset + 4].ToString();
		ProductName = row[offset + 5].ToString();
		ProductVersion = row[offset + 6].ToString();
		}

	internal static FileVersion GetFileVersion( string path, long uid )
		{
		// The Win64 check is passed as the API's flag. When no version info comes back, the result
		// is null rather than None.
		var vinfo =
		    FileSystemApi.GetVersionInfo( 
				path, App.Current.Architecture == SdOs.OsArchitecture.Win64 );

		if (vinfo != null)
			return new FileVersion( vinfo, uid );

		return null;
		}

	public long FileUID { get; private set; }
	public string Version { get; private set; }
	public string FileDescription { get; private set; }
	public string Comments { get; private set; }
	public string CompanyName { get; protected set; }
	public string ProductName { get; protected set; }
	public string ProductVersion { get; protected set; }

	/// <summary>
	/// UID 0 serves as the "not collected" marker.
	/// </summary>
	public bool Collected
		{
		get { return FileUID != 0; }
		}

	internal void Store( Db db )
		{
		var sql = new Sql<FsFileVersion>( db );

		sql.AddField( FsFileVersion.FileUIDFK, FileUID );
		sql.AddField( FsFileVersion.FileVersion_LTH, Version );
		sql.AddField( FsFileVersion.FileDescription_LTH, FileDescription );
		sql.AddField( FsFileVersion.Comments_LTH, Comments );
		sql.AddField( FsFileVersion.CompanyName_LTH, CompanyName );
		sql.AddField( FsFileVersion.ProductName_LTH, ProductName );
		sql.AddField( FsFileVersion.ProductVersion_LTH, ProductVersion );
		sql.Insert();
		}

	/// <summary>
	/// This order must match the index offsets in the DataRow constructor.
	/// </summary>
	internal static Field[] columns =
		    { FsFileVersion.FileUIDFK,
		      FsFileVersion.FileVersion_LTH, FsFileVersion.FileDescription_LTH,
		      FsFileVersion.Comments_LTH, FsFileVersion.CompanyName_LTH, FsFileVersion.ProductName_LTH,
		      FsFileVersion.ProductVersion_LTH };

	/// <summary>
	/// Only the first matching row is used; when no row matches, the result is null.
	/// </summary>
	public static FileVersion Lookup( Db db, long uid )
		{
		var sql = new Sql<FsFileVersion>( db );

		sql.AddFields( columns );
		sql.Where.And<long>( FsFileVersion.FileUIDFK, SqlWhere.Operator.Equal, uid );
		foreach (DataRow row in sql.ExecuteRows().Rows)
			{
			return new FileVersion(row);
			}

		return null;
		}

	/// <summary>
	/// Checks the column at offset, normally the UID column, for an empty text value such as
	/// DBNull.
	/// </summary>
	internal static bool IsPresentInRow( DataRow row, int offset )
		{
		return !String.IsNullOrEmpty( row[offset].ToString() );
		}
	}

/// <summary>
/// This class allows users (primarily in the Collection Utility) to create a FileVersion object based on arbitrary values.
/// </summary>
internal class FileVersionTester : FileVersion
	{
	/// <summary>
	/// FileUID stays 0 here, so Collected is false and the other strings stay null.
	/// </summary>
	internal FileVersionTester( string company, string product, string version )
		{
		CompanyName = company;
		ProductName = product;
		ProductVersion = version;
		}
	}
}
