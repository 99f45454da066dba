using System.Collections.Generic;
using System.Data;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

using TC = Alvovio.Diag.Framework.TranslationContext;

namespace Alvovio.Help.DataCollector.FileSys
{
  /// <summary>
  /// Lookups of collected files; the rows are read by the IFileInfo the platform registers.
  /// </summary>
  public class FileUtils
  {
    /// <summary>
    /// PermissionsOwner.ItemType of a file (SecurityDescriptor.Kind.File).
    /// </summary>
    const int PermOwnerFileType = 1;

    /// <summary>
    /// Columns in the order the IFileInfo row constructors read them.
    /// </summary>
    internal static Field[] fileColumns = {
          FsFiles.UID,
          FsFiles.ParentDirectory_LTH,
          FsFiles.Wow64ParentDirectory_LTH,
          FsFiles.Filename_LTH,
          FsFiles.ShortName_LTH,
          FsFiles.TimeCreated_LTH,
          FsFiles.TimeAccessed_LTH,
          FsFiles.TimeModified_LTH,
          FsFiles.Attributes_LTH,
          FsFiles.ReparseTag_LTH,
          FsFiles.Exists_LTHD,
          FsFiles.Error_LTHD,
          FsFiles.Size_LTH,
          FsFiles.Contents_LTH,
          FsFiles.ContentsPart_LTHD,
          FsFiles.MD5_LTH,
          FsFiles.SHA1_LTH,
          FsFiles.IsProtected_LTH,
          FsFiles.ExecutableFileType_LTHD,
          FsFiles.ContentsHtml,
          FsFiles.FormatTypeI,
          FsFiles.SHA256_LTH,
          FsFiles.SigStatusI,
          FsFiles.SigStatus_LTH,
    };

    /// <summary>
    /// Columns added for Linux
    /// </summary>
    internal static Field[] fileColumnsLinux = {
          FsFiles.BlockAllocated_LTH,
          FsFiles.BlockSize_LTH,
          FsFiles.DeviceId_LTH,
          FsFiles.DeviceType_LTH,
          FsFiles.FileAccessPermission_LTH,
          FsFiles.FileSpecialAttributes_LTH,
          FsFiles.FileType_LTH,
          FsFiles.Inode_LTH,
          FsFiles.LinkCount_LTH,
          FsFiles.OwnerGroupId_LTH,
          FsFiles.OwnerUserId_LTH,
    };

    /// <summary>
    /// True when the session's data was collected on Linux.
    /// </summary>
    public static bool IsLinuxFileSystem
    {
      get { return UserSdb.Current.Sdb.Settings.PlatformId == PlatformId.Unix; }
    }

    public static bool IsPresent(IFsObject fsObject)
    {
      return fsObject != null && fsObject.Exists;
    }

    public static IFileInfo Lookup(Db db, long uid)
    {
      foreach (var file in Lookup(db, new SqlWhere().And(FsFiles.UID, SqlWhere.Operator.EqualTo, uid), null))
        return file;
      return null;
    }

    public static IFileInfo LookupByName(Db db, IDirectoryInfo dir, string name, SystemView view)
    {
      var where = new SqlWhere().And(ParentColumn(view), SqlWhere.Operator.EqualTo, dir.UID);
      where.And(FsFiles.Filename_LTH, SqlWhere.Operator.Likes, name);
      foreach (var file in Lookup(db, where, dir))
        return file;
      return null;
    }

    public static ICollection<IFileInfo> LookupAllInDirectory(Db db, IDirectoryInfo dir, SystemView view)
    {
      return Lookup(db, new SqlWhere().And(ParentColumn(view), SqlWhere.Operator.EqualTo, dir.UID), dir);
    }

    public static ICollection<IFileInfo> LookupWithConditions(Db db, SqlWhere clause)
    {
      return Lookup(db, clause, null);
    }

    /// <summary>
    /// Collects the file at filePath through the platform's IFileInfoCollector and reads it back.
    /// </summary>
    public static IFileInfo CollectValue(Db db, string filePath, SystemView view)
    {
      return Lookup(db, SdFactory.CreateArgs<IFileInfoCollector>(TC.Normal, db).CollectFileInfo(filePath, view));
    }

    /// <summary>
    /// The files whose UID the field key of another table holds.
    /// </summary>
    public static ICollection<IFileInfo> LookupReferenced(Db db, Field key, SqlWhere where = null)
    {
      var clause = new SqlWhere().And(FsFiles.UID, SqlWhere.Operator.In, "SELECT " + key.DottedName + " FROM " + key.TableName);
      if (where != null)
        clause.And(where);
      return Lookup(db, clause, null);
    }

    public static ICollection<IFileInfo> LookupAllWithPermissions(Db db)
    {
      return Lookup(db, new SqlWhere().And(FsFiles.UID, SqlWhere.Operator.In,
        "SELECT " + PermissionsOwner.ItemUID_LTH.DottedName + " FROM " + PermissionsOwner.ItemUID_LTH.TableName + " WHERE "
        + PermissionsOwner.ItemType_LTHD.DottedName + "=" + PermOwnerFileType), null);
    }

    public static ICollection<IFileInfo> LookupAllWithContentsInArchive(Db db)
    {
      var files = new List<IFileInfo>();
      foreach (var pair in LookupAllMappingsWithContentsInArchive(db))
        files.Add(pair.Key);
      return files;
    }

    /// <summary>
    /// Each file whose contents are in the archive, with its path there (FsFile7zMap).
    /// </summary>
    public static ICollection<KeyValuePair<IFileInfo, string>> LookupAllMappingsWithContentsInArchive(Db db)
    {
      var paths = new Dictionary<long, string>();
      var sql = new Sql<FsFile7zMap>(db);
      sql.AddField(FsFile7zMap.FileUID_LTH);
      sql.AddField(FsFile7zMap.PathIn7z_LTH);
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
        paths[SdConvert.ChangeType<long>(row[0])] = row[1] as string;
      var files = new List<KeyValuePair<IFileInfo, string>>();
      foreach (var file in Lookup(db, new SqlWhere().And(FsFiles.UID, SqlWhere.Operator.In,
        "SELECT " + FsFile7zMap.FileUID_LTH.DottedName + " FROM " + FsFile7zMap.FileUID_LTH.TableName), null))
        files.Add(new KeyValuePair<IFileInfo, string>(file, paths[file.UID]));
      return files;
    }

    static Field ParentColumn(SystemView view)
    {
      return view == SystemView.Wow64 ? FsFiles.Wow64ParentDirectory_LTH : FsFiles.ParentDirectory_LTH;
    }

    static List<IFileInfo> Lookup(Db db, SqlWhere clause, IDirectoryInfo parent)
    {
      var sql = new Sql<FsFiles>(db);
      sql.AddFields(fileColumns);
      if (IsLinuxFileSystem)
        sql.AddFields(fileColumnsLinux);
      sql.Where = clause;

      var files = new List<IFileInfo>();
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
        files.Add(SdFactory.CreateArgs<IFileInfo>(TC.Sdb, db, row, parent));
      return files;
    }
  }
}
