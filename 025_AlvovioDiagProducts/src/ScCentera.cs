/*
 * Runs CenteraPing.exe through cmd.exe against each address in the EV product's EVEMC variable and
 * stores each captured output as an EVCenteraVar record. Run acts only when EV is installed. If
 * EVEMC is empty, Run fills it from the SQL PartitionEntry table, then splits it into addresses
 * and for each one runs the ping and reads back its output file. The static counter links each
 * command's output file name to the later read, so the two calls must happen in that order with no
 * increment between them.
 */
using System;
using System.Data;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using Alvovio.Diag.Os;
using FileInfo = Alvovio.Diag.Os.FileInfo;

namespace Alvovio.Diag.Products
{
    public class ScCentera : Collector
    {
        /// <summary>
        /// Static, so it keeps increasing across every ScCentera instance and run in the process,
        /// and each address gets a distinct CenteraResult&lt;n&gt;.txt. Example: two addresses in a
        /// first run use files 1 and 2, and a second run continues at 3.
        /// </summary>
        static int counter = 0;
        public string CenteraAddress { get; set; }
        public string CenteraResult { get; set; }
        private EVCenteraVar EVEMCVar;


        public override SdCmdTbl.Status Run()
        {
            // Overwritten with Successful whenever no exception escapes, including when EV is not
            // installed or no address is configured.
            SdCmdTbl.Status ret = SdCmdTbl.Status.NotApplicable;
            try
            {
                if (SdProd.IsInstalled(Db, "EV"))
                {
                    //Get Centera server address if it was not specified at command line

                    if (string.IsNullOrEmpty(SdProdVar.Get<string>(Db, "EVEMC", "EV")))
                        SetCenteraServerVar();

                    //when running multiple collector, the rows are not updated in Database until collector finish,
                    //we keep count of the number of addresses we have tested.
                    List<string> CenteraIpAddresses = EVUtils.GetServerListFromCSString(SdProdVar.Get<string>(Db, "EVEMC", "EV"));
                    // A null or empty list leaves nothing to test and still returns Successful.
                    if (CenteraIpAddresses != null && CenteraIpAddresses.Count > 0)
                    {
                        foreach (string address in CenteraIpAddresses)
                        {
                            // Incremented before both calls, so the command and the read-back use
                            // the same number.
                            counter++;
                            CheckCenteraServerAccess(address);
                            WriteCenteraServerCheckResult(address);
                        }
                    }
                }
                ret = SdCmdTbl.Status.Successful;
            }
            catch (Exception e)
            {
                ret = SdCmdTbl.Status.FailedOther;
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message + (e.InnerException != null ? e.InnerException.ToString() : string.Empty));
            }
            return ret;
        }

