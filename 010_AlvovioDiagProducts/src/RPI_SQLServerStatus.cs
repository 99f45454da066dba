/*
 * Pre-install check that reports whether Microsoft SQL Server and its Native Client are present
 * and whether their versions are at least SQL 2008 SP1. ChkSqlServer first reports the installed
 * servers, as one single-column test for a single server or a multi-column table for several. It
 * then does the same for Native Client installs. Finally it adds Information or Warning tests for
 * whichever of the two was not found. Two flags carry presence from the first two stages to the
 * last one.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class RPI_SQLServerStatus : Reporter
    {
        public override string TitleForReporting
        {
            get { return "Is Microsoft SQL Server and Client installed on this server and running?"; }
        }

        public override string ShortName
        {
            get { return "EPConsole"; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Preinstall; }
        }

        public override string Overview
        {
            get { return "EPConsole_RPI_DefaultPortsFree_Overview_LT"; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        #region KB List

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName rptTitle = new ObjectName(this, this.ShortName);
                return new List<RptKb>();
            }
        }

        #endregion KB List

        public RPI_SQLServerStatus()
        {
            RptTitleList.AddRange(new[]
                {
                    new RptTitle(SdRptTbl.StatusType.Ok,
                                 "EPConsole_RPI_SQLServerStatus_TitleOk_LT"),
                    new RptTitle(SdRptTbl.StatusType.Warning,
                                 "EPConsole_RPI_SQLServerStatus_TitleWarning_LT")
                });
        }

        public override SdCmdTbl.Status Run()
        {
            ChkSqlServer();
            // Returns Ok whatever was found; exceptions from the server part of ChkSqlServer are
            // not caught there and propagate out of Run.
            return SdCmdTbl.Status.Ok;
        }

        void ChkSqlServer()
        {
            var sqlProds = MsftSQL.GetInstalledSqlServers(Db);
            bool sqlServerPresent = false;
            bool sqlNativeClientPersent = false;
            // When the server list is null, the Native Client lookup below is skipped as well, so
            // both flags stay false and only the "neither installed" warning is added. An empty
            // list skips both server branches but still runs the client lookup.
            if (sqlProds != null)
            {
                if (sqlProds.Count == 1)
                {
                    sqlServerPresent = true;
                    foreach (SdProd prod in sqlProds)
                    {
                        string prodName;
                        // prodName comes back through the out argument and is shown in the Ok
                        // message, while the returned version drives the support check.
                        var version = SqlServerVersion.Find(prod.Version, out prodName);
                        // The var class found by the product's VarClassUID is cast to MsftSQLVC to
                        // get the instance name; an object of another type throws
                        // InvalidCastException, which this method does not catch.
                        var vc = (MsftSQLVC)SdVarClass.Lookup(this.Db, prod.VarClassUID, App.Current.ExecutionDir);
                        bool isSQLSUpported = false;
                        bool isSQLExpress = MsftSQL.IsDBExpress(this.Db, vc.InstanceName);
                        // Supported means the resolved version is SQL 2008 SP1 or later. For
                        // example, a non-Express instance whose version resolves above that gives
                        // Ok with the product name and version, and one that resolves below it
                        // gives Warning.
                        if (version >= SqlServerVersion.Versions.SQL2008SP1)
                        {
                            isSQLSUpported = true;
                        }

                        // Express is checked before support, so an Express instance gets the
                        // Express warning whatever its version.
                        if (!isSQLExpress)
                        {
                            if (isSQLSUpported)
                            {
                                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Ok, LtString.Format("EPConsole_RPI_SQLServerStatus_Installed_LT", prodName, prod.Version)));
                            }
                            else
                            {
                                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Warning, LtString.Format("EPConsole_RPI_SQLServerStatus_Unknown_LT", SqlServerVersion.NormalizedShortName, prod.Version)));
                            }
                        }
                        else //its expressed
                        {
                            AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Warning, LtString.Format("EPConsole_RPI_SQLServerStatus_Express_LT", SqlServerVersion.NormalizedShortName, vc.InstanceName)));
                        }
                    }
                }
                else if(sqlProds.Count > 1)
                {
                    sqlServerPresent = true;
                    // Rows are appended to this table, and the table is added once after the loop,
                    // even if every server was Express and no row was added.
                    var testResults = new RptTestMultipleCol("SqlServerStatus", LtString.Format("EPConsole_RPI_SQLServerStatus_MultipleTitle_LT", SqlServerVersion.NormalizedShortName), new List<TestColHeader>
                    {
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL1_LT"),
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL4_LT"),
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL2_LT"),
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL3_LT")
                    });
                    foreach (SdProd prod in sqlProds)
                    {
                        string prodName;
                        var version = SqlServerVersion.Find(prod.Version, out prodName);
                        var vc = (MsftSQLVC)SdVarClass.Lookup(this.Db, prod.VarClassUID, App.Current.ExecutionDir);
                        bool isSQLSUpported = false;
                        bool isSQLExpress = MsftSQL.IsDBExpress(this.Db, vc.InstanceName);

                        if (version >= SqlServerVersion.Versions.SQL2008SP1)
                        {
                            isSQLSUpported = true;
                        }
                        if (!isSQLExpress)
                        {
                            if (isSQLSUpported)
                            {
                                testResults.AddTestRow(new TestRow(SdRptTbl.StatusType.Ok, prodName, vc.InstanceName, prod.Version, "EPConsole_RPI_SQLServerStatus_Supported_LT"));
                            }
                            else
                            {
                                testResults.AddTestRow(new TestRow(SdRptTbl.StatusType.Warning, prodName, vc.InstanceName, prod.Version, "EPConsole_RPI_SQLServerStatus_NotSupported_LT"));
                            }
                        }
                        else //its expressed, not support for this
                        {
                            // Express instances are not rows in the table; each one adds its own
                            // single-column warning test, so two Express servers give two Express
                            // tests plus an empty table.
                            AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Warning, LtString.Format("EPConsole_RPI_SQLServerStatus_Express_LT", SqlServerVersion.NormalizedShortName, vc.InstanceName)));
                        }
                    }
                    AddTest(testResults);
                }
                // Any exception in the Native Client stage is swallowed; if it happens before a
                // count is matched, the client flag stays false and the client is later reported
                // as not installed.
                try
                {
                    var sqlClients = DbVarClass<MsftSQLNCVC>.LookupList(this.Db, App.Current.ExecutionDir);
                    // A count of exactly one gives a single-column test, more than one gives a
                    // table, and zero leaves the flag false.
                    if (sqlClients.Count == 1)
                    {
                        sqlNativeClientPersent = true;
                        foreach (MsftSQLNCVC sqlClient in sqlClients)
                        {
                            string prodName;
                            // The client version string is resolved with the same SQL 2008 SP1
                            // cut-off as the servers, and clients have no Express distinction.
                            MsftSQL.Versions sqlClientVersion = MsftSQL.GetClientVersion(sqlClient.VersionString, out prodName);
                            bool isSQLSUpported = false;
                            if (sqlClientVersion >= SqlServerVersion.Versions.SQL2008SP1)
                            {
                                isSQLSUpported = true;
                            }
                            if (isSQLSUpported)
                            {
                                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Ok, LtString.Format("EPConsole_RPI_SQLServerStatus_Installed_LT", prodName, sqlClient.VersionString)));
                            }
                            else
                            {
                                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Warning, LtString.Format("EPConsole_RPI_SQLServerStatus_Unknown_LT", SqlServerVersion.NormalizedShortName + " Native Client", sqlClient.VersionString)));
                            }
                        }
                    }
                    else if(sqlClients.Count > 1)
                    {
                        sqlNativeClientPersent = true;
                        // The client table has three headers and omits the COL4 header that the
                        // server table has; its rows carry the product name, the version string
                        // and a support key.
                        var testResults = new RptTestMultipleCol("SqlServerStatus", LtString.Format("EPConsole_RPI_SQLServerStatus_MultipleTitle_LT", SqlServerVersion.NormalizedShortName + " Native Client"), new List<TestColHeader>
                    {
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL1_LT"),                        
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL2_LT"),
                        new TestColHeader("EPConsole_RPI_SQLServerStatus_COL3_LT")
                    });
                        foreach (MsftSQLNCVC sqlClient in sqlClients)
                        {
                            string prodName;
                            MsftSQL.Versions sqlClientVersion = MsftSQL.GetClientVersion(sqlClient.VersionString, out prodName);
                            bool isSQLSUpported = false;
                            if (sqlClientVersion >= SqlServerVersion.Versions.SQL2008SP1)
                            {
                                isSQLSUpported = true;
                            }
                            if (isSQLSUpported)
                            {
                                testResults.AddTestRow(new TestRow(SdRptTbl.StatusType.Ok, prodName, sqlClient.VersionString, "EPConsole_RPI_SQLServerStatus_Supported_LT"));
                            }
                            else
                            {
                                testResults.AddTestRow(new TestRow(SdRptTbl.StatusType.Warning, prodName, sqlClient.VersionString, "EPConsole_RPI_SQLServerStatus_NotSupported_LT"));
                            }
                        }
                        AddTest(testResults);
                    }
                }
                catch { } //ignore errors for native client, its just not found
            }
            // Both missing gives a single Warning and ends the method, so the two Information
            // messages below appear only when exactly one of the two is missing.
            if (!sqlServerPresent && !sqlNativeClientPersent)
            {
                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Warning, "EPConsole_RPI_SQLServerStatus_MSSqlAndCliNotInstalled_LT"));
                return;
            }
            if (!sqlServerPresent)
            {
                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Information, LtString.Format("EPConsole_RPI_SQLServerStatus_NotInstalled_LT", SqlServerVersion.NormalizedShortName)));
            }
            if (!sqlNativeClientPersent)
            {
                AddTest(new RptTestSingleCol("SqlServerStatus", SdRptTbl.StatusType.Information, LtString.Format("EPConsole_RPI_SQLServerStatus_NotInstalled_LT", SqlServerVersion.NormalizedShortName + " Native Client")));
            }
        }
    }
}
