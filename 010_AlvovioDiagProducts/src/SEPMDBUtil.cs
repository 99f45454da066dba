using System;
using System.ServiceProcess;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Finds which database the manager uses: the embedded database runs as its own service
    /// (SQLANYs_sem5 from 12.1, ASANYs_sem5 before, the names EPConsoleServices.SybaseForThisSystem
    /// checks). With one of them installed, "EPConsole.DBUsed" is "SQL Anywhere", the value the
    /// embedded-database checks read; else the manager uses its other engine, "Sql Server" (the
    /// name the port check matches).
    /// </summary>
    static class SEPMDBUtil
    {
        internal static readonly string[] EmbeddedDbServices = { "SQLANYs_sem5", "ASANYs_sem5" };

        internal static void DetectSEPMDatabase(Db db)
        {
            try
            {
                DbVar.Set<string>(db, "EPConsole.DBUsed", HasEmbeddedDbService() ? "SQL Anywhere" : "Sql Server");
            }
            catch (Exception x)
            {
                x.ReportTo(Help.ReportException.To.Log, db);
            }
        }

        /// <summary>
        /// True when one of the embedded database services is installed; false also where the
        /// services cannot be listed.
        /// </summary>
        internal static bool IsEmbeddedDbInstalled()
        {
            try
            {
                return HasEmbeddedDbService();
            }
            catch (Exception)
            {
                return false;
            }
        }

        static bool HasEmbeddedDbService()
        {
            foreach (ServiceController service in ServiceController.GetServices())
                if (Array.IndexOf(EmbeddedDbServices, service.ServiceName) >= 0)
                    return true;
            return false;
        }
    }
}
