/*
 * Base class for removing file system objects from the database. A subclass sets IFsObject, runs
 * Permissions and its own delete steps, and passes each step's result to SetNoErrors. NoErrors
 * starts true and can only go from true to false, so one failed step marks the whole delete as
 * failed.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using TC = Alvovio.Diag.Framework.TranslationContext;
using Alvovio.Help.DC;


namespace Alvovio.Help.DataCollector.FileSys
{
  /**
   * Base class used for deleting file system objects, removes permissions ACL and Owner
   */
  public abstract class FsObjectDelete<T> where T : IFsObject
  {
    protected Db    Db        { get; private set; }
    protected T     IFsObject { get; set; }
    protected bool  NoErrors  { get; private set; }

    protected FsObjectDelete(Db db) { Db = db; NoErrors = true; }

    protected void Permissions()
    {
      var fs = IFsObject;
      // Objects without HasPermissions skip both deletes, so their ACL and owner rows are never
      // touched.
      if (!fs.HasPermissions)
        return;

      // permissionsAcl cache
      var sqlPermAcl = new Sql<PermissionsAcl> ( Db);
      SetNoErrors( sqlPermAcl.TryDelete( 
       new SqlWhere().And( PermissionsAcl.ItemUID_LTH, SqlWhere.Operator.EqualTo, IFsObject.UID)));

      //public permissions owner for the audit collector
      var sqlPermOwner = new Sql<PermissionsOwner> ( Db);
      SetNoErrors( sqlPermOwner.TryDelete( 
        new SqlWhere().And( PermissionsOwner.ItemUID_LTH, SqlWhere.Operator.EqualTo, IFsObject.UID)));
    }

    protected void SetNoErrors( bool isOk) { if (!isOk) NoErrors = false; }
  }
}
