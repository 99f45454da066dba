using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Help.DataCollector.FileSys
{
  public partial class DirUtils
  {
    /// <summary>
    /// The subdirectory of parent_dir named name (the view picks the parent column), or null.
    /// </summary>
    public static IDirectoryInfo LookupByName(Db db, IDirectoryInfo parent_dir, string name, SystemView view)
    {
      var where = new SqlWhere();
      where.And(view == SystemView.Wow64 ? FsDirectories.Wow64ParentDirectory_LTH : FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.EqualTo, parent_dir.UID);
      where.And(FsDirectories.Name_LTH, SqlWhere.Operator.Likes, name);
      return LookupSingleItem(db, where, parent_dir);
    }

    public static IDirectoryInfo LookupByPath(Db db, string bare_path, SystemView view)
    {
      return FollowDirChain(db, bare_path, view);
    }
  }
}
