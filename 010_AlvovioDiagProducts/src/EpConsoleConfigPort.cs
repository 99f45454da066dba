/*
 * Builds the default table of network ports expected for a product install, chosen by product
 * version. Each static list getter builds a fresh list of EPConsoleConfigPort records. Most of
 * them start from the base SEPM list and append version-specific entries. The _IsSQLServerDB check
 * decides whether a database-server entry on 1433 or an embedded-database entry on 2638 is added.
 * GetDefaultConfigPorts is the entry point: it compares the given version against fixed thresholds
 * and returns the matching list.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// One expected-port record. The constructor copies its nine arguments into the settable
    /// properties in declaration order, with no validation, so null strings and any integer port
    /// pass through unchanged.
    /// </summary>
    internal class EPConsoleConfigPort
    {
        public string SourcePortName { get; set; }
        public string Version { get; set; }
        public string PortExternalName { get; set; }
        public string PortType { get; set; }
        public string PortSide { get; set; }
        public string PortState { get; set; }
        public string OwningExe { get; set; }
        public int DefaultPortNumber { get; set; }
        /// <summary>
        /// Each entry in the tables below sets this to either Used or NotUsed; the same source name
        /// can carry different values across version lists.
        /// </summary>
        public SEPMConfigPortsTbl.UseType UseType { get; set; }

        internal EPConsoleConfigPort(string sourcePortName, string version, string portExternalName, string portType, string portSide, string portState, string owningExe, int defaultPortNumber, SEPMConfigPortsTbl.UseType useType)
        {
            this.SourcePortName = sourcePortName;
            this.Version = version;
            this.PortExternalName = portExternalName;
            this.PortType = portType;
            this.PortSide = portSide;
            this.PortState = portState;
            this.OwningExe = owningExe;
            this.DefaultPortNumber = defaultPortNumber;
            this.UseType = useType;
        }
    }


    /// <summary>
    /// Static catalogue of per-version port lists. Every getter returns a newly built list, so a
    /// caller may add to or remove from the result without affecting later calls or other versions.
    /// </summary>
    internal class EPConsoleConfigPorts
    {
        #region Static Properties

        /// <summary>
        /// Reads the database type live on every access rather than caching it. It is false
        /// whenever the factory returns null, so a missing SQL connection is treated the same as a
        /// non-SQL Server database.
        /// </summary>
        internal static bool _IsSQLServerDB
        {
            get
            {
                // A new IEpSql is created per read. SEPM121 and later call this twice per build:
                // once through SEPM and once in their own check.
                IEpSql epsql = EpSqlFactory.Create();
                return (epsql != null && epsql.IsSqlServer);
            }
        }
        #endregion

        #region Static Config Ports

        /// <summary>
        /// Base list shared by most later versions. It has three listening entries (443, 8443,
        /// 9090), plus a fourth outbound entry on 1433 when the database is SQL Server, so it holds
        /// three or four items.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM
        {

            get
            {
                // A new list per call is required because the derived getters append to the result
                // of SEPM; a cached list would grow on every call.
                List<EPConsoleConfigPort> configPorts = new List<EPConsoleConfigPort>();
                configPorts.Add(new EPConsoleConfigPort("scm.iis.https.port", "EPCCP_All_LT", "EPCCP_IISSecured_LT", "TCP", "LocalPort_LT", "Listen_LT", "System", 443, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.server.port", "EPCCP_All_LT", "EPCCP_RemoteMgmtConsole_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8443, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.http.port", "EPCCP_All_LT", "EPCCP_RemoteMgmtConsoleLogin_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 9090, SEPMConfigPortsTbl.UseType.Used));

                // This is the only entry with RemotePort_LT and Established_LT instead of the
                // local listening pair, and the only one whose presence depends on the SQL Server
                // check here.
                if (_IsSQLServerDB)
                {
                    configPorts.Add(new EPConsoleConfigPort("SqlServer", "EPCCP_All_LT", "EPCCP_SQLDbServ_LT", "TCP", "RemotePort_LT", "Established_LT", "sqlserver.exe", 1433, SEPMConfigPortsTbl.UseType.Used));
                }

                return configPorts;
            }
        }

        /// <summary>
        /// The 11.0 list is the base entries plus four more. The 2638 entry is added without
        /// checking _IsSQLServerDB, so with SQL Server the list holds both 1433 and 2638. That
        /// gives 8 items with SQL Server or 7 without.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM11
        {
            get
            {
                // configPorts is the fresh list just built by SEPM, so appending here changes only
                // this result.
                List<EPConsoleConfigPort> configPorts = SEPM;

                // Only this list puts scm.iis.http.port on 80. SEPM11MR3 and SEPM11RU7 use 8014
                // for the same source name.
                configPorts.Add(new EPConsoleConfigPort("scm.iis.http.port", "11.0", "IIS", "TCP", "LocalPort_LT", "Listen_LT", "System", 80, SEPMConfigPortsTbl.UseType.Used));
                // The side and state values here ("LocalPort_LT", "Listen_LT") match the other
                // embedded database entries.
                configPorts.Add(new EPConsoleConfigPort("Sybase", "11.0", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv9.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                // Shutdown listens on 8005 here and in SEPM11MR3. From SEPM11RU7 onward it moves
                // to 8765.
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "11.0", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8005, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "11.0", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "w3wp.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));

                return configPorts;
            }
        }

        /// <summary>
        /// Same four source names as SEPM11, in a different order, with scm.iis.http.port on 8014
        /// instead of 80. As in SEPM11, the 2638 entry is unconditional.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM11MR3
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = SEPM;

                configPorts.Add(new EPConsoleConfigPort("Sybase", "11.0", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv9.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "11.0", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8005, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "11.0", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "w3wp.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.iis.http.port", "11.0", "IIS", "TCP", "LocalPort_LT", "Listen_LT", "System", 8014, SEPMConfigPortsTbl.UseType.Used));

                return configPorts;
            }
        }

        /// <summary>
        /// Like SEPM11MR3 but with scm.shutdown.port on 8765. Entry order differs again, so callers
        /// should not rely on list positions across versions.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM11RU7
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = SEPM;

                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "11.0", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "w3wp.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("Sybase", "11.0", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv9.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.iis.http.port", "11.0", "IIS", "TCP", "LocalPort_LT", "Listen_LT", "System", 8014, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "11.0", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8765, SEPMConfigPortsTbl.UseType.Used));

                return configPorts;
            }
        }

        /// <summary>
        /// Starts from an empty list rather than SEPM, so the 12.0 table has no 443 entry and no
        /// 1433 entry even on SQL Server. It has five entries, plus 2638 when the database is not
        /// SQL Server.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM12
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = new List<EPConsoleConfigPort>();

                configPorts.Add(new EPConsoleConfigPort("scm.server.port", "EPCCP_All_LT", "EPCCP_RemoteMgmtConsole_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8443, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.http.port", "EPCCP_All_LT", "EPCCP_RemoteMgmtConsoleLogin_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 9090, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "12.0", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "httpd.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.webserver.port", "12.0", "EPCCP_ClientComm_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8014, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "12.0", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8765, SEPMConfigPortsTbl.UseType.Used));

                // Since SEPM is not used here, a SQL Server install yields no database entry at
                // all in this list.
                if (!_IsSQLServerDB)
                {
                    configPorts.Add(new EPConsoleConfigPort("Sybase", "12.0", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv11.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                }

                return configPorts;
            }
        }

        /// <summary>
        /// Back to SEPM as the base, so 443 and the conditional 1433 entry return. With the 2638
        /// entry added only when not SQL Server, exactly one database entry appears: 3 + 1 + 5 = 9
        /// items with SQL Server, and 3 + 5 + 1 = 9 without.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM121
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = SEPM;

                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "12.1", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "httpd.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.webserver.port", "12.1", "EPCCP_ClientComm_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8014, SEPMConfigPortsTbl.UseType.Used));
                // The AjaxSwing entry is listed but marked NotUsed, like the RADIUS entry, while
                // 8445 for the reporting console is Used.
                configPorts.Add(new EPConsoleConfigPort("scm.ajaxswing.port", "12.1", "AjaxSwing", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8045, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.reportingconsole.port", "12.1", "EPCCP_RptConsole_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8445, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "12.1", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8765, SEPMConfigPortsTbl.UseType.Used));

                if (!_IsSQLServerDB)
                {
                    configPorts.Add(new EPConsoleConfigPort("Sybase", "12.1", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv11.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                }

                return configPorts;
            }
        }

        /// <summary>
        /// Extends the SEPM121 set with the launcher entry on 8447 and switches the 2638 owning
        /// executable to dbsrv12.exe.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM121RU2
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = SEPM;

                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "12.1", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "httpd.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.webserver.port", "12.1", "EPCCP_ClientComm_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8014, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.ajaxswing.port", "12.1", "AjaxSwing", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8045, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.reportingconsole.port", "12.1", "EPCCP_RptConsole_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8445, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "12.1", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8765, SEPMConfigPortsTbl.UseType.Used));
                // Owned by SemLaunchSvc.exe rather than SemSvc.exe or httpd.exe; this source name
                // uses the sem. prefix instead of scm.
                configPorts.Add(new EPConsoleConfigPort("sem.launchsrv.tcp.port", "12.1", "EPCCP_Launcher_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemLaunchSvc.exe", 8447, SEPMConfigPortsTbl.UseType.Used));

                if (!_IsSQLServerDB)
                {
                    configPorts.Add(new EPConsoleConfigPort("Sybase", "12.1", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv12.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                }

                return configPorts;
            }
        }

        /// <summary>
        /// Identical entries to SEPM121RU2 except that the 2638 entry is owned by dbsrv16.exe.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM121RU5
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = SEPM;

                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "12.1", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "httpd.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.webserver.port", "12.1", "EPCCP_ClientComm_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8014, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.ajaxswing.port", "12.1", "AjaxSwing", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8045, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.reportingconsole.port", "12.1", "EPCCP_RptConsole_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8445, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "12.1", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8765, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("sem.launchsrv.tcp.port", "12.1", "EPCCP_Launcher_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemLaunchSvc.exe", 8447, SEPMConfigPortsTbl.UseType.Used));

                if (!_IsSQLServerDB)
                {
                    configPorts.Add(new EPConsoleConfigPort("Sybase", "12.1", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv16.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                }

                return configPorts;
            }
        }

        /// <summary>
        /// SEPM121RU5 plus the 8446 entry. Every path gives 11 items: with SQL Server, 3 base +
        /// 1433 + 7 appended; without, 3 base + 7 appended + 2638.
        /// </summary>
        internal static List<EPConsoleConfigPort> SEPM14
        {
            get
            {
                List<EPConsoleConfigPort> configPorts = SEPM;

                configPorts.Add(new EPConsoleConfigPort("scm.RADIUS.port", "12.1", "EPCCP_RadiusComm_LT", "UDP", "LocalPort_LT", "Listen_LT", "httpd.exe", 1812, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.webserver.port", "12.1", "EPCCP_ClientComm_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8014, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.ajaxswing.port", "12.1", "AjaxSwing", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8045, SEPMConfigPortsTbl.UseType.NotUsed));
                configPorts.Add(new EPConsoleConfigPort("scm.reportingconsole.port", "12.1", "EPCCP_RptConsole_LT", "TCP", "LocalPort_LT", "Listen_LT", "httpd.exe", 8445, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("scm.shutdown.port", "12.1", "EPCCP_TomcatShutdown_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8765, SEPMConfigPortsTbl.UseType.Used));
                configPorts.Add(new EPConsoleConfigPort("sem.launchsrv.tcp.port", "12.1", "EPCCP_Launcher_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemLaunchSvc.exe", 8447, SEPMConfigPortsTbl.UseType.Used));
                // This is the only entry in the list tagged 14.0; the rest keep 12.1 and the base
                // entries keep EPCCP_All_LT.
                configPorts.Add(new EPConsoleConfigPort("scm.rmmwebservices.port", "14.0", "EPCCP_REST_API_LT", "TCP", "LocalPort_LT", "Listen_LT", "SemSvc.exe", 8446, SEPMConfigPortsTbl.UseType.Used));

                if (!_IsSQLServerDB)
                {
                    configPorts.Add(new EPConsoleConfigPort("Sybase", "12.1", "EPCCP_SyvenorEmbeddedDb_LT", "TCP", "LocalPort_LT", "Listen_LT", "dbsrv16.exe", 2638, SEPMConfigPortsTbl.UseType.Used));
                }

                return configPorts;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Maps a product version string to its default port list. Thresholds are tested from
        /// newest to oldest, so the first one the version meets or exceeds wins. Every branch
        /// assigns configPorts, so the initial null is never returned.
        /// </summary>
        public static List<EPConsoleConfigPort> GetDefaultConfigPorts(string version)
        {
            List<EPConsoleConfigPort> configPorts = null;

            // The whole selection depends on SdVersion's product-type parsing and its >= operator;
            // the caller's string is not checked here.
            SdVersion cVersion = new SdVersion(SdVersion.Type.Product, version);

            // Order matters. If the 12.0 test came before the 12.1 tests, every 12.1 build would
            // also pass it and get SEPM12. For example, assuming component-wise ordering,
            // 12.1.3000 fails 14.0 and 12.1.5000, passes 12.1.2000, and returns SEPM121RU2.
            if (cVersion >= new SdVersion(SdVersion.Type.Product, "14.0"))
            {
                configPorts = SEPM14;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "12.1.5000"))
            {
                configPorts = SEPM121RU5;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "12.1.2000"))
            {
                configPorts = SEPM121RU2;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "12.1"))
            {
                configPorts = SEPM121;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "12.0"))
            {
                configPorts = SEPM12;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "11.0.6300.803"))
            {
                // The 11.0.6300.803 threshold is the lowest build that gets the 8765 shutdown
                // port; builds from 11.0.3001.2224 up to just below it get SEPM11MR3 with 8005.
                configPorts = SEPM11RU7;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "11.0.3001.2224"))
            {
                configPorts = SEPM11MR3;
            }
            else if (cVersion >= new SdVersion(SdVersion.Type.Product, "11.0"))
            {
                configPorts = SEPM11;
            }
            else
            {
                // Any version below 11.0 falls through to the base list alone: three or four
                // entries depending on the SQL Server check.
                configPorts = SEPM;
            }

            // The returned list is the getter's fresh instance, so the caller owns it and may
            // change it freely.
            return configPorts;
        }

        #endregion
    }
}
