/*
 * Reads the kernel IP routing table with the route command during OnPreCollect and keeps one
 * pending NixKernelRoute insert per route. Run later attaches the database to each insert, runs
 * them and writes a grid view, all inside one transaction. The pending inserts are created with no
 * database, which is why Run sets Db on each before inserting.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using System;
using System.Collections.Generic;

namespace Alvovio.Help.DC
{
    public class ScKernelRoute : MultiThreadCollector
    {
        #region Constructors
        public ScKernelRoute()
            : base()
        {

        }
        #endregion Constructors

        #region Fields
        /// <summary>
        /// Holds one queued insert per parsed route; entries are only ever added, never removed.
        /// </summary>
        List<Sql<NixKernelRoute>> _Routes = new List<Sql<NixKernelRoute>>();
        #endregion Fields

        #region Methods
        public override void OnPreCollect()
        {
            Console.WriteLine("PreCollecting information about Kernel routing table...");
            string[] output = NixCmd.StringsOut("route", "", StringSplitOptions.RemoveEmptyEntries);

            if (null == output)
            {
                return;
            }

            // Kernel IP routing table
            // Destination     Gateway         Genmask         Flags Metric Ref    Use Iface
            // 0.0.0.0         172.17.72.1     0.0.0.0         UG    0      0        0 em1
            // 10.0.0.0        0.0.0.0         255.255.255.0   U     0      0        0 docker0
            // 172.17.72.0     0.0.0.0         255.255.255.0   U     0      0        0 em1

            // First 2 lines are the title and the column header
            for (int index = 2; index < output.Length; ++index)
            {
                var columns = NixCmd.SplitOnWhitespace(output[index], StringSplitOptions.RemoveEmptyEntries);

                // There should be 8 columns
                if (columns.Length < 8)
                {
                    // Lines with fewer than eight columns are dropped, and any columns after the
                    // eighth are ignored.
                    continue;
                }

                var sql = new Sql<NixKernelRoute>((CommonDb)null);
                sql.AddField(NixKernelRoute.Destination_LTH, columns[0].Trim());
                sql.AddField(NixKernelRoute.Gateway_LTH, columns[1].Trim());
                sql.AddField(NixKernelRoute.Genmask_LTH, columns[2].Trim());
                sql.AddField(NixKernelRoute.Flags_LTH, columns[3].Trim());
                sql.AddField(NixKernelRoute.Metric_LTH, columns[4].Trim());
                sql.AddField(NixKernelRoute.Ref_LTH, columns[5].Trim());
                sql.AddField(NixKernelRoute.Use_LTH, columns[6].Trim());
                sql.AddField(NixKernelRoute.Interface_LTH, columns[7].Trim());

                _Routes.Add(sql);
            }
        }

        public override SdCmdTbl.Status Run()
        {
            Console.WriteLine("Collecting information about Kernel routing table...");

            Sql.TransactionBegin(Db);
            {
                foreach (var route in _Routes)
                {
                    route.Db = Db;
                    route.Insert(DbException.Throw.Yes);
                }

                WriteKernelRouteViews();
            }
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.OK;
        }

        private void WriteKernelRouteViews()
        {
            // The view shows interface, flags, gateway, genmask, metric, ref and use; Destination
            // is stored in the table but not selected here.
            var sql = new Sql(Db, NixKernelRoute.ToString());
            sql.AddFields(NixKernelRoute.Interface_LTH, NixKernelRoute.Flags_LTH,
                          NixKernelRoute.Gateway_LTH, NixKernelRoute.Genmask_LTH,
                          NixKernelRoute.Metric_LTH, NixKernelRoute.Ref_LTH,
                          NixKernelRoute.Use_LTH);

            var scGrid = new ScGridView(sql, new ObjectName(this), "Os_LT\\Network_LT\\KernelRoute_LT");
            scGrid.Write(Db);
        }
        #endregion Methods
    }
}
