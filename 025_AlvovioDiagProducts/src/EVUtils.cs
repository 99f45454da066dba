/*
 * Holds static helpers for diagnostic product classes: fixed tables of known versions and
 * supported component versions, INI key lookup, SQL Server connections built from registry values,
 * a server name or product variables, comma-list splitting, WMI checks for virtual-machine
 * markers, flow-document registration, writing HTML and tab-separated text to files, and mapping
 * dotted version strings to version enums. Several helpers catch exceptions, write them to the
 * command log and return null, empty or false instead of throwing. GetConfigDb and GetCustomerDb
 * read the same two product variables, and GetCustomerDb goes on to query the config database for
 * the customer catalog name. WMIRegHelper separately connects to a named computer and binds the
 * StdRegProv class in its constructor, and its Get and Enum methods all call through that bound
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.IO;
using System.Data;
using System.Management;
using System.Reflection;
using System.Security;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    //
    // This class contains functions used by different EvUi.dll classes
    // 
    public class EVUtils
    {

        //
        //Returns the known product versions
        //
        public static List<SdProdVersion> GetVersionsCADA(string ShortName, string Name)
        {
            // Entries run newest first, grouped by status from Current through Valid and Legacy to
            // DocOnly; the fifth argument, when given, is the display label, and the oldest
            // entries omit it. Every entry carries the caller's ShortName and Name.
            return new List<SdProdVersion>
            {
                new SdProdVersion(ShortName, "11.0.0.1066", Name, SdProdVersionTbl.VersionStatus.Current, "11.0"),
                new SdProdVersion(ShortName, "10.0.4.1121" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP4 CHF3"),
                new SdProdVersion(ShortName, "10.0.4.1114" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP4 CHF2"),
                new SdProdVersion(ShortName, "10.0.2.1043" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP4 CHF1"),
                new SdProdVersion(ShortName, "10.0.4.1060" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP4"),
                new SdProdVersion(ShortName, "10.0.3.1030" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP3"),
                new SdProdVersion(ShortName, "10.0.2.1043" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP2"),
                new SdProdVersion(ShortName, "10.0.1.1069" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0 SP1"),
                new SdProdVersion(ShortName, "10.0.0.1159" , Name, SdProdVersionTbl.VersionStatus.Valid, "10.0"),

                new SdProdVersion(ShortName, "9.0.5.1015" , Name, SdProdVersionTbl.VersionStatus.Legacy, "9.0 SP5"),
                new SdProdVersion(ShortName, "9.0.4.1039" , Name, SdProdVersionTbl.VersionStatus.Legacy, "9.0 SP4"),
                new SdProdVersion(ShortName, "9.0.3.1079" , Name, SdProdVersionTbl.VersionStatus.Legacy, "9.0 SP3"),
                new SdProdVersion(ShortName, "9.0.2.1022" , Name, SdProdVersionTbl.VersionStatus.Legacy, "9.0 SP2"),
                new SdProdVersion(ShortName, "9.0.1.1039" , Name, SdProdVersionTbl.VersionStatus.Legacy, "9.0 SP1"),
                new SdProdVersion(ShortName, "9.0.0.1135" , Name, SdProdVersionTbl.VersionStatus.Legacy, "9.0"),

                new SdProdVersion(ShortName, "8.0.5.1021" , Name, SdProdVersionTbl.VersionStatus.Legacy, "8.0 SP5"), 
                new SdProdVersion(ShortName, "8.0.4.1840" , Name, SdProdVersionTbl.VersionStatus.Legacy, "8.0 SP4"), 
                new SdProdVersion(ShortName, "8.0.3.1747" , Name, SdProdVersionTbl.VersionStatus.Legacy, "8.0 SP3"), 
                new SdProdVersion(ShortName, "8.0.2.1646" , Name, SdProdVersionTbl.VersionStatus.Legacy, "8.0 SP2"), 
                new SdProdVersion(ShortName, "8.0.1.1518" , Name, SdProdVersionTbl.VersionStatus.Legacy, "8.0 SP1"),
                new SdProdVersion(ShortName, "8.0.0.1318" , Name, SdProdVersionTbl.VersionStatus.Legacy, "8.0"),
                new SdProdVersion(ShortName, "7.5" , Name, SdProdVersionTbl.VersionStatus.Legacy),
                new SdProdVersion(ShortName, "7.0" , Name, SdProdVersionTbl.VersionStatus.Legacy),
                new SdProdVersion(ShortName, "7.0" , Name, SdProdVersionTbl.VersionStatus.Legacy),
                new SdProdVersion(ShortName, "6.0" , Name, SdProdVersionTbl.VersionStatus.DocOnly),
                new SdProdVersion(ShortName, "5.0" , Name, SdProdVersionTbl.VersionStatus.DocOnly),
                new SdProdVersion(ShortName, "4.0" , Name, SdProdVersionTbl.VersionStatus.DocOnly),
            };
        }

        //
        //Returns MDAC versions EV supported
        //
        public static Dictionary<string, string> MDACAllowedVersion()
        {
            // Keys are version strings as reported and values are display labels, so a lookup by
            // the reported string gives the label, e.g. "2.61" gives "2.6 SP1". Indexer assignment
            // means a repeated key would overwrite the earlier entry rather than throw.
            var EVMDACVersionSupportedList = new Dictionary<string, string>();
            EVMDACVersionSupportedList["2.6"] = "2.6";
            EVMDACVersionSupportedList["2.61"] = "2.6 SP1";
            EVMDACVersionSupportedList["2.62"] = "2.6 SP2";

            EVMDACVersionSupportedList["2.7"] = "2.7";
            EVMDACVersionSupportedList["2.71"] = "2.7 SP1";

            EVMDACVersionSupportedList["2.8"] = "2.8";
            EVMDACVersionSupportedList["2.81"] = "2.8 SP1";
            EVMDACVersionSupportedList["2.82"] = "2.8 SP2";

            EVMDACVersionSupportedList["6.1.7601.17514"] = "6";
            return EVMDACVersionSupportedList;
        }

        //
        //Read INI file
        //
        public static string ReadINIKey(string iniPath, string section, string keyName)
        {
            // Declared outside the try so that the finally block can close the reader even when
            // reading throws partway through the file.
            TextReader tr = null;
            // Stays empty when the file does not exist, when no line matches, or when an exception
            // is caught before a match.
            string val = string.Empty;
            if (File.Exists(iniPath))
            {
                try
                {
                    tr = new StreamReader(iniPath);
                    string lineValue = tr.ReadLine();
                    string[] keyValue = null;
                    string Secval = null;
                    // The whole file is scanned and val is overwritten on each match, so the last
                    // matching line wins, e.g. two "Port=" lines in the requested section return
                    // the second value.
                    while (lineValue != null)
                    {
                        // Only truly empty lines are skipped; a line holding just spaces falls
                        // through to key parsing.
                        if (lineValue != "")
                        {
                            // A header is recognised only when the brackets are the very first and
                            // last characters, so leading or trailing whitespace makes the line
                            // parse as a key instead.
                            if (lineValue.StartsWith("[") && lineValue.EndsWith("]"))
                            {
                                // Secval holds the bracketed name of the current section, and each
                                // header replaces it. Section names are compared case-sensitively.
                                Secval = lineValue.Substring(1, lineValue.Length - 2);
                            }
                            else
                            {
                                // The count of 2 keeps any later '=' in the value, so "Path=a=b"
                                // gives key "Path" and value "a=b". Neither part is trimmed, so
                                // "Path = x" has key "Path " and will not match "Path". A matching
                                // line with no '=' has one element, so reading keyValue[1] throws
                                // and the catch logs it.
                                keyValue = lineValue.Split(new Char[] { '=' }, 2);
                                // Secval names the section the line belongs to. Lines before any
                                // header count as section "default", and only keys in the
                                // requested section can supply the value.
                                if (Secval == null)
                                {
                                    Secval = "default";
                                }

                                // Both the key and the section are compared with ordinal,
                                // case-sensitive Equals.
                                if (keyValue[0].Equals(keyName) && Secval.Equals(section))
                                {
                                    val = keyValue[1];
                                }
                            }
                        }
                        lineValue = tr.ReadLine();
                    }
                }
                catch (Exception e)
                {
                    // This method gets no Db argument, so it opens its own from the application to
                    // log; ToString puts the exception type, message and stack into the Error
                    // entry.
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        var entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Error, e.ToString());
                        entry.Write(db);
                    }
                }
                finally
                {
                    if (tr != null)
                    {
                        // Runs on both the normal and the failing path, so the file handle is
                        // released either way.
                        tr.Close();
                    }
                }
            }
            return val;
        }

        //
        //Get SQL Db details from Registry
        //
        public static CommonDb GetSqlDb(Db db)
        {
            try
            {
                // Server name and database name are read from the same registry key in the live
                // system view; if either is absent, null is returned without opening anything.
                StRegValue svr = StRegValue.LookupByPath(db, @"HKEY_LOCAL_MACHINE\Software\KVS\Enterprise Vault\Directory\DirectoryService", "SQLServer Name", SystemView.Live);
                StRegValue dsdb = StRegValue.LookupByPath(db, @"HKEY_LOCAL_MACHINE\Software\KVS\Enterprise Vault\Directory\DirectoryService", "Database Name", SystemView.Live);
                if ((svr == null || !svr.Exists) ||
                    (dsdb == null || !dsdb.Exists))
                    return null;

                // Any exception from opening the connection is caught below, logged with its
                // message only, and turned into a null result.
                var SqlDB = new CommonDb(Help.DBType.MSSQL);
                SqlDB.Open(svr.Value, dsdb.Value, null, null);
                return SqlDB;

            }
            catch (Exception e)
            {
                (new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Error, e.Message)).Write(db);
            }
            return null;
        }

        //
        //Get SQL Db details from  servername
        //
        public static CommonDb GetSqlDb(Db db, string SQLServer)
        {
            try
            {
                CommonDb SqlDB = new CommonDb(Help.DBType.MSSQL);
                // Connects to "master", so the server is reachable without knowing any application
                // database; failures are logged and give null.
                SqlDB.Open(SQLServer, "master", null, null);
                return SqlDB;
            }
            catch (Exception e)
            {
                (new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Error, e.Message)).Write(db);
            }
            return null;
        }

        //
        //Get Config DB connection from SDProdVar Table
        //
        public static CommonDb GetConfigDb(Db db, string Product)
        {
            string ConfigDbVarName = string.Empty;
            string SqlServerVarName = string.Empty;

            // Variable names are built from the product, e.g. Product "EV" reads "EV.DBInstance"
            // and "EV.SQLServer", both looked up under that product.
            ConfigDbVarName = SdProdVar.Get<string>(db, string.Format("{0}.DBInstance", Product), Product);
            SqlServerVarName = SdProdVar.Get<string>(db, string.Format("{0}.SQLServer", Product), Product);

            // Null is returned only when both values are missing or empty; if just one is set, the
            // open below goes ahead with the other as given.
            if (string.IsNullOrEmpty(SqlServerVarName) && string.IsNullOrEmpty(ConfigDbVarName))
            {
                (new CmdLogEntry(new ObjectName("GetConfigdb"), SdCmdLogTbl.EntryType.Summary, "Sql Server and Config database entry could not be found from SDProdVar table")).Write(db);
                return null;
            }
            // There is no try here, so an exception from Open reaches the caller, unlike
            // GetCustomerDb which logs and returns null.
            CommonDb ConfigDb = new CommonDb(Help.DBType.MSSQL);
            ConfigDb.Open(SqlServerVarName, ConfigDbVarName, null, null);
            return ConfigDb;
        }

        //
        //Get Customer Db
        //
        public static CommonDb GetCustomerDb(Db db, string Product)
        {
            // Repeats the GetConfigDb lookup, but inside a try so that any failure is logged as a
            // Summary entry with its message and null is returned.
            try
            {
                string ConfigDbVarName = string.Empty;
                string SqlServerVarName = string.Empty;
                ConfigDbVarName = SdProdVar.Get<string>(db, string.Format("{0}.DBInstance", Product), Product);
                SqlServerVarName = SdProdVar.Get<string>(db, string.Format("{0}.SQLServer", Product), Product);
                if (string.IsNullOrEmpty(SqlServerVarName) && string.IsNullOrEmpty(ConfigDbVarName))
                {
                    (new CmdLogEntry(new ObjectName("GetConfigdb"), SdCmdLogTbl.EntryType.Summary, "Sql Server and Config database entry could not be found from SDProdVar table")).Write(db);
                    return null;
                }
                CommonDb ConfigDb = new CommonDb(Help.DBType.MSSQL);
                ConfigDb.Open(SqlServerVarName, ConfigDbVarName, null, null);
                // The format string has no placeholder, so the query text is used literally; it
                // selects the catalog names of customer rows whose Type is not 52.
                string query = string.Format("Select InitialCatalog from tblCustomer where Type!=52;", ConfigDb);
                DataTable dtCust = Sql.ExecuteRows(ConfigDb, query);
                // A null table or zero rows means no customer database can be chosen, so the
                // method logs and returns null.
                if (dtCust == null || dtCust.Rows.Count == 0)
                {
                    (new CmdLogEntry(new ObjectName("GetCustomerDb"), SdCmdLogTbl.EntryType.Summary, "Customer DB could not be found.")).Write(db);
                    return null;
                }
                CommonDb CustomerDb = new CommonDb(Help.DBType.MSSQL);
                // Only the first row's first column is used, so with several customers the first
                // returned catalog is opened, on the same server as the config database.
                CustomerDb.Open(SqlServerVarName, dtCust.Rows[0][0].ToString(), null, null);
                return CustomerDb;
            }
            catch (Exception e)
            {
                (new CmdLogEntry(new ObjectName("GetCustomerDb"), SdCmdLogTbl.EntryType.Summary, e.Message)).Write(db);
                return null;
            }
        }

        //
        //Converts Comma seperated string to List<string>
        //
        public static List<string> GetServerListFromCSString(string serverString)
        {
            // The result is never null: null or empty input gives an empty list.
            List<string> serverList = new List<string>();
            if (!string.IsNullOrEmpty(serverString))
            {
                // Emptiness is checked before trimming, so whitespace-only items are kept as empty
                // strings: "a, ,b," yields "a", "", "b", and the trailing empty item is dropped.
                string[] serverArray = serverString.Split(',');
                if (serverArray != null && serverArray.Length > 0)
                {
                    foreach (string srv in serverArray)
                    {
                        if (!string.IsNullOrEmpty(srv))
                        {
                            serverList.Add(srv.Trim());
                        }
                    }
                }
            }
            return serverList;
        }



        //
        //WMI Query to check if VM
        //
        public static bool WMIQuery(string vmType)
        {
            // Stays false for a vmType matching neither case, for a missing marker, and when the
            // WMI query throws a ManagementException.
            bool isVM = false;
            ManagementObjectSearcher search = null;
            try
            {
                switch (vmType)
                {
                    case "VMWARE":
                        string serNumberVMWare = string.Empty;

                        // Only the first BIOS instance is read, because the loop breaks after one;
                        // if the query returns none, the serial stays empty and the result is
                        // false.
                        search = new ManagementObjectSearcher(@"root\CIMV2", "SELECT SerialNumber FROM Win32_BIOS");
                        foreach (ManagementObject queryObj in search.Get())
                        {
                            serNumberVMWare = queryObj["SerialNumber"].ToString();
                            break;
                        }
                        // ToLower makes the prefix test case-insensitive, so "VMware-56 4d ..."
                        // matches.
                        if (serNumberVMWare.ToLower().StartsWith("vmware-"))
                        {
                            isVM = true;
                        }
                        break;
                    case "HYPERV":
                        string serNumberHyperV = string.Empty;
                        // The "HYPERV" case tests the first baseboard's Manufacturer, not a serial
                        // number, despite the variable name.
                        search = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Manufacturer FROM Win32_BaseBoard");
                        foreach (ManagementObject queryObj in search.Get())
                        {
                            serNumberHyperV = queryObj["Manufacturer"].ToString();
                            break;
                        }
                        //Microsoft Corporation
                        if (serNumberHyperV.ToLower().StartsWith("microsoft"))
                        {
                            isVM = true;
                        }
                        break;
                }
            }
            catch (ManagementException e)
            {
                // Only ManagementException is caught; any other exception, such as one from
                // ToString on a null property, reaches the caller.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    var entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Error, e.ToString());
                    entry.Write(db);
                }
            }
            return isVM;
        }

        //
        //Add FlowDocView
        //
        public static void AddFlowDocView(Db db, string Lookupname, string FlowDocPath, string ViewPath)
        {
            // Used as the owner name when the view is written.
            ObjectName on = new ObjectName("EVUtils.AddFlowDocView");

            // The flow document text is read from a resource of this executing assembly; Write
            // returns the new row id, and the view must be written after it because it refers to
            // that id.
            long contentId = new FlowDoc(Lookupname, SdResource.GetString(Assembly.GetExecutingAssembly(), FlowDocPath), new ObjectName()).Write(db);
            new FlowDocView(on, ViewPath, contentId).Write(db);
        }

        //
        //Create HTML doc
        //
        public static string CreateHTMLDoc(string HTMLstring, string FileName)
        {
            //
            //The html file is stored in the application's private temp folder.
            //

            string HTMLFileName = Path.Combine(App.Current.PrivateTempDir, string.Format("{0}.html", FileName));
            var tab = "\t";

            // Wraps the caller's fragment, inserted as is without escaping, in html and body tags,
            // with a tab before the body tags.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<html>");

            builder.AppendLine(tab + "<body>");
            builder.AppendLine(HTMLstring);
            builder.AppendLine(tab + "</body>");


            builder.AppendLine("</html>");
            // The target is PrivateTempDir plus FileName plus ".html", e.g. "report" gives
            // "<temp>\report.html". An existing file is appended to, so a second call with the
            // same name adds a second complete html document after the first.
            StreamWriter sw = null;

            //appending always
            if (System.IO.File.Exists(HTMLFileName))
            {
                sw = File.AppendText(HTMLFileName);
            }
            else
            {
                sw = File.CreateText(HTMLFileName);
            }

            // WriteLine adds one more line break after the builder's own final one.
            sw.WriteLine(builder.ToString());
            sw.Flush();
            sw.Close();
            return HTMLFileName;

        }


        //
        // Writes the HTML string to file
        //
        public static string WriteHTML(string HTMLstring, string FileName)
        {
            //
            //The html file is stored in the application's private temp folder.
            //

            string HTMLFileName = Path.Combine(App.Current.PrivateTempDir, string.Format("{0}.html", FileName));

            // Uses the same path and append rule as CreateHTMLDoc but writes the string without
            // any wrapper, so repeated calls add fragments to one file.
            StreamWriter sw = null;

            //appending always
            if (System.IO.File.Exists(HTMLFileName))
            {
                sw = File.AppendText(HTMLFileName);
            }
            else
            {
                sw = File.CreateText(HTMLFileName);
            }

            sw.WriteLine(HTMLstring);
            sw.Flush();
            sw.Close();
            return HTMLFileName;

        }

        //
        //Add FlowDocView
        //
        public static void AddFlowDocCreateClassView(Db db, string Lookupname, string CreateClass, string FlowDocPath, string ViewPath)
        {
            // Uses the same owner name as AddFlowDocView.
            ObjectName on = new ObjectName("EVUtils.AddFlowDocView");
            // The assembly is loaded by file name from the execution directory; LoadFrom throws if
            // the file cannot be loaded.
            string dllPath = System.IO.Path.Combine(App.Current.ExecutionDir, "EVUi3.dll");
            Assembly ass = Assembly.LoadFrom(dllPath);
            if (ass == null)
                return;
            // CreateQualifiedName gives "CreateClass, <assembly full name>"; Type.GetType returns
            // null when the type is not found, and then nothing is written.
            var AssemblyQualifiedName = Assembly.CreateQualifiedName(ass.FullName, CreateClass);
            Type t = Type.GetType(AssemblyQualifiedName);
            if (t == null)
                return;
            // This FlowDoc overload records the resolved type's assembly-qualified name along with
            // the resource text; the view is then written with the returned id.
            long contentId = new FlowDoc(Lookupname, on, t.AssemblyQualifiedName, SdResource.GetString(Assembly.GetExecutingAssembly(), FlowDocPath)).Write(db);

            new FlowDocView(on, ViewPath, contentId).Write(db);
        }


        //
        //Write DataTable to File
        //
        public static void WriteToFile(DataTable dt, string filename)
        {
            // When the file exists, a line of '=' characters is written first so each appended
            // table is visibly separated from the previous one.
            StreamWriter sr = null;

            //appending always
            if (System.IO.File.Exists(filename))
            {
                sr = File.AppendText(filename);
                sr.WriteLine("====================================");
            }
            else
            {
                sr = File.CreateText(filename);
            }
            bool first = true;
            // The header row is the tab-separated column names; `first` suppresses a tab before
            // the first name, and the same pattern is used for each data row.
            foreach (DataColumn dc in dt.Columns)
            {
                if (!first)
                    sr.Write("\t");
                sr.Write(dc.ColumnName);
                first = false;

            }
            // The header ends with a bare "\n", while data rows end with WriteLine, which uses
            // Environment.NewLine.
            sr.Write("\n");
            foreach (DataRow dr in dt.Rows)
            {
                first = true;
                foreach (DataColumn dc in dt.Columns)
                {
                    if (!first)
                        sr.Write("\t");
                    // Values are written via ToString, so DBNull becomes an empty string; tabs or
                    // line breaks inside a value are not escaped and will shift columns or rows.
                    sr.Write(dr[dc].ToString());
                    first = false;
                }
                sr.WriteLine();
            }
            sr.Flush();
            sr.Close();
        }

        //
        // Maps a version string to its version type
        //
        public static EVVersionType GetEVVersionType(string version)
        {
            string[] versionArray = null;
            int EVbuildNumber = 0;
            try
            {
                // A null version throws here, and the catch returns Unknown.
                versionArray = version.Split(new Char[] { '.' });
                if (versionArray == null || versionArray.Length <= 0)
                {
                    return EVVersionType.Unknown;
                }
                // A two-part version is treated as the base release, e.g. "9.0" gives EV9.
                // Otherwise the third part picks the service pack: "10.0.4.1121" splits to
                // "10","0","4","1121", gives 4, and maps to EV10_SP4. A non-numeric third part
                // makes int.Parse throw, which gives Unknown.
                if (versionArray.Length < 3)
                {
                    EVbuildNumber = 0;
                }
                else
                {
                    EVbuildNumber = int.Parse(versionArray[2]);
                }

                // Only the first part chooses the family and the second part is ignored, so
                // "9.5.2" maps to EV9_SP2; a first part such as "7" gives Unknown.
                switch (versionArray[0])
                {
                    case "8":
                        switch (EVbuildNumber)
                        {
                            case 0:
                                return EVVersionType.EV8;
                            case 1:
                                return EVVersionType.EV8_SP1;
                            case 2:
                                return EVVersionType.EV8_SP2;
                            case 3:
                                return EVVersionType.EV8_SP3;
                            case 4:
                                return EVVersionType.EV8_SP4;
                            case 5:
                                return EVVersionType.EV8_SP5;
                        }
                        // A third part outside the listed cases, e.g. "8.0.6" or "11.0.1", leaves
                        // the switch and reaches the final Unknown.
                        break;
                    case "9":
                        switch (EVbuildNumber)
                        {
                            case 0:
                                return EVVersionType.EV9;
                            case 1:
                                return EVVersionType.EV9_SP1;
                            case 2:
                                return EVVersionType.EV9_SP2;
                            case 3:
                                return EVVersionType.EV9_SP3;
                            case 4:
                                return EVVersionType.EV9_SP4;
                            case 5:
                                return EVVersionType.EV9_SP5;
                        }
                        break;
                    case "10":
                        switch (EVbuildNumber)
                        {
                            case 0:
                                return EVVersionType.EV10;
                            case 1:
                                return EVVersionType.EV10_SP1;
                            case 2:
                                return EVVersionType.EV10_SP2;
                            case 3:
                                return EVVersionType.EV10_SP3;
                            case 4:
                                return EVVersionType.EV10_SP4;
                        }
                        break;
                    case "11":
                        switch (EVbuildNumber)
                        {
                            case 0:
                                return EVVersionType.EV11;
                        }
                        break;
                    default:
                        return EVVersionType.Unknown;
                }

            }
            catch (Exception)
            {
                return EVVersionType.Unknown;
            }

            return EVVersionType.Unknown;
        }

        public static string GetAdminServiceUser(Db db)
        {
            try
            {
                // Looks up the service record by its service name; LogonAs is returned as stored,
                // and an empty string comes back when the record is absent or any exception
                // occurs.
                Alvovio.Diag.Tables.Service eVAdminService = Alvovio.Diag.Tables.Service.Lookup(db, "EnterpriseVaultAdminService");
                if (eVAdminService != null)
                    return eVAdminService.LogonAs;
            }
            catch
            {
            }
            return string.Empty;
        }

        internal static TestResultEx AddTestEX(List<RptKb> ExKBs, TestsSingleCol tests, SdRptTbl.StatusType CellStatus, string ResultTitle)
        {
            // The result is titled ResultTitle with "EV" as the second constructor argument;
            // Result is set to the same title, and the given KB list and tests are attached.
            TestResultEx resultsCore = new TestResultEx(ResultTitle, "EV");

            try
            {
                resultsCore.Kbs = ExKBs;
                resultsCore.Tests = tests;
                resultsCore.Result = ResultTitle;
            }
            catch
            { }
            return resultsCore;
        }
    }

    /// <summary>
    /// Reads registry data on a named computer through the WMI StdRegProv class. Construct one per
    /// computer, which connects at once and throws if the connection fails; after that, each getter
    /// and enumerator uses the class bound in the constructor.
    /// </summary>
    public class WMIRegHelper
    {
        // Registry hives
        public enum RegHive : uint
        {
            /// <summary>
            /// Values are passed unchanged as hDefKey in every StdRegProv call.
            /// </summary>
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_CURRENT_CONFIG = 0x80000005
        }

        // Registy data type
        public enum RegType : int
        {
            /// <summary>
            /// Codes of the kind returned in the DataTypes array from EnumValues, so callers can
            /// compare entries against these members.
            /// </summary>
            REG_SZ = 1,
            REG_EXPAND_SZ = 2,
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_MULTI_SZ = 7
        }
        /// <summary>
        /// Both are set in the constructor; IsConnected reads MgtScope, and every registry call
        /// goes through RegMgtClass.
        /// </summary>
        private ManagementScope MgtScope = null;
        private ManagementClass RegMgtClass = null;

        /// <summary>
        /// With bWow64 set, the context requests the 32-bit registry view and requires it;
        /// otherwise it requests the 64-bit view. The same context goes into both the connection
        /// options and the options used to bind the class.
        /// </summary>
        public WMIRegHelper(string CompName, bool bWow64 = false)
        {
            ManagementNamedValueCollection namedValues = new ManagementNamedValueCollection();

            // Specify the architecture for the regsitry operations, otherwise WMI will auto-detect and set it for you
            if (bWow64)
            {
                namedValues.Add("__ProviderArchitecture", 32);
                namedValues.Add("__RequiredArchitecture", true);
            }
            else
            {
                namedValues.Add("__ProviderArchitecture", 64);
            }

            ObjectGetOptions objGetOptions = new ObjectGetOptions(namedValues);
            ConnectionOptions targetConnOptions = new ConnectionOptions();
            targetConnOptions.Context = namedValues;

            // Connect to the remote computer's registry
            this.MgtScope = new ManagementScope("\\\\" + CompName + "\\root\\default", targetConnOptions);
            this.MgtScope.Connect();
            try
            {
                // If binding fails with InvalidNamespace, the message is printed to the console
                // and the scope and class are set up again once under a second namespace; any
                // other ManagementException is rethrown.
                this.RegMgtClass = new ManagementClass(this.MgtScope, new ManagementPath("StdRegProv"), objGetOptions);
            }
            catch (ManagementException mExp)
            {
                System.Console.Out.WriteLine("exception = " + mExp.Message);
                if (mExp.ErrorCode == ManagementStatus.InvalidNamespace)
                {
                    this.MgtScope = new ManagementScope("\\\\" + CompName + "\\root\\cmiv2", targetConnOptions);
                    this.MgtScope.Connect();
                    this.RegMgtClass = new ManagementClass(this.MgtScope, new ManagementPath("StdRegProv"), objGetOptions);
                }
                else
                {
                    throw mExp;
                }
            }
        }

        /// <summary>
        /// Success is judged only by sValue being non-null, not by ReturnValue; a missing value
        /// gives false with an empty string.
        /// </summary>
        public bool GetStringValue(RegHive regHive, string regKey, string regValue, out string value)
        {
            // Get input parameters for the method
            ManagementBaseObject inParams = this.RegMgtClass.GetMethodParameters("GetStringValue");

            // Fill the input parameters
            inParams["hDefKey"] = regHive;
            inParams["sSubKeyName"] = regKey;
            inParams["sValueName"] = regValue;

            // Execute the method
            ManagementBaseObject outParams = this.RegMgtClass.InvokeMethod("GetStringValue", inParams, null);

            if (outParams.Properties["sValue"].Value != null)
            {
                value = outParams.Properties["sValue"].Value.ToString();
                return true;
            }
            else
            {
                value = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// The DWORD comes back boxed as uint and is widened to long, so large values stay
        /// positive, e.g. 0xFFFFFFFF gives 4294967295; a null uValue gives false and 0.
        /// </summary>
        public bool GetDWORDValue(RegHive regHive, string regKey, string regValue, out long value)
        {
            ManagementBaseObject inParams = RegMgtClass.GetMethodParameters("GetDWORDValue");

            // Fill the input parameters
            inParams["hDefKey"] = regHive;
            inParams["sSubKeyName"] = regKey;
            inParams["sValueName"] = regValue;

            // Execute the method
            ManagementBaseObject outParams = this.RegMgtClass.InvokeMethod("GetDWORDValue", inParams, null);

            if (outParams.Properties["uValue"].Value != null)
            {
                value = (uint)outParams.Properties["uValue"].Value;
                return true;
            }
            else
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns the subkey names of regKey, or an empty array, never null, when the provider
        /// returns no names; exceptions are not caught here.
        /// </summary>
        public string[] EnumKeys(RegHive regHive, string regKey)
        {
            ManagementBaseObject inParams = RegMgtClass.GetMethodParameters("EnumKey");

            // Fill the input parameters
            inParams["hDefKey"] = regHive;
            inParams["sSubKeyName"] = regKey;

            // Execute the method
            ManagementBaseObject outParams = this.RegMgtClass.InvokeMethod("EnumKey", inParams, null);

            if (outParams.Properties["sNames"].Value != null)
            {
                return outParams.Properties["sNames"].Value as string[];
            }
            else
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Unlike the other calls, this one checks ReturnValue and succeeds only when it is 0;
        /// Names and DataTypes then correspond index by index. Any exception gives false with both
        /// outputs null.
        /// </summary>
        public bool EnumValues(RegHive regHive, string regKey, out string[] Names, out int[] DataTypes)
        {
            bool ret = false;
            Names = null;
            DataTypes = null;

            try
            {
                ManagementBaseObject inParams = RegMgtClass.GetMethodParameters("EnumValues");

                // Fill the input parameters
                inParams["hDefKey"] = regHive;
                inParams["sSubKeyName"] = regKey;

                // Execute the method
                ManagementBaseObject outParams = this.RegMgtClass.InvokeMethod("EnumValues", inParams, null);

                if (outParams.Properties["ReturnValue"].Value != null)
                {
                    if (Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                    {
                        Names = outParams["sNames"] as string[];
                        DataTypes = outParams["Types"] as int[];

                        ret = true;
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        public bool IsConnected
        {
            get
            {
                // True only when the scope exists and reports an open connection.
                return (MgtScope != null && MgtScope.IsConnected);
            }
        }

        /// <summary>
        /// Lists the files of directory on computerName with an associators query in root\cimv2 and
        /// returns the version property of the file whose FileName, the name without extension,
        /// matches; the last match wins. The directory is inserted into the query text as is, so
        /// callers must pass it already escaped for a quoted WQL literal. Any error gives an empty
        /// string.
        /// </summary>
        public string GetRemoteFileInfo(string computerName, string directory, string filenameWithoutExtention)
        {
            string retval = string.Empty;
            string dir = directory;
            string oqString = @"ASSOCIATORS OF {Win32_Directory='" + dir + @"'} " + @"WHERE AssocClass=CIM_DirectoryContainsFile " + @"ResultClass=CIM_DataFile ResultRole=PartComponent Role=GroupComponent";
            string computerNameNew = computerName;
            string scopeString = "\\root\\cimv2";

            // Other parameters that can go in as arguments for the ManagementScope object
            ConnectionOptions options = new ConnectionOptions();

            try
            {
                // Default ConnectionOptions carry no explicit credentials, so the connection uses
                // the current process identity.
                ManagementScope scope = new ManagementScope(@"\\" + computerNameNew + scopeString, options);
                RelatedObjectQuery query = new RelatedObjectQuery(oqString);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                ManagementObjectCollection queryResults = searcher.Get();

                foreach (ManagementObject file in queryResults)
                {
                    // Equals compares the name exactly, including letter case.
                    if (file["FileName"].Equals(filenameWithoutExtention))
                    {
                        retval = file["version"].ToString();
                    }
                }
            }
            catch
            {
            }

            return retval;
        }
    }
}
