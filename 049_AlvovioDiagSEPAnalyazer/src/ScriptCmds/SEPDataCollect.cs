/*
 * Collects data from the product's management database and hands the results to the diagnostic
 * framework as collected files. Execute runs three steps in a fixed order, and they share state
 * through the SEPAnalyzerConfig object. ReadXmlConfiguration reads the database URL from the
 * server's XML configuration file. ReadDBConfiguration splits that URL into vendor, server, port,
 * database name and named instance, and RunDBQueries uses those values to run a set of queries.
 * For Microsoft SQL Server the queries run through ADO.NET and the per-ID metadata through bcp;
 * for Sybase every export runs through the dbisqlc tool, and each output file is passed to
 * CollectFile, which stores it inside a framework transaction.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.IO.Compression;

using Alvovio.Diag.Framework;
using Alvovio.Help;
using DC = Alvovio.Help.DC;
using Sql = Alvovio.Diag.Framework.Sql;


using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using System.Collections;
using Alvovio.Diag.SEPAnalyazer;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using Alvovio.Diag.Tables;
using System.Reflection;


namespace Alvovio.Diag.SEPAnalyazer.ScriptCmds
{
    /// <summary>
    /// Scan item that the caller drives through Execute with a config and a database. It keeps both
    /// in fields so the private steps can reach them without parameters, and it holds no other
    /// state, so each Execute call replaces what an earlier call left there.
    /// </summary>
    class SEPDataCollect : ISEPAnalyzerScanItem
    {
        /// <summary>
        /// Shared with the caller. The first two steps write DBURL, IsVersion11, DBVendor,
        /// DBServer, DBPort, DBName, DBNamedInstance and SqlNamedInstanceDefined into it, and
        /// RunDBQueries reads those values back from here.
        /// </summary>
        private SEPAnalyzerConfig _Config;
        /// <summary>
        /// Framework database that receives log entries, error reports and collected files; it is
        /// also passed on to CollectFile.
        /// </summary>
        private Alvovio.Diag.Framework.Db _DB;    

        public SEPDataCollect()
        {
        }
 
        /// <summary>
        /// Returns a resource key, not finished display text, as the progress label for this item.
        /// </summary>
        public string GetProgressDescription()
        {
            return ("CollectDBdata_LT");
        }

        /// <summary>
        /// Runs the three steps in order and stops at the first one that returns false. The order
        /// matters because each step reads what the previous one stored in _Config: DBURL first,
        /// then the parsed server fields, vendor and IsVersion11. Returns true only when all three
        /// steps succeed.
        /// </summary>
        public bool Execute(SEPAnalyzerConfig config, Db db)
        {
            // Both fields must be set before any step runs, because the steps read them from here
            // and every error path writes to _DB.
            _Config = config;
            _DB = db;

            if (!ReadXmlConfiguration())
            {
                return (false);
            }

            if (!ReadDBConfiguration())
            {
                return (false);
            }

            if (!RunDBQueries())
            {
                return (false);
            }

            return (true);
        }

        // Determine applicable data from sylink.xml file
        private bool ReadXmlConfiguration()
        {
            XmlNodeList dbConnProperties;
            string dbConnRootNode;
            // Selects which of the two XML layouts is parsed below; it is set only when the
            // configured version compares as newer than the threshold.
            bool valueMapType = false;
            // Holds name-to-value pairs from the newer layout. Hashtable.Add throws on a duplicate
            // name, and that exception lands in the catch below and makes the step fail.
            Hashtable dbConnMap = new Hashtable();

            try
            {
                FileStream fsXmlDoc;
                XmlDocument xmlDoc;

                // A missing file is reported to the user and ends the step with false, without
                // raising an exception.
                if (File.Exists(_Config.ServerXmlConfFile))
                {
                    // B. for SEP 12.0 MP2 or later version dbProperties file 'sylink.xml' contents changed
                    // some XML content changed with <parameter name and <parameter> node
                    // Check the node attribute based on version

                    SdVersion.Result otherVersion = _Config.Version.CompareTo("11.0.7000.975");

                    // Only the Newer result selects the parameter layout. An equal or older
                    // version, or any other comparison result, falls back to the Resource element
                    // with a url attribute.
                    if (otherVersion == SdVersion.Result.Newer)
                    {
                        valueMapType = true;
                        dbConnRootNode = "parameter";
                    }
                    else
                    {
                        dbConnRootNode = "Resource";
                    }

                    // FileShare.ReadWrite lets the file be opened even while another process holds
                    // it open for writing.
                    fsXmlDoc = new
                        FileStream(_Config.ServerXmlConfFile,
                                    FileMode.Open,
                                    FileAccess.Read,
                                    FileShare.ReadWrite);

                    xmlDoc = new XmlDocument();
                    xmlDoc.Load(fsXmlDoc);

                    // Both layouts read from this node list: the newer layout walks all matches,
                    // the older one uses only the first.
                    dbConnProperties = xmlDoc.GetElementsByTagName(dbConnRootNode);

                    if (valueMapType)
                    {
                        // load all key and value to map
                        // can be used for SEP 12.0 RU1 or later version of SEPM
                        for (int xmlNodeCount = 0; xmlNodeCount < xmlDoc.GetElementsByTagName(dbConnRootNode).Count; xmlNodeCount++)
                        {
                            // Each parameter element must have at least two child nodes. The first
                            // child's text becomes the key and the second's the value, so a
                            // parameter whose children hold 'url' and a URL produces the entry
                            // read just below. A node with fewer children throws, and the step
                            // fails.
                            dbConnMap.Add
                                (
                                dbConnProperties[xmlNodeCount].ChildNodes[0].InnerText.ToString(),
                                dbConnProperties[xmlNodeCount].ChildNodes[1].InnerText.ToString()
                                );
                        }

                        // If no parameter is named 'url', the indexer returns null and ToString
                        // throws, so the step fails through the catch.
                        _Config.DBURL = dbConnMap["url"].ToString();
                    }
                    else
                    {
                        // Reads the url attribute of the first Resource element. A missing element
                        // or attribute throws, and the catch reports it.
                        _Config.DBURL = dbConnProperties[0].Attributes["url"].Value.ToString();
                    }
                    
                    fsXmlDoc.Close();
                    fsXmlDoc.Dispose();
                }
                else
                {
                    LtMessageBox.Show(string.Format("DBConfigFileMissing_LT", _Config.ServerXmlConfFile), null);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception from opening, loading or parsing the XML is reported to the
                // framework database and becomes a false result, which stops Execute.
                e.ReportToAlvovio(_DB);
                return false;
            }
        }

        // Determine DB connection paramaters
        private bool ReadDBConfiguration()
        {
            // Determine if SEP10 or SEP11 (or higher)
            _Config.IsVersion11 = false;
            // IsVersion11 becomes true only for versions newer than '12.0'. Every other version,
            // including exactly '12.0', takes the else branch below, which has its own token
            // positions.
            SdVersion.Result otherVersion = _Config.Version.CompareTo("12.0");

            if (otherVersion == SdVersion.Result.Newer)
            {
                _Config.IsVersion11 = true;
            }

            string[] urltokens;

            // Index errors from URL tokens that are not present are caught locally only where a
            // small try exists. All others reach the outer catch, are reported, and fail the step.
            try
            {
                if (_Config.IsVersion11)
                {
                    // The vendor is picked by a substring of the URL. The branches differ in split
                    // characters and token positions, so a new URL format needs its own branch.
                    if (_Config.DBURL.Contains(":sqlserver:"))
                    {
                        _Config.DBVendor = "Microsoft SQL Server";
                        // Splitting on ':', '/' and ';' yields tokens where this branch expects
                        // the server at index 5, the port at 6, the database name at 7 and the
                        // instance setting at 8. Empty tokens produced between consecutive
                        // separators such as '//' count toward those positions.
                        urltokens = _Config.DBURL.Split(':', '/', ';');
                        _Config.DBServer = urltokens[5];
                        _Config.DBPort = urltokens[6];
                        _Config.DBName = urltokens[7];
                        // Index 8 is read without a local guard here, so a URL with fewer tokens
                        // throws and fails the step through the outer catch.
                        _Config.DBNamedInstance = urltokens[8];

                        // Is DB Server configured to use a named instance
                        if (_Config.DBNamedInstance.StartsWith("instance"))
                        {
                            string[] sqlServerInstanceTokens;

                            sqlServerInstanceTokens = _Config.DBNamedInstance.Split('=');
                            try
                            {
                                // A token of just 'instance' has no second part, so index 1 throws
                                // and the user sees the instance error instead of a generic
                                // report.
                                _Config.DBServer = _Config.DBServer + "\\" + sqlServerInstanceTokens[1];
                                _Config.SqlNamedInstanceDefined = true;
                            }
                            catch (Exception ex)
                            {
                                LtMessageBox.Show(LtString.Format("UnknownDBInstance_LT", _Config.ServerXmlConfFile), null);
                                new CmdLogEntry(new ObjectName(this), 
                                     SdCmdLogTbl.EntryType.FatalError,
                                     "Unable to determine database instance name" + ex.ToString()).Write(_DB);
                                return false;
                            }
                        }

                        // Is DB Server configured to use windows authentication via SQLServer trusted login            

                        // MSSQL DB Connection string with Trusted URl in case of Trsted connection

                        if (_Config.DBURL.Contains(";domain=") && _Config.TrustedAuthentication)
                        {
                            if (urltokens[10].Contains("domain="))
                            {
                                string[] mssqlDomain = urltokens[10].Split('=','<');
                            }
                            else if (urltokens[11].Contains("domain="))
                            {
                                string[] mssqlDomain = urltokens[11].Split('=','<');                                                               
                            }
                            else
                            {
                                LtMessageBox.Show(LtString.Format("DBDomain_TrustedAuthError_LT", _Config.ServerXmlConfFile), null);
                                new CmdLogEntry(new ObjectName(this), 
                                    SdCmdLogTbl.EntryType.UnrecoverableError,
                                    "Unable to set database domain for trusted authentication from file " + _Config.ServerXmlConfFile).Write(_DB);
                                return false;                              
                            }                         
                        }

                      // C) Diff DB conn string between mssql and trusted mssql and auth=ntlm
                        else if (!_Config.DBURL.Contains(";domain=") && _Config.TrustedAuthentication)
                        {
                            LtMessageBox.Show("DBSoftWareMismatch_TrustedAuthError_LT", null);
                            new CmdLogEntry(new ObjectName(this), 
                                     SdCmdLogTbl.EntryType.UnrecoverableError,
                                     "Database authentication method does not match software configuration. Trusted database authentication is not configured.").Write(_DB);
                                return false;                         

                        }
                    }
                    else if (_Config.DBURL.Contains(":sybase:"))
                    {
                        _Config.DBVendor = "Sybase";
                        urltokens = _Config.DBURL.Split(':', '/', ';');
                        _Config.DBServer = urltokens[3];
                        _Config.DBPort = urltokens[4];
                        _Config.DBName = urltokens[5];

                    }
                    else
                    {
                        // Any other URL is unsupported. The user is told, and an unrecoverable
                        // entry is logged before the step returns false.
                        LtMessageBox.Show("UnknownDatabase_LT", null);
                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.UnrecoverableError, 
                                "Unsupported system/database installed").Write(_DB);                        
                        return false;
                    }
                }
                else
                {
                    // Same SQL Server parsing with the same token positions as the other version
                    // branch, except that the instance token is optional here.
                    if (_Config.DBURL.Contains(":sqlserver:"))
                    {
                        _Config.DBVendor = "Microsoft SQL Server";
                        urltokens = _Config.DBURL.Split(':', '/', ';');
                        _Config.DBServer = urltokens[5];
                        _Config.DBPort = urltokens[6];
                        _Config.DBName = urltokens[7];

                        // With only eight tokens, index 8 throws. The catch stores 'N/A', which
                        // does not start with 'instance', so no named instance is set.
                        try
                        {
                            _Config.DBNamedInstance = urltokens[8];
                        }
                        catch
                        {
                            _Config.DBNamedInstance = "N/A";
                        }

                        // Is DB Server configured to use a named instance
                        if (_Config.DBNamedInstance.StartsWith("instance"))
                        {
                            string[] sqlServerInstanceTokens;

                            sqlServerInstanceTokens = _Config.DBNamedInstance.Split('=');

                            try
                            {
                                _Config.DBServer = _Config.DBServer + "\\" + sqlServerInstanceTokens[1];
                                _Config.SqlNamedInstanceDefined = true;
                            }
                            catch (Exception ex)
                            {
                                LtMessageBox.Show(LtString.Format("UnknownDBInstance_LT", _Config.ServerXmlConfFile), null);
                                new CmdLogEntry(new ObjectName(this), 
                                    SdCmdLogTbl.EntryType.FatalError,
                                    "Unable to determine database instance name" + ex.ToString()).Write(_DB);
                                return false;
                            }
                        }

                        // Is DB Server configured to use windows authentication via SQLServer trusted login

                        // A) DB conn strings are same between Microsoft SQL and Microsoft Trusted SQL/Windows login authentication.
                        // B) In case of Microsoft Trusted SQL, db conn string will contain domain=<DOMAIN,cnom> additionally.
                        // Look for domain= attribute on the db connection string and force no domain when required.

                        // MSSQL DB Connection string with Trusted URl in case of Trsted connection

                        if (_Config.DBURL.Contains(";domain=") && _Config.TrustedAuthentication)
                        {
                            // Here the domain setting is looked for at tokens 8 and 9, two
                            // positions earlier than in the other version branch.
                            if (urltokens[8].Contains("domain="))
                            {
                                string[] mssqlDomain = urltokens[8].Split('=', '<');
                            }
                            else if (urltokens[9].Contains("domain="))
                            {
                                string[] mssqlDomain = urltokens[9].Split('=', '<');
                            }
                            else
                            {
                                LtMessageBox.Show(LtString.Format("DBDomain_TrustedAuthError_LT", _Config.ServerXmlConfFile), null);
                                new CmdLogEntry(new ObjectName(this), 
                                        SdCmdLogTbl.EntryType.UnrecoverableError, 
                                        "Unable to set database domain for trusted authentication").Write(_DB);
                                return false;
                            }
                        }

                        // C) Diff DB conn string between mssql and trusted mssql and auth=ntlm
                        else if (!_Config.DBURL.Contains(";domain=") && _Config.TrustedAuthentication)
                        {
                            LtMessageBox.Show("DBSoftWareMismatch_TrustedAuthError_LT", null);
                            new CmdLogEntry(new ObjectName(this), 
                                     SdCmdLogTbl.EntryType.UnrecoverableError,
                                     "Database authentication method does not match software configuration. Trusted database authentication is not configured.").Write(_DB);
                                return false;
                        }
                    }
                    else if (_Config.DBURL.Contains(":ianywhere:"))
                    {
                        _Config.DBVendor = "Sybase";
                        // This split also breaks on '=', so each key and its value become
                        // neighbouring tokens and the values sit at even positions: server 8, port
                        // 10, name 12. For example ';A=x;B=y' gives the tokens 'A', 'x', 'B', 'y'.
                        urltokens = _Config.DBURL.Split(':', '/', ';', '=');
                        _Config.DBServer = urltokens[8];
                        _Config.DBPort = urltokens[10];
                        _Config.DBName = urltokens[12];
                    }
                    else if (_Config.DBURL.Contains(":sqlanywhere:"))
                    {
                        _Config.DBVendor = "Sybase";
                        // Same key and value splitting, but the prefix yields two fewer tokens, so
                        // the server, port and name sit at 6, 8 and 10.
                        urltokens = _Config.DBURL.Split(':', '/', ';', '=');
                        _Config.DBServer = urltokens[6];
                        _Config.DBPort = urltokens[8];
                        _Config.DBName = urltokens[10];
                    }
                    else
                    {
                        LtMessageBox.Show("UnknownDatabase_LT", null);
                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.UnrecoverableError, 
                                "Unsupported system/database installed").Write(_DB);
                        return false;
                    }
                }

                // Reached only after a vendor branch has set DBVendor, server, port and name.
                // RunDBQueries depends on DBVendor being exactly 'Microsoft SQL Server' or
                // 'Sybase'.
                return true;
            }
            catch (Exception e)
            {
                // Any parsing exception, such as a missing token index, is reported and fails the
                // step.
                e.ReportToAlvovio(_DB);
                return false;
            }
        }

        // Run the queries
        private bool RunDBQueries()
        {
            // Maps each export name to its SQL text, and the key becomes the file name '<key>.dbe'
            // in the private temp directory. Hashtable enumeration does not follow insertion
            // order, so the queries run in no fixed order and none of them can rely on another's
            // output.
            Hashtable queryMap = new Hashtable();
            // Names of exports whose first column holds IDs; those IDs are looked up in
            // BASIC_METADATA after every query has run.
            ArrayList dbVariables = new ArrayList();
            // ID must stay the first selected column, because the follow-up step takes the first
            // comma-separated field of each exported line as the ID.
            queryMap.Add("SemSite_Object", "SELECT ID,NAME,TYPE,DOMAIN_ID FROM IDENTITY_MAP WHERE TYPE = 'SemSite'");

            // The client query is chosen by IsVersion11, and only one of the two is ever added.
            // When the flag is false, the longer query with the BASH_CONTENT join and the extra
            // agent columns is used; when it is true, the shorter one.
            if (!_Config.IsVersion11)
            {
                // The CASE tests its conditions in order. AP_ONOFF and FIREWALL_ONOFF both in
                // (0,1) give ALL, AP_ONOFF 2 gives FW_ONLY, and AP_ONOFF in (0,1) with any other
                // firewall value gives AV_ONLY; after that come AGENT_TYPE 105 or 151, and NONE
                // otherwise. For example AP_ONOFF 1 with FIREWALL_ONOFF 3 gives AV_ONLY.
                queryMap.Add("Client_Query_12", 
    "select SA.STATUS as ONLINE, SA.AP_ONOFF, SA.INFECTED, " +
    "CAST( " +
    "case when (SA.AP_ONOFF in (0,1) and SA.FIREWALL_ONOFF in (0,1)) " +
    "then 'ALL' " +
    "when (SA.AP_ONOFF = 2) " +
    "then 'FW_ONLY' " +
    "when (SA.AP_ONOFF in (0,1) and SA.FIREWALL_ONOFF not in (0,1)) " +
    "then 'AV_ONLY' " +
    "when (SA.AGENT_TYPE = 105) " +
    "then'NONE' " +
    "when (SA.AGENT_TYPE = 151) " +
    "then'SNAC' " +
    "else 'NONE' end as VARCHAR) as PROTECTION_TECHNOLOGY, " +
    "SA.LAST_SCAN_TIME, SA.LAST_VIRUS_TIME, SA.CONTENT_UPDATE, " +
    "SA.AVENGINE_ONOFF, SA.TAMPER_ONOFF, SA.REBOOT_REQUIRED, SA.FIREWALL_ONOFF, " +
    "SA.FREE_MEM, SA.FREE_DISK, I.COMPUTER_NAME as COMPUTER, I.DISK_TOTAL, I.MEMORY, " +
    "replace(I.OPERATION_SYSTEM, ',' , ' '), replace(I.SERVICE_PACK, ',' , ' '), " +
    "SA.LAST_UPDATE_TIME as LASTCHECKINTIME1, " +
    "PAT.VERSION as PATTERNDATE1, " +
    //for SEP12 or later(exlciude SONAR), get Behavior and Malware IPS pattern version from database
    "zz.version as IPS11_Version, " +
    // for SEP14 or later, Bash engine version
    "bs.version as Bash_Version, " +												  
    "SA.AGENT_VERSION, P.NAME as PARENTSERVER, Q.NAME as LASTSITE, replace(G.NAME, ',' , ';') as CLIENTGROUP, S.NAME as SERVERGROUP, " +
    "sa.IS_GRACE," +
    "sa.PTP_ONOFF," +
    "sa.LAST_HEURISTIC_THREAT_TIME," +
    //new dummy columns added for SEP14
    "sa.BASH_STATUS," +
    "sa.DA_ONOFF," +
    "sa.CIDS_DRV_ONOFF," +
    "sa.CIDS_SILENT_MODE," +
    "sa.CIDS_BROWSER_IE_ONOFF," +
    "sa.CIDS_BROWSER_FF_ONOFF," +
    "sa.CIDS_ENGINE_VERSION," +
    "sa.DEPLOY_STATUS," +
    "sa.DEPLOY_MSG," +
    "sa.DEPLOY_PRE_VER," +
    "sa.DEPLOY_TARGET_VER," +
    "sa.DEPLOY_RUNNING_VER," +
    "sa.DEPLOY_TIMESTAMP, " +
    //B. column(s) added for SEP 12 or later.SEPM informed "Hypervisor Vendor and HV extraction" will not be available for SEP11.
    "i.HYPERVISOR_VENDOR_ID " +
    "from " +
    "SEM_AGENT as SA with (NOLOCK) " +
    "LEFT OUTER JOIN PATTERN PAT with (NOLOCK) on SA.PATTERN_IDX=PAT.PATTERN_IDX " +
    //for SEP 12 or later(exlciude SONAR), get Behavior and Packed 'Malware IPS'pattern version
    "LEFT OUTER JOIN " +
    "(SELECT SA2.COMPUTER_ID, MAX(PAT2.VERSION) as VERSION from SEM_AGENT SA2 with (NOLOCK) INNER JOIN SEM_CONTENT CON2 with (NOLOCK) on CON2.AGENT_ID=SA2.AGENT_ID INNER JOIN PATTERN PAT2 with (NOLOCK) on PAT2.PATTERN_IDX=CON2.PATTERN_IDX where CON2.DELETED=0 and PAT2.PATTERN_TYPE='DEUCE_SIG' group by SA2.COMPUTER_ID,PAT2.PATTERN_TYPE) zz on zz.computer_id=SA.COMPUTER_ID " +
    // for SEP 14 or later '? version
    "LEFT OUTER JOIN " +
    "(SELECT SA2.COMPUTER_ID, MAX(PAT2.VERSION) as VERSION from SEM_AGENT SA2 with (NOLOCK) INNER JOIN SEM_CONTENT CON2 with (NOLOCK) on CON2.AGENT_ID=SA2.AGENT_ID INNER JOIN PATTERN PAT2 with (NOLOCK) on PAT2.PATTERN_IDX=CON2.PATTERN_IDX where CON2.DELETED=0 and PAT2.PATTERN_TYPE='BASH_CONTENT' group by SA2.COMPUTER_ID,PAT2.PATTERN_TYPE) bs on bs.computer_id=SA.COMPUTER_ID " +
    "INNER JOIN IDENTITY_MAP S with (NOLOCK) on SA.DOMAIN_ID=S.ID " +
    "INNER JOIN IDENTITY_MAP P with (NOLOCK) on SA.LAST_SERVER_ID=P.ID " +
    "INNER JOIN V_SEM_COMPUTER I with (NOLOCK) on SA.COMPUTER_ID=I.COMPUTER_ID " +
    "INNER JOIN IDENTITY_MAP Q with (NOLOCK) on SA.LAST_SITE_ID=Q.ID " +
    "INNER JOIN IDENTITY_MAP G with (NOLOCK) on SA.GROUP_ID=G.ID " +
    "where I.DELETED = 0 and SA.DELETED='0' " +
    "order by LAST_UPDATE_TIME DESC");
            }
            else
            {
                // Same CASE and inner joins as the other client query, without the BASH_CONTENT
                // join and the trailing agent columns. The zz derived table gives each computer's
                // highest DEUCE_SIG version among undeleted content rows, and because it is a LEFT
                // OUTER JOIN the column is null when a computer has no such content.
                queryMap.Add("Client_Query_11", 
    "select SA.STATUS as ONLINE, SA.AP_ONOFF, SA.INFECTED, " +
    "CAST( " +
    "case when (SA.AP_ONOFF in (0,1) and SA.FIREWALL_ONOFF in (0,1)) " +
    "then 'ALL' " +
    "when (SA.AP_ONOFF = 2) " +
    "then 'FW_ONLY' " +
    "when (SA.AP_ONOFF in (0,1) and SA.FIREWALL_ONOFF not in (0,1)) " +
    "then 'AV_ONLY' " +
    "when (SA.AGENT_TYPE = 105) " +
    "then'NONE' " +
    "when (SA.AGENT_TYPE = 151) " +
    "then'SNAC' " +
    "else 'NONE' end as VARCHAR) as PROTECTION_TECHNOLOGY, " +
    "SA.LAST_SCAN_TIME, SA.LAST_VIRUS_TIME, SA.CONTENT_UPDATE, " +
    "SA.AVENGINE_ONOFF, SA.TAMPER_ONOFF, SA.REBOOT_REQUIRED, SA.FIREWALL_ONOFF, " +
    "SA.FREE_MEM, SA.FREE_DISK, I.COMPUTER_NAME as COMPUTER, I.DISK_TOTAL, I.MEMORY, " +
    "replace(I.OPERATION_SYSTEM, ',' , ' '), replace(I.SERVICE_PACK, ',' , ' '), " +
    "SA.LAST_UPDATE_TIME as LASTCHECKINTIME1, " +
    "PAT.VERSION as PATTERNDATE1, " +
    //for SEP12 or later, get Behavior pattern version from database
    "zz.version as IPS11_Version, " +
    "SA.AGENT_VERSION, P.NAME as PARENTSERVER, Q.NAME as LASTSITE, replace(G.NAME, ',' , ';') as CLIENTGROUP, S.NAME as SERVERGROUP " +
    "from " +
    "SEM_AGENT as SA with (NOLOCK) " +
    "LEFT OUTER JOIN PATTERN PAT with (NOLOCK) on SA.PATTERN_IDX=PAT.PATTERN_IDX " +

    // B. for SEP 12or mainline version	

    // for SEP 12 or later, version 'Malware IPS'pattern version
    "LEFT OUTER JOIN " +
    "(SELECT SA2.COMPUTER_ID, MAX(PAT2.VERSION) as VERSION from SEM_AGENT SA2 with (NOLOCK) INNER JOIN SEM_CONTENT CON2 with (NOLOCK) on CON2.AGENT_ID=SA2.AGENT_ID INNER JOIN PATTERN PAT2 with (NOLOCK) on PAT2.PATTERN_IDX=CON2.PATTERN_IDX where CON2.DELETED=0 and PAT2.PATTERN_TYPE='DEUCE_SIG' group by SA2.COMPUTER_ID,PAT2.PATTERN_TYPE) zz on zz.computer_id=SA.COMPUTER_ID " +
    "INNER JOIN IDENTITY_MAP S with (NOLOCK) on SA.DOMAIN_ID=S.ID " +
    "INNER JOIN IDENTITY_MAP P with (NOLOCK) on SA.LAST_SERVER_ID=P.ID " +
    "INNER JOIN V_SEM_COMPUTER I with (NOLOCK) on SA.COMPUTER_ID=I.COMPUTER_ID " +
    "INNER JOIN IDENTITY_MAP Q with (NOLOCK) on SA.LAST_SITE_ID=Q.ID " +
    "INNER JOIN IDENTITY_MAP G with (NOLOCK) on SA.GROUP_ID=G.ID " +
    "where I.DELETED = 0 and SA.DELETED='0' " +
    "order by LAST_UPDATE_TIME DESC");
            }

            // Limited to alerts from the last 30 days through DATEADD(day,-30,GETDATE()). Rows are
            // further filtered by path, alert text and action text patterns.
            queryMap.Add("Virus_Table", 
                "SELECT I.computer_name, v_alerts.ALERTDATETIME , VIRUS.VIRUSNAME, ACTUALACTION.ACTUALACTION, ALERTMSG.ALERT, cast (v_alerts.SOURCE as char) " +
                "FROM v_alerts " +
                "INNER JOIN V_SEM_COMPUTER I with (NOLOCK) on v_alerts.computer_IDX=I.COMPUTER_ID " +
                "INNER JOIN IDENTITY_MAP on IDENTITY_MAP.ID = v_alerts.CLIENTGROUP_IDX " +
                "INNER JOIN IDENTITY_MAP z on Z.ID = v_alerts.SERVERGROUP_IDX " +
                "INNER JOIN SEM_CLIENT ON SEM_CLIENT.COMPUTER_ID = v_alerts.COMPUTER_IDX " +
                "INNER JOIN VIRUS ON VIRUS.VIRUSNAME_IDX = v_alerts.VIRUSNAME_IDX " +
                "INNER JOIN ALERTMSG ON ALERTMSG.ALERT_IDX = v_alerts.ALERT_IDX " +
                "INNER JOIN ACTUALACTION ON ACTUALACTION.ACTUALACTION_IDX = v_alerts.ACTUALACTION_IDX " +
                "where v_alerts.ALERTDATETIME >= DATEADD(day,-30,GETDATE()) " +
                "and v_alerts.FILEPATH not like '%SUMMARIZED DATA%' " +
                "and v_alerts.filepath not like '%\\xfer\\%' " +
                "and Alertmsg.alert not like '%Compressed File%' " +
                "and v_alerts.filepath not like '%temp\\DWH%' " +
                "and ACTUALACTION.ACTUALACTION not like '%Details Pending%'");

            // Lists the rows of GUP_LIST that are not marked deleted.
            queryMap.Add("GUP_Table", "SELECT GUP_ID, COMPUTER_ID, IP_ADDRESS, PORT from GUP_LIST where DELETED = 0");
            // Records the database server's current time, so the export carries the moment of
            // collection as the server sees it.
            queryMap.Add("Collection_Date", "select GETDATE()");

            // Set resultsMap
            dbVariables.Add("SemSite_Object");

            // For SQL Server we need the fmt-file in order to export in  a tab-delimeated charset
            string sFmtFile = Path.Combine(App.Current.PrivateTempDir, "SEPPAS.fmt");
            // The format file is extracted from the embedded resource only when it is not already
            // in the temp directory, so later runs reuse it. Only the bcp calls in the SQL Server
            // branch use it.
            if (!File.Exists(sFmtFile))
            {
                // Failures while extracting are ignored here and do not stop the collection.
                try
                {
                    Assembly objAssembly = Assembly.GetExecutingAssembly();
                    Stream objStreamReader = objAssembly.GetManifestResourceStream("Alvovio.Diag.SEPAnalyazer.Config.SEPPAS.fmt");
                    FileStream objFileSream = System.IO.File.Create(sFmtFile);
                    // Copies the resource one byte at a time until ReadByte returns -1 at the end
                    // of the stream.
                    for (int i = objStreamReader.ReadByte(); i != -1; i = objStreamReader.ReadByte())
                    {
                        objFileSream.WriteByte((byte)i);
                    }
                    objFileSream.Close();
                }
                catch {}
            }

            // Compares against the exact vendor names set by ReadDBConfiguration. Any other value
            // skips both branches, and the method returns true without exporting.
            if (_Config.DBVendor.Equals("Microsoft SQL Server"))
            {
                // bcp is needed for the per-ID metadata exports later, so its absence stops the
                // collection before any connection is made.
                if (_Config.BcpExe == null)
                {
                    LtMessageBox.Show(LtString.Format("SQLServerToolNotFound_LT", _Config.DbToolsLocation), null);
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.UnrecoverableError, 
                            "Supported Microsoft SQL Server tools not installed.").Write(_DB);
                    return false;
                }

                //Export with multiple queries
                string dbConnectionString = null;
                // There are four connection strings: trusted or SQL login, each with or without
                // the port. A named instance already sits in DBServer as 'srv\INST', so the port
                // is left out; otherwise Data Source becomes 'server,port', for example
                // 'srv,1433'. DBMSSOCN selects TCP/IP.
                if (_Config.TrustedAuthentication)
                {
                    if (_Config.SqlNamedInstanceDefined)
                    {
                        dbConnectionString =
                        @"Data Source=" + _Config.DBServer +
                        @"; Network Library=DBMSSOCN; Initial Catalog=" + _Config.DBName +
                        "; Trusted_Connection=True; Connect Timeout=300";
                    }
                    else
                    {
                        dbConnectionString =
                            @"Data Source=" + _Config.DBServer +
                            "," + _Config.DBPort +
                            @"; Network Library=DBMSSOCN; Initial Catalog=" + _Config.DBName +
                            "; Trusted_Connection=True; Connect Timeout=300";
                    }
                }
                else
                {
                    if (_Config.SqlNamedInstanceDefined)
                    {
                        dbConnectionString =
                            @"Data Source=" + _Config.DBServer +
                            @"; Network Library=DBMSSOCN; Initial Catalog=" + _Config.DBName +
                            "; User ID=" + _Config.UserName +
                            "; Password=" + _Config.Password.GetStringInsecure() +
                            "; Connect Timeout=300";
                    }
                    else
                    {
                        dbConnectionString =
                            @"Data Source=" + _Config.DBServer +
                            "," + _Config.DBPort +
                            @"; Network Library=DBMSSOCN; Initial Catalog=" + _Config.DBName +
                            "; User ID=" + _Config.UserName +
                            "; Password=" + _Config.Password.GetStringInsecure() +
                            "; Connect Timeout=300";
                    }
                }

                System.Data.SqlClient.SqlConnection dbConnection =
                    new System.Data.SqlClient.SqlConnection();

                try
                {
                    dbConnection.ConnectionString = dbConnectionString;
                    dbConnection.Open();
                }
                catch (Exception ex)
                {
                    LtMessageBox.Show(LtString.Format("SQLServerConnectionError_LT", dbConnection.ConnectionString), null);
                    // The report receives the connection string with everything from 'Password='
                    // up to the next ';' replaced. For example 'Password=abc; Connect Timeout=300'
                    // becomes 'Password=*****; Connect Timeout=300'.
                    ex.ReportToAlvovio(_DB, Regex.Replace(dbConnection.ConnectionString, @"Password=[^;]*", "Password=*****"));
                    // After a failed open the connection is closed, but the loop below still runs.
                    // Each Fill then throws inside its own try and leaves its table empty.
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
 
                // Runs every query in queryMap over the one connection, in Hashtable order.
                IDictionaryEnumerator queryEnum = queryMap.GetEnumerator();
                while (queryEnum.MoveNext())
                {
                     string dbQuery = queryEnum.Value.ToString();
                     System.Data.DataTable dbTable = new System.Data.DataTable();

                     // Query errors are swallowed. The table stays empty or partly filled, and the
                     // export file is still written and collected.
                     try
                     {
                         System.Data.SqlClient.SqlDataAdapter dbTableAdapter =
                             new System.Data.SqlClient.SqlDataAdapter(dbQuery, dbConnection);
                         dbTableAdapter.Fill(dbTable);

                         dbTableAdapter.Dispose();
                     }
                     catch (Exception)
                     {
                     }

                     // Each export goes to '<key>.dbe' in the private temp directory and
                     // overwrites any earlier file of that name.
                     StreamWriter swExportFile = new StreamWriter(
                         App.Current.PrivateTempDir + "\\" + queryEnum.Key.ToString() + ".dbe");
                     foreach (System.Data.DataRow dataRow in dbTable.Rows)
                     {
                         foreach (System.Data.DataColumn dbcolumn in dbTable.Columns)
                         {
                             // Every value is followed by a comma, including the last one, so a
                             // row 5, 'A', 'B' becomes '5,A,B,'. Values are not quoted, so a comma
                             // inside a value would shift later fields; the client queries replace
                             // commas in the OS, service pack and group names, which keeps those
                             // columns aligned.
                             swExportFile.Write(dataRow[dbcolumn].ToString() + ",");
                         }
                         swExportFile.WriteLine();
                         swExportFile.Flush();
                     }

                     swExportFile.Close();
                     swExportFile.Dispose();

                     // Each export is handed to the framework as soon as it is written.
                     CollectFile(_DB, App.Current.PrivateTempDir + "\\" +
                                queryEnum.Key.ToString() + ".dbe");

                     dbTable.Clear();
                     dbTable.Dispose();
                }

                // The ADO.NET connection is closed before bcp runs, because bcp opens its own
                // connections from the command-line options built next.
                dbConnection.Close();
                dbConnection.Dispose();

                // bcp's to export data
                string dbConnectionSqlAuthentication = null;
                // Builds bcp's options: -S for the server, -T for trusted login or -U and -P for a
                // SQL login, and -f with the extracted format file. The port is left out whenever
                // DBServer contains a backslash, which ReadDBConfiguration adds for a named
                // instance.
                if (_Config.TrustedAuthentication)
                {
                    if (_Config.DBServer.Contains(@"\"))
                    {
                        dbConnectionSqlAuthentication =
                            @" -S " + _Config.DBServer +
                            " -T -f \"" + sFmtFile + "\"";
                    }
                    else
                    {
                        dbConnectionSqlAuthentication =
                            @" -S " + _Config.DBServer +
                            "," + _Config.DBPort +
                            " -T -f \"" + sFmtFile + "\"";
                    }
                }
                else
                {
                    if (_Config.DBServer.Contains(@"\"))
                    {
                        dbConnectionSqlAuthentication =
                            @" -S " + _Config.DBServer +
                            " -U " + _Config.UserName +
                            " -P " + _Config.Password.GetStringInsecure()+
                            " -f \"" + sFmtFile + "\"";
                    }
                    else
                    {
                        dbConnectionSqlAuthentication =
                            @" -S " + _Config.DBServer +
                            "," + _Config.DBPort +
                            " -U " + _Config.UserName +
                            " -P " + _Config.Password.GetStringInsecure() +
                            " -f \"" + sFmtFile + "\"";
                    }
                }

                // Create the XML file with the guid for whom id has semAdminGrp
                foreach (string key in dbVariables)
                {
                    // Reads back the SemSite_Object export written above. This works because every
                    // query, including that one, has finished before this loop starts. A missing
                    // or unreadable file is ignored, and nothing is fetched.
                    try
                    {
                        StreamReader sr = new StreamReader(new FileStream(App.Current.PrivateTempDir + "\\" + key + ".dbe", FileMode.Open));
                        string oneLine;
                        while ((oneLine = sr.ReadLine()) != null)
                        {
                            try
                            {
                                // Read everything until delimiter(,)
                                string[] tokens = oneLine.Split(',');
                                // The first field of each line is the ID column of the SemSite
                                // query, so the line '7,Site,SemSite,3,' gives the ID '7'.
                                string id = tokens[0];
                                // Inside the SQL literal, single quotes are doubled and double
                                // quotes are removed, so a'b becomes a''b. The output file name
                                // uses the unchanged ID.
                                string sqlId = id.Replace("'", "''").Replace("\"", "");
                                // bcp's queryout mode runs the query and writes CONTENT to
                                // '<id>.xml' in the temp directory. The connection options are
                                // appended after this text.
                                string bccCommand = "\"select CONTENT from " + _Config.DBName + ".dbo.BASIC_METADATA where ID = '" + sqlId + "'\" queryout \"" +
                                   App.Current.PrivateTempDir + "\\" + id + ".xml\"  ";

                                Process bcpProcess2 = new Process();
                                bcpProcess2.StartInfo.FileName = _Config.BcpExe;
                                bcpProcess2.StartInfo.Arguments = bccCommand + dbConnectionSqlAuthentication;
                                bcpProcess2.StartInfo.UseShellExecute = false;
                                bcpProcess2.StartInfo.RedirectStandardOutput = false;
                                bcpProcess2.StartInfo.RedirectStandardOutput = false;
                                bcpProcess2.StartInfo.RedirectStandardError = false;
                                bcpProcess2.StartInfo.CreateNoWindow = true;
                                bcpProcess2.Start();
                                // 300000 ms is five minutes. A timeout only logs a warning.
                                // Reading ExitCode of a process that is still running throws, the
                                // catch below logs that, and the next ID is tried.
                                if (!bcpProcess2.WaitForExit(300000))
                                {
                                    new CmdLogEntry(new ObjectName("SEPAnalyzer"),
                                    SdCmdLogTbl.EntryType.Warning,
                                    "Timed out while executing sql statements with bcp.exe").Write(_DB);
                                }
                                // Any nonzero bcp exit code ends the whole collection with false,
                                // and the remaining IDs are skipped.
                                if (bcpProcess2.ExitCode != 0)
                                {
                                    return (false);
                                }

                                // collect the file
                                bcpProcess2.Close();
                                bcpProcess2.Dispose();
                                // The XML file is collected only after a zero exit code.
                                CollectFile(_DB, App.Current.PrivateTempDir + "\\" + id + ".xml");
                            }
                            catch (Exception ex)
                            {
                                // Failures for a single line go to the debug log, and the loop
                                // continues with the next line.
                                DebugLog.Current.WriteAlways(
                                    DebugLog.EntryType.Error,
                                    ex.Message);
                            }
                        }
                        sr.Close();
                        sr.Dispose();
                    }

                    catch (Exception)
                    {
                    }
                }
            }
            else if (_Config.DBVendor.Equals("Sybase"))
            {
                // Sybase exports need the SQL Anywhere tools. Without them the step fails before
                // anything runs.
                if (!_Config.DbSQLAnyWhereToolsInstalled)
                {
                    LtMessageBox.Show(LtString.Format("SQLAnywhereToolNotFound_LT", _Config.DbToolsLocation), null);
                    return false;
                }

                // Use Sybase DBI Export utility to get data
                string sybaseConnection = "-c \"UID=" + _Config.UserName + ";PWD=" +
                    _Config.Password.GetStringInsecure() + ";DSN=AlvovioEndpointSecurityDSN\" ";

                // Each query runs in its own dbisqlc process. The -c options give user, password
                // and a fixed DSN, and the -q text is the query followed by an OUTPUT TO clause
                // that writes the result to '<key>.dbe' as ASCII.
                IDictionaryEnumerator queryEnum = queryMap.GetEnumerator();
                while (queryEnum.MoveNext())
                {
                    // Build query commands
                    string dbQuery = queryEnum.Value.ToString();
                    string csvFile = queryEnum.Key.ToString() + ".dbe";
                    string DbiSqlCommand = "-q " + dbQuery + "; output to '" + App.Current.PrivateTempDir + "\\" + csvFile +
                        "' format ASCII hexadecimal OFF";

                    // Start process (dbisqlc)
                    Process DbiProcessQuery = new Process();

                    DbiProcessQuery.StartInfo.FileName = _Config.DbiSqlcExe;
                    DbiProcessQuery.StartInfo.Arguments = sybaseConnection + DbiSqlCommand;
                    DbiProcessQuery.StartInfo.UseShellExecute = false;
                    DbiProcessQuery.StartInfo.RedirectStandardOutput = false;
                    DbiProcessQuery.StartInfo.RedirectStandardError = false;

                    DbiProcessQuery.Start();
                    // Waits up to five minutes, as in the bcp calls. A nonzero exit code stops the
                    // method before the remaining queries and the metadata step.
                    if (!DbiProcessQuery.WaitForExit(300000))
                    {
                        new CmdLogEntry(new ObjectName("SEPAnalyzer"),
                        SdCmdLogTbl.EntryType.Warning,
                        "Timed out while executing sql statements with bcp.exe").Write(_DB);
                    }
                    if (DbiProcessQuery.ExitCode != 0)
                    {
                        return (false);
                    }

                    // Collect file and close process
                    DbiProcessQuery.Close();
                    DbiProcessQuery.Dispose();
                    // The export is collected only after a zero exit code.
                    CollectFile(_DB, App.Current.PrivateTempDir + "\\" + queryEnum.Key.ToString() + ".dbe");
                }

                // Create the XML file with the guid for whom id has semAdminGrp
                foreach (string key in dbVariables)
                {
                    try
                    {
                        // Reads back the SemSite_Object export, which is complete because every
                        // query above ran first.
                        StreamReader sr = new StreamReader(new FileStream(App.Current.PrivateTempDir + "\\" + key + ".dbe", FileMode.Open));
                        string oneLine;
                        while ((oneLine = sr.ReadLine()) != null)
                        {
                            // Single quotes are removed from the line first, so "'7','Site'"
                            // becomes "7,Site". That lets the first field go straight into the
                            // quoted literal of the next query and into the file name.
                            oneLine = oneLine.Replace("'", "");
                            // Failures for a single line, including starting dbisqlc, are
                            // swallowed, and the next line is processed.
                            try
                            {
                                // Read lines until first delimiter(,)
                                string[] tokens = oneLine.Split(',');
                                string id = tokens[0];

                                if (id == null)
                                {
                                    id = key;
                                }

                                // create xml file
                                string xmlFile = App.Current.PrivateTempDir + "\\" + id + ".xml";

                                // The OUTPUT clause asks for an empty quote string, so CONTENT is
                                // written to '<id>.xml' without surrounding quotes.
                                string DbiSqlCommand = "-q SELECT CONTENT FROM BASIC_METADATA WHERE ID = '" + id + 
                                    "'; output to '" + xmlFile +
                                    "' format ASCII quote'' hexadecimal OFF";


                                // Start process (dbisqlc)
                                Process DbiProcessQuery = new Process();

                                DbiProcessQuery.StartInfo.FileName = _Config.DbiSqlcExe;
                                DbiProcessQuery.StartInfo.Arguments = sybaseConnection + DbiSqlCommand;
                                DbiProcessQuery.StartInfo.UseShellExecute = false;
                                DbiProcessQuery.StartInfo.RedirectStandardOutput = false;
                                DbiProcessQuery.StartInfo.RedirectStandardError = false;

                                DbiProcessQuery.Start();              
                                if (!DbiProcessQuery.WaitForExit(300000))
                                {
                                    new CmdLogEntry(new ObjectName("SEPAnalyzer"),
                                    SdCmdLogTbl.EntryType.Warning,
                                    "Timed out while executing sql statements with Dbisql.exe").Write(_DB);    
                                }

                                // The exit code is written to the debug log under the Error entry
                                // type before it is checked.
                                DebugLog.Current.WriteAlways(
                                    DebugLog.EntryType.Error,
                                    DbiProcessQuery.ExitCode.ToString());

                                // A nonzero exit code ends the whole collection with false, and
                                // the remaining IDs are skipped.
                                if (DbiProcessQuery.ExitCode != 0)
                                {
                                    return (false);
                                }

                                // collect the file
                                DbiProcessQuery.Close();
                                DbiProcessQuery.Dispose();
                                // The XML file is collected only after a zero exit code.
                                CollectFile(_DB, xmlFile);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        sr.Close();
                        sr.Dispose();
                    }
                    catch (Exception)
                    {
                    }


                }
            }
            
            // Returns true once the vendor branch has finished, even if some queries failed
            // silently or produced empty files.
            return (true);
        }

        /// <summary>
        /// Registers one file with the framework's text file collector under the 'SEPAnalyzer'
        /// group and the Xml format type, whatever the file's extension. Collection runs between
        /// TransactionBegin and TransactionEnd, and the finally block ends the transaction on
        /// success, cancellation and error alike. Cancellation is swallowed silently, other
        /// exceptions are reported, and neither reaches the caller.
        /// </summary>
        private void CollectFile(Db db, string filename)
        {
            List<string> groups = new List<string>();
            groups.Add("SEPAnalyzer");

            TextFileCollector fileCollector =
                new TextFileCollector(filename, SystemView.Files,
                                 FormatType.Xml);

            fileCollector.Groups = groups;
            FileInfoCollector fileInfoCollector = new FileInfoCollector(db);
            // Shows progress while the file information is collected.
            fileInfoCollector.DisplayProgress = true;

            Alvovio.Diag.Framework.Sql.TransactionBegin(db);
            try
            {
                fileCollector.Collect(db, fileInfoCollector);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Alvovio, db);
            }
            finally
            {
                Alvovio.Diag.Framework.Sql.TransactionEnd(db);
            }
        }       
    }
}
