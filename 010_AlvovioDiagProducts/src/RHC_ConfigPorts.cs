/*
 * Checks that the console's configured network ports are held by the expected processes. It reads
 * the configured ports, the recorded connections and the IIS settings from the diagnostic
 * database, and adds one report test per result. Run walks each configured port of the "SEPM"
 * product and skips the IIS entries. Database ports go through a check of which database engine
 * the console uses, and other ports use a count-only check on Windows 2000. For console version
 * 11.x, Run then finds the IIS virtual directories under the install folder and compares their
 * plain and secure bindings with the configured IIS port. Many lookup and query failures become
 * error or warning tests, or debug-log lines, instead of exceptions.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using IISDir = Alvovio.Diag.Tables.IISDir;

namespace Alvovio.Diag.Products
{
    public class RHC_ConfigPorts : Reporter
    {
        public override string TitleForReporting
        {
            get { return "Are Endpoint Protection Console ports correctly configured?"; }
        }
           
        public override string ShortName { get { return "EPConsole"; } }
        public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.Config; } }

        public override string Overview
        {
            get
            {
                return "";
            }
        }

        public override string Problem { get { return string.Empty; } }

        public override string Title
        {
            get
            {
                // Only Ok and Error get a formatted title. Any other status, such as Warning or
                // Unknown, returns the bare unknown-title key without formatting.
                if (Status == SdRptTbl.StatusType.Ok)
                    return LtString.Format("EPConsole_RHC_ConfigPortsTitle_LT" , "EPConsole_LT");
                else if (Status == SdRptTbl.StatusType.Error)
                    return LtString.Format("EPConsole_RHC_ConfigPortsTitleNot_LT" , "EPConsole_LT");
                else
                    return "EPConsole_RHC_ConfigPortsUnknown_LT";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>
                {
                    NewKb("EPConsole_RHC_ConfigPorts_KBTitle1_LT", 0, "" , "HOWTO81103" )
                };
            }
        }

        public override SdCmdTbl.Status Run()
        {
            // Ports are looked up under the product name "SEPM", while every test key below uses
            // the "EPConsole" prefix.
            List<SEPMConfigPort> ports = SEPMConfigPort.LookupProductConfigPorts(Db, "SEPM");
            SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, Diag.Framework.App.Current.ExecutionDir );

            foreach (SEPMConfigPort port in ports)
            {
                // IIS ports are not matched against connections here. The configured IIS port is
                // checked against IIS bindings by ChkIISPort instead, and only for version 11.x.
                if (port.PortName.StartsWith("EPCCP_IIS"))
                    continue;
                // Database ports always take the full process check, even on Windows 2000, and
                // only when the console's DBUsed setting names that engine. This keeps a SQL
                // Server port from being reported missing on an install that uses the embedded
                // database.
                if (port.PortName.StartsWith("EPCCP_SQLDbServ_LT"))
                    ChkSqlServerPort(port , "Sql Server" );
                else if (port.PortName.StartsWith("EPCCP_SyvenorEmbeddedDb_LT"))
                    ChkSqlServerPort(port , "Sybase" );
                else if (sys.OsType == SdOs.OsType.Windows2000)
                    ChkConfigPort2000(port);
                else
                    ChkConfigPort(port);
            }

            string prodversion = SdProd.GetVersion(Db, "EPConsole");

            if (prodversion.StartsWith("11.")) //if EPSM version is 11.x then do IIS port check
                ChkIISPort();

            return SdCmdTbl.Status.Success;
        }

        /// <summary>
        /// Looks up the EPConsole product variable named DBUsed and runs the port check only when
        /// its value starts with the given engine name. For example, a value of "Sql Server 2005"
        /// matches "Sql Server". A missing variable adds no test. Any exception is swallowed, so no
        /// test is added for that port.
        /// </summary>
        void ChkSqlServerPort(SEPMConfigPort port , string server)
        {
            try
            {
                Sql sql = new Sql(Db, SdProdVarTbl.ToString()); 

                sql.Where.And(SdProdVarTbl.ShortNameFK , "EPConsole");
                sql.Where.And(SdProdVarTbl.LookupName, "DBUsed");
                SdProdVar psVar = SdProdVar.Lookup(sql);
                if( psVar != null && psVar.Value.StartsWith(server ) )
                {
                    ChkConfigPort(port);
                }
            }
            catch (Exception ) {}
        }

        /// <summary>
        /// Decides the outcome in a fixed order. The result is Ok when any process on the port
        /// matches the expected exe. It is "no app" when the query returned no rows or threw. It is
        /// "different app" for a local port held by another process, and "remote app" otherwise. An
        /// optional port turns each failing result from an error into a warning.
        /// </summary>
        void ChkConfigPort(SEPMConfigPort port)
        {
            bool Optional_Config = port.UseType == SEPMConfigPortsTbl.UseType.Optional ;
            bool Same_Port = port.PortSide.Equals("LocalPort_LT");
            bool foundOK = false;
            bool notFound = false;
            string actualExe = string.Empty;

            try
            {
                // The column name is built as PortSide plus "H", so "LocalPort_LT" queries column
                // LocalPort_LTH. String values have their quotes doubled, and the integer port is
                // formatted directly.
                string sql = string.Format("SELECT DISTINCT p.ProcessName_LTH FROM ProcessTbl p, NetworkRowTbl t WHERE p.ProcessID_LTH = t.ProcessId_LTH AND t.Protocol_LTH='{0}' AND t.{1}='{2}' AND t.State_LTHD='{3}'", EscapeSql(port.PortType), port.PortSide + "H",  port.Port, EscapeSql(port.PortState));

                // Throw.On makes database errors raise an exception. The catch below turns that
                // into the "no app" result.
                System.Data.DataTable data = Sql.ExecuteRows(Db, sql, DbException.Throw.On);
                if (data != null && data.Rows.Count > 0)
                {
                    string app = port.OwningExe;
                    // The extension is cut from the expected exe, e.g. "sem.exe" becomes "sem",
                    // because process names are stored without it. A name with no dot, such as
                    // "System", is compared as it is.
                    int exeIndex = port.OwningExe.LastIndexOf('.');

                    if (exeIndex != -1)
                    {
                        app = port.OwningExe.Remove(exeIndex);
                    }

                    // Process names are compared case-insensitively. When several processes
                    // differ, actualExe keeps only the last one read before a match or the end of
                    // the rows.
                    foreach (System.Data.DataRow row in data.Rows)
                    {
                        if (app.ToLower().CompareTo(row[0].ToString().ToLower()) == 0)
                        {
                            foundOK = true;
                            break;
                        }
                        actualExe = row[0].ToString(); //actual port not EPSM's will show here. This is just to save it for report later.
                    }
                }
                else
                {
                    notFound = true; 
                }
            }
            catch (Exception ) { notFound = true; }

            if (foundOK)
            {
                string Ok_string = "| EPConsole_" + "RHC_ConfigPorts_TestOk_LT" + "|" + port.PortName + "|" +  port.OwningExe  + "|" +  port.Port + "|" +  port.PortState + "|";
                AddTest(new RptTestSingleCol("ConfigPorts", SdRptTbl.StatusType.Ok, Ok_string));
                return;
            }
            if (notFound) //No application using port
            {
                AddTestErrorInfo("EPConsole_" + "RHC_ConfigPorts_TestNoApp_LT", port.PortName, port.OwningExe, port.Port, port.PortState,  " ", Optional_Config);
                return;
            }
            // Only a local-side port can name the process that holds it instead. For a remote-side
            // mismatch, the test is reported with an empty actual-exe field.
            if (Same_Port)
            {
                AddTestErrorInfo("EPConsole_" +"RHC_ConfigPorts_TestDiffApp_LT", port.PortName, port.OwningExe, port.Port, port.PortState, actualExe, Optional_Config);
                return;
            }

            AddTestErrorInfo("EPConsole_" +"RHC_ConfigPorts_TestRemoteApp_LT", port.PortName, port.OwningExe, port.Port, port.PortState, "", Optional_Config);
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside its quoted SQL literal; for example,
        /// "a'b" becomes "a''b". A null value is returned as null, and string.Format then inserts
        /// it as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a pipe-delimited test line, with the localization key first. An optional port
        /// adds an "optional " field before the port number and is reported as a Warning; otherwise
        /// it is an Error. For example, the optional case gives "| key|name|exe|optional
        /// |80|state|actual|".
        /// </summary>
        private void AddTestErrorInfo(string textFormat, string name , string exe , int port , string State , string actualexe, bool Optional)
        {
            string errorinfo;

            if (Optional)
            {
                errorinfo = "| " + textFormat + "|" + name + "|" + exe + "|optional |" + port + "|" + State + "|" + actualexe + "|";
                AddTest(new RptTestSingleCol("ConfigPorts", SdRptTbl.StatusType.Warning, errorinfo));
                return;
            }
            else
                errorinfo = "| " + textFormat + "|" + name + "|" + exe + "|" + port + "|" + State + "|" + actualexe + "|";
            AddTest(new RptTestSingleCol("ConfigPorts", SdRptTbl.StatusType.Error, errorinfo));
        }
        /// <summary>
        /// Used on Windows 2000. It counts matching network rows without joining to processes, so
        /// it cannot check which exe owns the port. Zero rows gives Error, exactly one gives Ok,
        /// and more than one gives Warning. Unlike ChkConfigPort, a query failure here is not
        /// caught.
        /// </summary>
        void ChkConfigPort2000(SEPMConfigPort port)
        {
            string sql = string.Format("SELECT count(*) from NetworkRowTbl WHERE Protocol_LTH='{0}' AND {1}='{2}' AND State_LTHD='{3}'", EscapeSql(port.PortType),   port.PortSide + "H",  port.Port, EscapeSql(port.PortState));
            System.Data.DataTable data = Sql.ExecuteRows(Db, sql, DbException.Throw.On);
            int count = (data == null || data.Rows.Count == 0) ? 0 : Convert.ToInt32(data.Rows[0][0]);

            // count(*) always returns one row, so the branches here depend on the count value
            // rather than on the row count.
            if(count == 0 )
            {
                string info = "| " + "EPConsole_" + "RHC_ConfigPorts_Test2KNoApp_LT" + "|" + "|" + port.PortName + "|" + port.Port+ "|" + port.PortState;
                AddTest(new RptTestSingleCol("ConfigPorts", SdRptTbl.StatusType.Error,info));
                return;
            }       
            if(count == 1  )
            {
                string info = "| " + "EPConsole_" + "RHC_ConfigPorts_Test2KSingleApp_LT" + "|" + "|" + port.PortName + "|" + port.Port + "|" + port.PortState;
                AddTest(new RptTestSingleCol("ConfigPorts", SdRptTbl.StatusType.Ok, info));
                return;
            }
            else
            {
                string info = "| " + "EPConsole_" + "RHC_ConfigPorts_Test2KApp_LT" + "|" + "|" + port.PortName + "|" + port.Port + "|" + port.PortState;
                AddTest(new RptTestSingleCol("ConfigPorts", SdRptTbl.StatusType.Warning, info));
            }
        }

        /// <summary>
        /// A failed lookup of the configured IIS port adds an IISPortNotFound error test, and the
        /// method still goes on to the virtual-directory query.
        /// </summary>
        void ChkIISPort()
        {
            SEPMConfigPort configPort = null;

            try
            {
                configPort = SEPMConfigPort.LookupConfigPort(Db , "SEPM", "IIS");
            }
            catch (Exception )
            {
                AddTest(new RptTestSingleCol("IISPortNotFound", SdRptTbl.StatusType.Error, "EPConsole_" + "RHC_ConfigPorts_TestIISPortNotFound_LT"));
            }

            bool port_Same = false;

            string targetdir = FsRegMap.GetPath(Db, "EPConsole.Folder.TargetDir");
            // The search pattern is the install folder followed by \Inetpub\; and then a wildcard.
            // For example, a target dir of "C:\EP" matches Path values starting with
            // "C:\EP\Inetpub\;".
            targetdir += "\\Inetpub\\;";


            try
            {
                // ParentIdFk of each matching Path property is the row id of the IIS directory
                // that owns it. That id is passed to both binding checks.
                string sql = string.Format("select ParentIdFk from IISPropertyTbl where Name='Path' and Value LIKE '{0}%'", EscapeSql(targetdir));

                System.Data.DataTable data = Sql.ExecuteRows(Db, sql, DbException.Throw.On);

                if (data != null && data.Rows.Count > 0)
                {
                    // Each directory gets a binding test and an SSL test. The loop stops after the
                    // first directory whose binding matches, so every directory checked before it
                    // has already added a mismatch error.
                    foreach (System.Data.DataRow row in data.Rows)
                    {
                        int rowid = int.Parse(row[0].ToString());
                        port_Same = IsIISPortSame(configPort.Port, rowid, port_Same);
                        DoesIISDoSSL(configPort.Port , rowid);
                        if (port_Same)
                            break;
                    }
                }
                else
                {
                    // No matching virtual directory is an error, and the test shows the search
                    // path that was used.
                    string test = "| EPConsole_" + "RHC_ConfigPorts_TestIISNoVD_LT" + "|" + targetdir;
                    AddTest(new RptTestSingleCol("IISVDtest", SdRptTbl.StatusType.Error, test));
                }   
            }
            catch (Exception exp)
            {
                Diag.Framework.DebugLog.Current.Write(DebugLog.EntryType.debug, exp.Message);
            }
        }

        /// <summary>
        /// Returns the incoming flag, or true when this directory's ServerBindings port equals the
        /// configured port, and adds an Ok or Error test to match. If the property lookup or the
        /// number parsing throws, only a debug line is logged. In that case no test is added and
        /// the incoming flag is returned unchanged.
        /// </summary>
        private bool IsIISPortSame(int port, int dirRowId, bool iisPorstSame)
        {
            bool same = iisPorstSame;

            try
            {
                IISDir dir = IISDir.LookupByRowId(Db, dirRowId);
                IISProperty prop = dir.LookupProperty(Db, "ServerBindings", true);
                // Bindings look like "80:" after the split, so the first segment is the port, or
                // the second after an IP address; a non-number throws and only logs.
                string[] segments = prop.Value.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                int serverport = 0;

                if (segments != null && segments.Length >= 1)
                {
                    if (!int.TryParse(segments[0], out serverport))
                        serverport = int.Parse(segments[segments.Length >= 2 ? 1 : 0]);
                    if (serverport == port)
                        same = true;
                }
                if (same)
                {
                    string test = "| EPConsole_" + "RHC_ConfigPorts_TestIISPortMatch_LT" + "|" + dir.Path + "|" + port + "|" ;
                    AddTest(new RptTestSingleCol("IISPortMatch", SdRptTbl.StatusType.Ok, test));
                }
                else
                {
                    string test = "| " + "EPConsole_" +  "RHC_ConfigPorts_TestIISPortNoMatch_LT" + "|" + port + "|" + dir.Path  + "|" + serverport + "|";
                    AddTest(new RptTestSingleCol("IISPortMatch", SdRptTbl.StatusType.Error, test));
                }


            }
            catch (Exception exp)
            {
                Diag.Framework.DebugLog.Current.Write(DebugLog.EntryType.debug, exp.Message);
            }

            return same;
        }

        /// <summary>
        /// Applies the same parsing to SecureBindings: ":443:" splits to "443", which is compared
        /// with the configured IIS port. A match adds the SSL test and returns true. No match, a
        /// missing property or a bad number each add the no-SSL test, also with status Ok, so SSL
        /// is never reported as a failure. The path is left blank if the directory lookup itself
        /// failed. The caller discards the return value.
        /// </summary>
        private bool DoesIISDoSSL(int port , int dirRowId)
        {
            IISDir dir = null;
            bool ssl = false;
            try
            {
                dir = IISDir.LookupByRowId(Db, dirRowId);
                IISProperty prop = dir.LookupProperty(Db, "SecureBindings", true);
                string[] segments = prop.Value.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (segments != null && segments.Length >= 1)
                {
                    int serverport;
                    if (!int.TryParse(segments[0], out serverport))
                        serverport = int.Parse(segments[segments.Length >= 2 ? 1 : 0]);
                    if (serverport == port)
                    {
                        string test = "| " + "EPConsole_" + "RHC_ConfigPorts_TestIISSSL_LT" + "|" + dir.Path + "|" + serverport + "|";
                        AddTest(new RptTestSingleCol("IISPortMatch", SdRptTbl.StatusType.Ok, test));
                        return true;
                    }              
                }
                
                string test1 = "| EPConsole_" +  "RHC_ConfigPorts_TestIISNoSSL_LT" + "|" + dir.Path + "|" + port + "|";
                AddTest(new RptTestSingleCol("IISPortMatch", SdRptTbl.StatusType.Ok, test1));

            }
            catch (Exception)
            {
                string test;

                if(dir != null)
                    test = "| EPConsole_" + "RHC_ConfigPorts_TestIISNoSSL_LT" + "|" + dir.Path + "|" + port + "|";
                else
                    test = "| EPConsole_" + "RHC_ConfigPorts_TestIISNoSSL_LT" + "| " + "|" + port + "|";

                AddTest(new RptTestSingleCol("IISPortMatch", SdRptTbl.StatusType.Ok, test));
            }

            return ssl;
        }
    }
}
