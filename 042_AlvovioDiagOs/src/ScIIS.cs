/*
 * Runs the IIS collection inside a database transaction. It exits early if IIS is not recorded as
 * installed, chooses the IIS6 or IIS7 collector from the major version, and collects either all
 * sites or the listed ones. It then registers a grid view over the collected directories and
 * properties. Any exception resets the transaction and reports Failed.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Collections.Generic;
using System.IO;
using DiagFramework = Alvovio.Diag.Framework;
using DiagTables = Alvovio.Diag.Tables;

using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    // Collect Microsoft IIS specific configuration to a diag database

    /// <summary>
    /// Specific MATRIX command to collect the IIS configuration to a diag database
    /// </summary>
    [ContentProperty("IISSites")]
    public class ScIIS : Collector
    {
        /// <summary>
        /// When true, IISSites is ignored and every site is collected.
        /// </summary>
        public bool CollectAllSites { get; set; }

        /// <summary>
        /// Filled from XAML element content through the ContentProperty attribute; each entry is a
        /// site name passed to EnumerateWebsite.
        /// </summary>
        public List<string> IISSites { get; set; }

        public ScIIS()
        {
            CollectAllSites = false;
            IISSites = new List<string>();
        }

        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            try
            {
                DiagFramework.Sql.TransactionBegin(Db);

                // The transaction is closed on this early exit too, and the method returns
                // Completed without collecting anything.
                if (!Alvovio.Diag.Tables.SdProd.IsInstalled(Db, "MsftIIS"))
                {
                    DiagFramework.Sql.TransactionEnd(Db);
                    return Alvovio.Diag.Tables.SdCmdTbl.Status.Completed;
                }

                IIISCollector IisCollector = null;
                string iVersion = Alvovio.Diag.Tables.SdProd.GetVersion(Db, "MsftIIS");
                // Only the major number is compared, for example "7.5" gives 7 and IIS7Collector,
                // while "6.0" gives IIS6Collector; a non-numeric major part throws and ends in the
                // Failed path.
                string[] versionSplit = iVersion.Split('.');
                if (int.Parse(versionSplit[0]) >= 7)
                    IisCollector = new Alvovio.Diag.Os.IIS7Collector(Db);
                else
                    IisCollector = new Alvovio.Diag.Os.IIS6Collector(Db);

                if (CollectAllSites)
                {
                    IisCollector.EnumerateAllWebsites();
                }
                else
                {

                    foreach (string Site in IISSites)
                        IisCollector.EnumerateWebsite(Site);
                }

                // The view joins each directory to its properties and sorts by path, then by
                // property name.
                this.WriteView( new ObjectName(this));

                DiagFramework.Sql.TransactionEnd(Db);

                return Alvovio.Diag.Tables.SdCmdTbl.Status.WithIssues; // all done
            }
            catch (Exception e)
            {
                DiagFramework.Sql.TransactionReset(Db);
                e.ReportToAlvovio();

                return Alvovio.Diag.Tables.SdCmdTbl.Status.Failed;
            }
        }
        internal void WriteView(ObjectName source)
        {
            Sql q = new Sql(Db, Alvovio.Diag.Tables.IISPropertyTbl.ToString());
            q.AddFields(Alvovio.Diag.Tables.IISDirTbl.Path, Alvovio.Diag.Tables.IISPropertyTbl.Name, Alvovio.Diag.Tables.IISPropertyTbl.ValueTypeStr, Alvovio.Diag.Tables.IISPropertyTbl.Value);
            q.Join(Sql.JoinType.Inner, Alvovio.Diag.Tables.IISDirTbl.ParentIdFK, Alvovio.Diag.Tables.IISPropertyTbl.ParentIdFK);
            q.AddOrderBy(Alvovio.Diag.Tables.IISDirTbl.Path, Sql.OrderBy.ASC);
            q.AddOrderBy(Alvovio.Diag.Tables.IISPropertyTbl.Name, Sql.OrderBy.ASC);
            new ScGridView(q, source, @"DataByApplication_LT\Microsoft_LT\IIS_LT\IIS_Settings_LT").Write(Db);
        }
    }
}
