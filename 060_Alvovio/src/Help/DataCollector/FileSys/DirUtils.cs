/*
 * Reads rows of the FsDirectories table into IDirectoryInfo objects and takes paths apart. Each
 * lookup builds a Sql from dirColumns, adds dirColumnsLinux when FileUtils.IsLinuxFileSystem is
 * set, and hands every row to SdFactory. The condition and group lookups then run a second query
 * joined to the permissions owner table and set HasPermissions from the UIDs it returns.
 * FollowDirChain resolves a path by finding a root row whose parent is 0 and walking down one name
 * at a time, using _GetDirectory to split each path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.IO;
using Alvovio.Help.Globals;

using TC = Alvovio.Diag.Framework.TranslationContext;
using Alvovio.Help.DC;


namespace Alvovio.Help.DataCollector.FileSys
{
  public partial class DirUtils
  {
    // item type of directories in the permissions owner table
    const int PermOwnerDirType = 2;

    /// <summary>
    /// The columns every directory query selects; dirColumnsLinux is added after them, so these
    /// come first in the row on both platforms.
    /// </summary>
    internal static Field[] dirColumns = {
          FsDirectories.UID,
          FsDirectories.ParentDirectory_LTH,
          FsDirectories.Wow64ParentDirectory_LTH,
          FsDirectories.Name_LTH,
          FsDirectories.ShortName_LTH,
          FsDirectories.TimeCreated_LTH,
          FsDirectories.TimeAccessed_LTH,
          FsDirectories.TimeModified_LTH,
          FsDirectories.Attributes_LTH,
          FsDirectories.ReparseTag_LTH,
          FsDirectories.Exists_LTHD,
          FsDirectories.Error_LTHD,
          FsDirectories.Path_LTH, 
          FsDirectories.IsComplete_LTHD,
    };

    /// <summary>
    /// Columns added for Linux
    /// </summary>
    internal static Field[] dirColumnsLinux = {
          FsDirectories.BlockAllocated_LTH,
          FsDirectories.BlockSize_LTH,
          FsDirectories.DeviceId_LTH,
          FsDirectories.DeviceType_LTH,
          FsDirectories.FileAccessPermission_LTH,
          FsDirectories.FileSpecialAttributes_LTH,
          FsDirectories.FileType_LTH,
          FsDirectories.Inode_LTH,
          FsDirectories.LinkCount_LTH,
          FsDirectories.OwnerGroupId_LTH,
          FsDirectories.OwnerUserId_LTH,
    };

    /// <summary>
    /// A DBNull value turns into an empty string, so a null column counts as not present, the same
    /// as an empty one.
    /// </summary>
    internal static bool IsPresentInRow(DataRow row, int offset)
    {
      return !String.IsNullOrEmpty( row[offset].ToString());
    }

    /// <summary>
    /// Recursion example on Windows: "C:\a\b" splits into parent "C:\a" and name "b", then "C:\a"
    /// splits into "C:\" and "a", and "C:\" has an empty parent. That root is matched first, and
    /// each name is then looked up under the directory found one level above it.
    /// </summary>
    static IDirectoryInfo FollowDirChain( Db db, string bare_path, SystemView view) // view is kluge
    {
      string parent_path = GetDirectory_NoPrefix( bare_path);
      string          sub_path = GetFilename( bare_path);
      // An empty parent means bare_path is itself a root; on Unix the null that GetParent gives
      // for "/" lands here too. It is matched by path among the rows whose parent is 0.
      if (String.IsNullOrEmpty( parent_path))
      {
        var where = new SqlWhere();
        where.And( FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.EqualTo, 0L);
        where.And( FsDirectories.Path_LTH, SqlWhere.Operator.Likes, bare_path);
        return LookupSingleItem( db, where);
      }
      else
      {
        var  parent_dir = FollowDirChain( db, parent_path, view);
        // If any ancestor is missing, the whole walk returns null.
        if  (parent_dir == null) return null;
        return LookupByName( db, parent_dir, sub_path, view);
      }
    }

    /**
     * Lookup directory by UID
     * @param db - database 
     * @param uid - uid of the object 
     * @return IDirectoryInfo object
    */
    public static IDirectoryInfo Lookup( Db db, long uid, IDirectoryInfo parent = null)
    {
      // parent is handed to the factory along with the row; it is not used in the query.
      return LookupSingleItem(db, new SqlWhere().And(FsDirectories.UID, SqlWhere.Operator.EqualTo, uid), parent);
    }

    /**
     * Lookup directory according to condition
     * @param db - database 
     * @param clause - condition to be satisfied
     * @return IDirectoryInfo object
     */
    public static IDirectoryInfo LookupSingleItem(Db db, SqlWhere clause, IDirectoryInfo parent = null)
    {
      if (db == null)
        throw new ArgumentNullException("db");

      var sql = new Sql<FsDirectories>(db);
      sql.AddFields(dirColumns);
      if (FileUtils.IsLinuxFileSystem)
        sql.AddFields(dirColumnsLinux);
      sql.Where = clause;

      // The first row returned becomes the result; with no rows the method returns null.
      foreach (DataRow row in sql.ExecuteRows(1).Rows)
      {
        return SdFactory.CreateArgs<IDirectoryInfo>(TC.Sdb, db, row, parent, 0);
      }
      return null;
    }

    static bool _IsVolumeRoot(string bare_path)
    {
      // Matches exactly three characters in the form letter, colon, backslash, such as "C:\".
      return bare_path.Length == (0+3) && bare_path[ 2] == '\\' && _HasVolume( bare_path);
    }

    /// <summary>
    /// Looks only at the first two characters, so "d:", "D:\x" and "D:/x" all pass.
    /// </summary>
    static bool _HasVolume(string bare_path)
    {
      if (bare_path.Length < 2) return false;
      if ((bare_path[0] >= 'A' && bare_path[0] <= 'Z') ||
          (bare_path[0] >= 'a' && bare_path[0] <= 'z')) // letter?
      {
        if (bare_path[1] == ':') // volume sep?
        {
          return true; // includes forward slash or not forms
        }
      }
      return false;
    }

    static string _GetDirectory(string bare_path)
    {
      string parent_path = null;

      // A Windows code platform or a session recorded on Windows selects Windows rules. This test
      // comes first, so Windows wins whenever either side reports it.
      if(OsProperties.Current.CodePlatform == PlatformId.Windows ||
         UserSdb.Current.Sdb.Settings.PlatformId == PlatformId.Windows) // windows or feedback from windows
      {
         // Stripping trailing backslashes makes "C:\a\" give the same parent as "C:\a".
         while(bare_path.EndsWith(@"\")) // strip trailing \
         bare_path = bare_path.Substring(0,bare_path.Length-1);

         // Roots give "", which callers read as having no parent.
         if (_IsVolumeRoot(bare_path) || _IsUncRoot(bare_path))
            return "";

         string name = GetFilename(bare_path);
         // Example: for "C:\a\b" the name is "b", so loc is 5; the character at 4 is '\', so loc
         // becomes 4 and the parent is "C:\a". For "C:\a", loc ends at 2 and the parent is "C:".
         int loc = (bare_path.Length - name.Length); // 0 thru string length for volume root
         if (loc > 0 && bare_path[loc-1] == '\\')
         loc = (loc - 1);

         string parent = bare_path.Substring(0, loc);       // extract parent folder path
         // A bare volume such as "C:" gets its backslash back, giving "C:\", the form of a volume
         // root.
         if(parent.Length == 2 && _HasVolume(parent))
                return parent + @"\";

         parent_path = parent;
      }
      else if (OsProperties.Current.CodePlatform == PlatformId.Unix || //
               UserSdb.Current.Sdb.Settings.PlatformId == PlatformId.Unix) // linux or feedback from linux
              {
                // The root has no parent and gives null.
                DirectoryInfo parent_info = Directory.GetParent(bare_path);
                // If neither platform is Windows or Unix, the result stays null.
                if (parent_info != null)
                  parent_path = parent_info.FullName;
              }
      return parent_path;
    }

    public static string GetDirectory_NoPrefix(string bare_path)
    {
      return _GetDirectory(bare_path);
    }

    /**
     * Function acquires filename out of the path
     * @param path - path
     * @return plain filename
     */
    public static string GetFilename(string path)
    {
      string filename = null;

      // Splits on the separator of the running OS. A path with no separator is returned whole, and
      // a trailing separator gives "".
      int loc = path.LastIndexOf(Path.DirectorySeparatorChar);
      filename = (loc < 0) ? path : path.Substring(loc+1);

      return filename;
    }

    static bool _IsUncRoot(string bare_path)
    {
      // "\\host" and "\\host\" count as roots, "\\host\share" does not, and "\\" alone returns
      // true. A path whose third character is '?' is never a root.
      if (bare_path.StartsWith(@"\\")) // unc
      {
        if (bare_path.Length > 2)
        {
          if (bare_path[ 2] != '?')
          {
            int vslash = bare_path.IndexOf('\\',2); // find slash separating host and volume
            // For "\\host\" the slash at index 6 is the last character, so the path is a root; for
            // "\\host\share" the slash at 6 is not last.
            return  (vslash < 0 || vslash == (bare_path.Length-1)); // is this the root (may end in trailing \)
          }
        }
        else return true; // escape
      }

      return false;
    }
    /**
     * Lookup all available roots in DB
     * @param db - database
     * @return Array of IDirectoryInfo objects
     */
    public static ICollection<IDirectoryInfo> LookupAllRoots(Db db)
    {
      // A null db gives an empty collection here, while the other lookups throw.
      if (db == null) return new IDirectoryInfo[]{ };

      var sql = new Sql<FsDirectories>(db);
      sql.AddFields(dirColumns);
      if (FileUtils.IsLinuxFileSystem)
        sql.AddFields(dirColumnsLinux);
      // Roots are the rows whose parent UID is 0.
      sql.Where.And(FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.EqualTo, 0L);

      List<IDirectoryInfo> dirsToReturn = new List<IDirectoryInfo>();

      foreach (DataRow row in sql.ExecuteRows(0).Rows)
      {
        IDirectoryInfo dir = SdFactory.CreateArgs<IDirectoryInfo>(TC.Sdb, db, row, null, 0); // root
        dirsToReturn.Add(dir);
      }
      return dirsToReturn;
    }

    public static string LookupPath(Db db, long uid)
    {
      var sql = new Sql<FsDirectories>(db);
      sql.AddField(FsDirectories.Path_LTH);
      sql.Where.And(FsDirectories.UID, SqlWhere.Operator.EqualTo, uid);

      // Only the Path column is read. If no row matches, the result is null, and a DBNull path
      // gives "".
      foreach (DataRow row in sql.ExecuteRows(1).Rows)
      {
        return row[0].ToString();
      }
      return null;
    }

    /**
     * Function lookups directory structure by condition 
     * @param db - database
     * @param clause - conditions to be satisfied. must be of the following form: item LIKE '%term%'
     * @return Collection of IDirectoryInfo objects
    */
    public static ICollection<IDirectoryInfo> LookupWithConditions(Db db, SqlWhere clause)
    {
      if (db == null)
        throw new ArgumentNullException("db");
      if (clause == null)
        throw new ArgumentNullException("clause");

      var sql = new Sql<FsDirectories>(db);
      sql.AddFields(dirColumns);
      if (FileUtils.IsLinuxFileSystem)
        sql.AddFields(dirColumnsLinux);
      sql.Where = clause;

      var dirs = new List<IDirectoryInfo>();
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
      {
        dirs.Add(SdFactory.CreateArgs<IDirectoryInfo>(TC.Sdb, db, row, null, 0));
      }

      sql = new Sql<FsDirectories>(db);
      // The second query finds which of the matched directories have an owner row of the directory
      // item type.
      sql.Join(SqlInst.JoinType.Left, PermissionsOwner.ItemUID_LTH, FsDirectories.UID);
      sql.AddField(FsDirectories.UID);
      sql.Where.And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.EqualTo, PermOwnerDirType);
      sql.Where.And(clause);

      var uidsWithPerms = new Set<long>();
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
      {
        uidsWithPerms.Add(SdConvert.ChangeType<long>(row[0]));
      }

      foreach (var dir in dirs)
      {
        // If no matched directory has an owner row, HasPermissions is left as the factory set it
        // rather than being set to false.
        if (uidsWithPerms.Count > 0)
          dir.HasPermissions = uidsWithPerms.Contains(dir.UID);
      }

      return dirs;
    }

    /**
     * Function lookups directory structure involving given groups
     * @param db - database
     * @param groups - interesting groups
     * @param clause - conditions to be satisfied. must be of the following form: item LIKE '%term%'
     * @return Collection of IDirectoryInfo objects
     */
    public static ICollection<IDirectoryInfo> LookupDirsInGroups(Db db, List<String> groups, SqlWhere clause)
    {
      if (db == null)
        throw new ArgumentNullException("db");
      if (clause == null)
        throw new ArgumentNullException("clause");
      if (groups == null)
        throw new ArgumentNullException("groups");

      // The group names become one IN list, which both queries use.
      var inString = SqlWhere.InString(groups.ToArray());

      var sql = new Sql<FsDirectories>(db);
      sql.Join(SqlInst.JoinType.Left, SdGroupsTbl.ItemUID_LTH, FsDirectories.UID);
      sql.AddFields(dirColumns);
      // Restricts group rows to the directory section, so group rows of other sections that share
      // a UID do not match.
      sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.EqualTo, (int)SectionId.FileSysDir);
      sql.Where.And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, inString);
      sql.Where.And(clause);


      var dirs = new List<IDirectoryInfo>();
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
      {
        dirs.Add(SdFactory.CreateArgs<IDirectoryInfo>(TC.Sdb, db, row, null, 0));
      }

      sql = new Sql<FsDirectories>(db);
      sql.Join(SqlInst.JoinType.Left, SdGroupsTbl.ItemUID_LTH, FsDirectories.UID);
      sql.Join(SqlInst.JoinType.Left, PermissionsOwner.ItemUID_LTH, FsDirectories.UID);
      sql.AddField(FsDirectories.UID);
      sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.EqualTo, (int)SectionId.FileSysDir);
      sql.Where.And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, inString);
      sql.Where.And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.EqualTo, PermOwnerDirType);
      sql.Where.And(clause);

      var uidsWithPerms = new Set<long>();
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
      {
        uidsWithPerms.Add(SdConvert.ChangeType<long>(row[0]));
      }

      foreach (var dir in dirs)
      {
        if (uidsWithPerms.Count > 0)
          dir.HasPermissions = uidsWithPerms.Contains(dir.UID);
      }
      return dirs;
    }

    public static ICollection<IDirectoryInfo> LookupAllWithPermissions(Db db)
    {
      if (db == null)
        throw new ArgumentNullException("db");

      var sql = new Sql<FsDirectories>(db);
      sql.Join(SqlInst.JoinType.Left, PermissionsOwner.ItemUID_LTH, FsDirectories.UID);
      sql.AddFields(dirColumns);
      if (FileUtils.IsLinuxFileSystem)
        sql.AddFields(dirColumnsLinux);
      // Rows with no owner row have a null ItemType and fail this test, so the left join keeps
      // only directories that have an owner row.
      sql.Where.And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.EqualTo, PermOwnerDirType);

      var dirs = new List<IDirectoryInfo>();
      foreach (DataRow row in sql.ExecuteRows(0).Rows)
      {
        var dir = SdFactory.CreateArgs<IDirectoryInfo>(TC.Sdb, db, row, null, 0);
        // Every row here passed the owner-row filter, so the flag is set without a second query.
        dir.HasPermissions = true;
        dirs.Add(dir);
      }
      return dirs;
    }
  }
}
