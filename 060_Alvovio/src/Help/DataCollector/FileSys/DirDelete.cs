/*
 * Removes a directory's records from the database, deepest first. Each subdirectory goes through a
 * new DirDelete on the same Db, then the directory's files through FileDelete, then its permission
 * rows, and last its stats row and its own row. A failed step clears NoErrors, but the later steps
 * still run. Delete therefore returns false after removing what it could, and it also returns
 * false, after reporting, when an exception is thrown.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using TC = Alvovio.Diag.Framework.TranslationContext;
using Alvovio.Help.DC;


namespace Alvovio.Help.DataCollector.FileSys
{
  public class DirDelete : FsObjectDelete<IDirectoryInfo>
  {
    public DirDelete( Db db) : base( db) {}

    public bool Delete( long uid)
    {
      return Delete(DirUtils.Lookup( Db, uid));
    }

    public bool Delete(IDirectoryInfo dirInfo) {
      IFsObject = dirInfo;
      try
      {
        // A uid with no matching row looks up as null; that counts as nothing left to delete, so
        // the result is true.
        if (IFsObject == null)
          return true;

        SubDirs();
        Files();
        Permissions();
        Dir();

        return NoErrors;
      }
      catch (Exception e) { e.ReportToAlvovio(); return false;}
    }

    void SubDirs()
    {
      foreach (var subdir in IFsObject.GetSubdirs( SystemView.Db))
        SetNoErrors( new DirDelete( Db).Delete( subdir));
    }

    void Files()
    {
      foreach (var file in IFsObject.GetFiles( SystemView.Db))
        SetNoErrors( new FileDelete( Db).Delete( file));
    }

    void Dir()
    {
      // fsdirectory stats
      var sqlDirStats = new Sql<FsDirectoryStatsTbl>( Db);
      SetNoErrors( sqlDirStats.TryDelete(
        new SqlWhere().And( FsDirectoryStatsTbl.DirectoryUID, SqlWhere.Operator.EqualTo, IFsObject.UID)));

      //fsdirectory
      var sql = new Sql<FsDirectories>( Db);
      SetNoErrors( sql.TryDelete(
        new SqlWhere().And( FsDirectories.UID, SqlWhere.Operator.EqualTo, IFsObject.UID)));
    }
  }
}