        /// <summary>
        /// write the output of CenteraPing.exe to database.
        /// </summary>
        private void WriteCenteraServerCheckResult(string srv)
        {
            // Looks for the output file named with the current counter. If the command left no
            // file, nothing is recorded for this address.
            FileInfo fi = (FileInfo)FileInfo.LookupByPath(Db, Path.Combine(App.Current.PrivateTempDir, "CenteraResult" + counter.ToString() + ".txt"), SystemView.ThisOs);
            if (fi != null && fi.Exists)
            {

                EVEMCVar = new EVCenteraVar();
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "FileInfo" + fi.Attributes);
                EVEMCVar.CenteraServer = srv;
                EVEMCVar.CenteraServerResult = fi.CollectedText;
                EVEMCVar.Write(Db);
            }

        }

        /// <summary>
        /// Test Centera address. prepare command line for external command "CenteraPing.exe".  Results are written to a file in PrivateTempDir, then 
        /// read to database file
        /// </summary>
        /// <param name="centeraAddress"></param>
        private void CheckCenteraServerAccess(string centeraAddress)
        {
            try
            {
                // The address is concatenated into a cmd.exe command line, so an address
                // containing any of these cmd special characters is rejected before anything runs.
                if (centeraAddress != null && centeraAddress.IndexOfAny(new char[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' }) >= 0)
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Invalid Centera address: " + centeraAddress);
                    return;
                }

                //get path from registry
                StRegValue val = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\Install", "InstallPath", SystemView.Memory);
                // Without the EV install path in the registry, no command is built and nothing
                // runs for this address.
                if (val != null && val.Exists)
                {
                    ScExternalCmd scmd = new ScExternalCmd();
                    string cpath = scmd.SetFilePath(val.Value, "CenteraPing.exe"); //convert path to mixed-case. avoid LOWERCASE path of script executable
                    scmd.Name = "EVCenteraPing" + counter.ToString();
                    scmd.OutputFilename = "CenteraResult" + counter.ToString() + ".txt";

                    scmd.ExeName = "cmd.exe";
                    scmd.ExePath = Environment.SystemDirectory;

                    // Example: cpath C:\EV\CenteraPing.exe and address host1 give
                    // "C:\EV\CenteraPing.exe -address host1 2>" in quotes. With /S /C, cmd removes
                    // the outer quotes before running the line.
                    string runexe = string.Format(@"""{0}""", cpath + " -address " + centeraAddress + " 2>");  //redirect error messages to file

                    //runs CenteraPing in CMD
                    scmd.ExeOptions = "/S /C " + runexe;
                    scmd.RunUnrestricted = true;
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, scmd.OutputFilename);
                    scmd.FileDestination = ScExternalCmd.CollectionDestType.TempDir;
                    scmd.DirInArchive = "Misc Files";
                    scmd.Collect(this);
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message + (e.InnerException != null ? e.InnerException.ToString() : string.Empty));
            }
        }

        /// <summary>
        /// store the Centera value in SDProdVar
        /// </summary>
        private void SetCenteraServerVar()
        {
            // Does nothing when the variable is already set, and leaves it unset when the query
            // finds no servers.
            if (SdProd.IsInstalled(Db, "EV") && string.IsNullOrEmpty(SdProdVar.Get<string>(Db, "EVEMC", "EV")))
            {
                string serverString = GetCenteraServersFromSQLDB();
                if (!string.IsNullOrEmpty(serverString))
                    new SdProdVar(ShortName, "EVEMC", SdProdVarTbl.ValueType.Generic, serverString).Write(Db);
            }
        }

        /// <summary>
        /// read PartitionEntry where DeviceType =1 , extract IPAddress List, concateneate then return
        /// </summary>
        /// <returns></returns>
        private string GetCenteraServersFromSQLDB()
        {
            // Returns an empty string when no open SQL connection exists or no row matches.
            CommonDb cm = EVUtils.GetSqlDb(Db);
            List<string> list = new List<string>();
            string retval = string.Empty;

            if (cm != null && cm.IsConnectionOpen)
            {
                string q = @"SELECT DISTINCT PartitionName, IPAddressList FROM PartitionEntry WHERE DeviceType = 1;";
                DataTable dt = Sql.ExecuteRows(cm, q);
                // Each IPAddressList is added whole and the lists are joined with commas. Lists
                // "a,b" and "c" give "a,b,c", which Run splits back into addresses. DISTINCT
                // covers the name and list together, so a list shared by two partitions appears
                // twice.
                if (dt != null && dt.Rows.Count > 0)
                    foreach (DataRow dr in dt.Rows)
                        list.Add(dr["IPAddressList"].ToString());
            }

            if (list.Count > 0)
                retval = string.Join(",", list.ToArray());
            return retval;
        }

    }

    /// <summary>
    /// Holds one tested address and the text of its ping output. Run writes one record per address
    /// whose output file was found.
    /// </summary>
    public class EVCenteraVar : DbVarClass<EVCenteraVar>
    {
        private const string EVCENTERADLL = "EV.dll";

        protected override string Dll
        {
            get
            {
                return EVCENTERADLL;
            }
        }

        public string CenteraServer { get; set; }

        public string CenteraServerResult { get; set; }



    }
}
