/*
 * Gathers the facts the SEPAnalyzer scan needs about the local SEPM install when it is built with
 * an open database. It first reads the database credentials from the application's variable list.
 * It then creates four one-column tables (Hostname, UserDomain, IP, Version) in that database and
 * fills them from this machine. Finally it derives the install folder, the config file paths, the
 * version branch and the database tool locations. SEPAnalyzerScan.DoScan builds one per scan,
 * passes it with the same database to every scan item, and uses IsVersion11 to pick the XML
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;
using System.Windows;
using SdVersion = Alvovio.Diag.Framework.SdVersion;
using System.Data.SqlClient;
using System.Net;
using System.Net.NetworkInformation;


namespace Alvovio.Diag.SEPAnalyazer
{
    // SEPAnalyzer_Configuration-class holds the configuration items to be extracted from the target and the location where they will be extracted to 
    internal class SEPAnalyzerConfig
    {
        // For DbPreload configuration
        public String TargetDir { get; set; }
        public String ServerConfFile { get; set; }
        public String ServerXmlConfFile { get; set; }
        public SdVersion Version { get; set; }
        public String DbiSqlcExe { get; set; }
        public String BcpExe { get; set; }

        public String DBURL { get; set; }
        public bool IsVersion11 { get; set; }
        /// <summary>
        /// The constructor assigns none of DBVendor through SqlNamedInstanceDefined, nor DBURL
        /// above, so after construction they keep their null or false defaults.
        /// </summary>
        public String DBVendor { get; set; }
        public String DBServer { get; set; }
        public String DBPort { get; set; }
        public String DBName { get; set; }
        public String DBNamedInstance { get; set; }
        public bool SqlNamedInstanceDefined { get; set; }
        public String UserName { get; set; }
        public SdSecureString Password { get; set; }
        public bool TrustedAuthentication { get; set; }
        public String DbToolsLocation { get; set; }
        public bool DbSQLAnyWhereToolsInstalled { get; set; }
        public bool DbSQLServerToolsInstalled { get; set; }

        public SEPAnalyzerConfig(Db db)
        {
            try
            {
                // The second argument of each Get is the fallback used here: a null password, an
                // empty user name and trusted authentication off. These are read before any table
                // work, so they keep their values even if a later step throws.
                Password = App.Current.VarList.Get<SdSecureString>("SEPMDB.DBPassword", null);     // SecureString database password
                UserName = App.Current.VarList.Get<string>("SEPMDB.DBUser", "");                   // Username for database access
                TrustedAuthentication = App.Current.VarList.Get<bool>("SEPMDB.TrustedCrendentials", false);       // If database requires trusted authentication usually MSSQL

                #region Populate SDBZ.Hostname table
                // Each table below is built from one column list that goes to both the CREATE and
                // the INSERT, which keeps the column names aligned. CreateSDBZTable's result is
                // not checked, so the insert still runs when creation returned false.
                List<PrimaryDataTypes> hostnameColumnsDatatypes = new List<PrimaryDataTypes>()
                    {
                        new PrimaryDataTypes("Name", "string")
                    };
                SEPAnalyzerUtils.CreateSDBZTable(db, "Hostname", hostnameColumnsDatatypes);
                SEPAnalyzerUtils.InsertDataIntoTable(db, "Hostname", hostnameColumnsDatatypes, new string[] { Environment.MachineName.ToString() } );
                #endregion
                #region Populate SDBZ.UserDomain table
                List<PrimaryDataTypes> userDomainColumnsDatatypes = new List<PrimaryDataTypes>()
                    {
                        new PrimaryDataTypes("Name", "string")
                    };
                SEPAnalyzerUtils.CreateSDBZTable(db, "UserDomain", userDomainColumnsDatatypes);
                SEPAnalyzerUtils.InsertDataIntoTable(db, "UserDomain", userDomainColumnsDatatypes, new string[] { IPGlobalProperties.GetIPGlobalProperties().DomainName.ToString() });
                #endregion
                #region Populate SDBZ.IP table
                List<PrimaryDataTypes> ipColumnsDatatypes = new List<PrimaryDataTypes>()
                    {
                        new PrimaryDataTypes("Address", "string")
                    };
                SEPAnalyzerUtils.CreateSDBZTable(db, "IP", ipColumnsDatatypes);
                string _strHostName = "";
                string _strIPAddress = null;
                _strHostName = System.Net.Dns.GetHostName();
                // Adds one IP row per address resolved for this host and skips only IPv6
                // link-local ones, so IPv4 and all other IPv6 addresses are stored; a host that
                // resolves to three addresses, one of them link-local, yields two rows.
                for (int i = 0; i <= System.Net.Dns.GetHostEntry(_strHostName).AddressList.Length - 1; i++)
                {
                    if (!System.Net.Dns.GetHostEntry(_strHostName).AddressList[i].IsIPv6LinkLocal)
                    {
                        _strIPAddress = System.Net.Dns.GetHostEntry(_strHostName).AddressList[i].ToString();
                        SEPAnalyzerUtils.InsertDataIntoTable(db, "IP", ipColumnsDatatypes,  new string[] { _strIPAddress.ToString() });
                    }
                }
                #endregion
                #region Populate SDBZ.Version table
                List<PrimaryDataTypes> versionColumnsDatatypes = new List<PrimaryDataTypes>()
                    {
                        new PrimaryDataTypes("Version", "string")
                    };
                SEPAnalyzerUtils.CreateSDBZTable(db, "Version", versionColumnsDatatypes);
                // Stores the same EPConsole version string that the Version property is built from
                // below.
                SEPAnalyzerUtils.InsertDataIntoTable(db, "Version", versionColumnsDatatypes, new string[] { SdProd.GetVersion(db, "EPConsole") });
                #endregion


                // Both config file paths below are relative to TargetDir, and conf.properties is
                // read afterwards for the database tool folder.
                TargetDir = FsRegMap.GetPath(db, "EPConsole.Folder.TargetDir");
                ServerConfFile = Path.Combine(TargetDir, "tomcat\\etc\\conf.properties");
                Version = new SdVersion(SdVersion.Type.Full, SdProd.GetVersion(db, "EPConsole"));
                // The checks run in order and only the first match counts: anything above
                // 12.0 takes the Root.xml branch first, and only versions above 11.0.7000.975
                // that are not above 12.0 take the server.xml branch.
                if (Version.CompareTo("12.0") == SdVersion.Result.GREATER)
                {
                    // For example, 12.1.6168.6000 sets IsVersion11 and points at Root.xml,
                    // 11.0.7100.0 points at server.xml, and 11.0.6000.0 leaves IsVersion11 false;
                    // that false value makes GetXMLConfigDocument load the _12 configuration
                    // resource.
                    IsVersion11 = true;
                    ServerXmlConfFile = Path.Combine(TargetDir, "tomcat\\conf\\Catalina\\localhost\\Root.xml");
                }
                else if (Version.CompareTo("11.0.7000.975") == SdVersion.Result.GREATER)
                {
                    IsVersion11 = true;
                    ServerXmlConfFile = Path.Combine(TargetDir, "tomcat\\conf\\server.xml");
                }
                else
                {
                    IsVersion11 = false;
                    ServerXmlConfFile = Path.Combine(TargetDir, "tomcat\\conf\\Catalina\\localhost\\Root.xml");
                }
                // Reads the scm.db.client.bin property from conf.properties; the folder it names
                // is where bcp.exe and dbisqlc.exe are looked for.
                DbToolsLocation = ConfigFileInfo.LookupProperty(ServerConfFile, "scm.db.client.bin");
                // Turns each backslash-colon pair into a plain colon, so an escaped drive letter
                // such as C\: becomes C: and the File.Exists checks below can resolve the paths.
                DbToolsLocation = DbToolsLocation.Replace("\\:", ":");

                DbSQLServerToolsInstalled = false;
                // When bcp.exe is absent from that folder, BcpExe stays null and the flag stays
                // false. This check and the dbisqlc.exe check are independent, so both flags can
                // be true at once.
                if (File.Exists(DbToolsLocation + "\\bcp.exe"))
                {
                    BcpExe = DbToolsLocation + "\\bcp.exe";
                    DbSQLServerToolsInstalled = true;
                }

                DbSQLAnyWhereToolsInstalled = false;
                if (File.Exists(DbToolsLocation + "\\dbisqlc.exe"))
                {
                    DbiSqlcExe = DbToolsLocation + "\\dbisqlc.exe";
                    DbSQLAnyWhereToolsInstalled = true;
                }
            }
            catch (Exception ex)
            {
                // Reports the failure without rethrowing. The caller gets an object whose
                // properties set before the failing step are filled and whose later ones are left
                // at their defaults, and the scan carries on with it.
                ex.ReportToAlvovio(db);
            }
        }
    }
}
