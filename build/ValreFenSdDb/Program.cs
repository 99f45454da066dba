using System;
using System.IO;
using Alvovio.Diag.Framework;

namespace Alvovio.Build
{
    /// <summary>
    /// Build step: makes the template session database ValreFen.SdDb from the table classes in
    /// ValreFen.dll through the code's own CreateDb. Arguments: the ValreFen.dll path and the
    /// database to write.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            SdMessageBox.IsDisplayedByConsole = true;
            Db.DbFactory = new Alvovio.Help.DbFactory.SQLiteFactory();
            var status = new CreateDb(Path.GetFullPath(args[0]), Path.GetFullPath(args[1])).New();
            Console.WriteLine("{0}: {1}", args[1], status);
            return status == CreateDb.Status.Ok ? 0 : 1;
        }
    }
}
