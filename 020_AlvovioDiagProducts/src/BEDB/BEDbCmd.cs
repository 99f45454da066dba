using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products.BEDB
{
    /// <summary>
    /// Concrete commands are given both the diag Db and an open BEDB_Common, so they can read BEDB
    /// rows and write the results into diag tables.
    /// </summary>
    public abstract class BEDbCmd : Alvovio.Diag.Framework.ScriptCmd
    {
        // Run should create Diag Tables for WinSem and ModelData from database and pass to RunWith
        public abstract void Run(Db db, BEDB_Common BEDatbase);
    }
}
