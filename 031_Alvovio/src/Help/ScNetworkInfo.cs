/*
 * Gathers Linux network data for the diagnostics database. OnPreCollect parses ifconfig output
 * into pending NicIpTbl inserts held in _Ips, so it must run before Run for any addresses to be
 * stored. Run brackets its work with Begin and End command-log entries, inserts the queued
 * addresses, then runs six collectors in a fixed order. Each collector, apart from the resolv.conf
 * one, saves a command's output to a file in the private temp directory. It then registers that
 * file as an ScTextFile with a view path under Network and runs it directly. One exception stops
 * the remaining steps and is reported to the diag log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using System.IO;
using Alvovio.Diag.Tables;

namespace Alvovio.Help
{
namespace DC
{
    public class ScNetworkInfo : MultiThreadCollector
    {
        #region CONSTANTS 

        #endregion

        #region MULTITHREAD API

        public override void OnPreCollect()
        {
            CreateIps();
        }

        /// <summary>
        /// Parses "ifconfig -a" output, both the older "inet addr:" form and the newer "inet " form.
        /// </summary>
        private void CreateIps()
        {
            // Output is split into lines with empty ones dropped; a null result means nothing is
            // parsed and _Ips stays empty.
            string[] lines = NixCmd.StringsOut("ifconfig", "-a", StringSplitOptions.RemoveEmptyEntries);
            if(lines == null) return;

            foreach(string line in lines) {
                // Reset for every line so only inet and inet6 lines produce a row.
                Sql<NicIpTbl> sql = null;
                string[] cols = NixCmd.SplitOnWhitespace(line, StringSplitOptions.RemoveEmptyEntries);
                // The length check guarantees cols[1] exists before it is read.
                if(cols.Length > 1 && cols[0] == "inet") {
                    sql = new Sql<NicIpTbl>();
                    // "addr:10.0.0.1" (older form) or "10.0.0.1" (newer form) gives "10.0.0.1".
                    sql.AddField(NicIpTbl.Address_LTH, cols[1].Split(':').Last());
                    sql.AddField(NicIpTbl.AddressFamily_LTH, AddressFamily.InterNetwork.ToString());
                }
                else if (cols.Length > 1 && cols[0] == "inet6") {
                    sql = new Sql<NicIpTbl>();
                    // For "inet6 addr: fe80::1/64 Scope:Link" the third token is "fe80::1/64", and
                    // dropping the "/64" prefix length gives "fe80::1"; the newer form has the
                    // address second.
                    sql.AddField(NicIpTbl.Address_LTH, cols[cols[1] == "addr:" ? 2 : 1].Split('/')[0]);
                    sql.AddField(NicIpTbl.AddressFamily_LTH, AddressFamily.InterNetworkV6.ToString());
                }

                if(sql != null) {
                    // Every parsed address is marked Configured, stored both as language-appended
                    // text and as its integer value.
                    NicIpTbl.Type ipType = NicIpTbl.Type.Configured;
                    sql.AddField(NicIpTbl.Type_LTH, Language.Append(ipType.ToString()));
                    sql.AddField(NicIpTbl.TypeI, (int)ipType);
                    // Only queued here; Run performs the insert once Db is available.
                    _Ips.Add(sql);
                }
            }
        }

        public override SdCmdTbl.Status Run()
        {
            // The Begin entry goes through its own short-lived connection, separate from the
            // collector's Db.
            using(Db db = Globals.UserSdb.Current.OpenDb()) {
                SdCmdLog cmdLog = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.Begin, "ScNetworkInfo::Run()");
                cmdLog.Write(db);
            }
            // Everything up to the catch shares one try, so a failure in any collector skips all
            // collectors after it.
            try {
                
                Console.WriteLine("Collecting information on Network...");

                foreach(Sql<NicIpTbl> ip in _Ips) {
                    // Db must be set before Insert; Throw.Yes makes an insert failure raise into
                    // the catch below.
                    ip.Db = Db;
                    ip.Insert(DbException.Throw.Yes);
                }

                CollectNetworkInfo();
                CollectDNSLookup();
                CollectNetStat();
                CollectNetworkHardeningInfo();
                CollectIpTables();
                CollectNameServerInfo();
            }
            catch(Exception ex) {
                ex.ReportTo(ReportException.To.Diaglog, Db);
            }
            // Written after the try/catch, so the End entry is logged even when a step failed.
            using(Db db = Globals.UserSdb.Current.OpenDb()) {
                SdCmdLog cmdLog = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.End, "ScNetworkInfo::Run()");
                cmdLog.Write(db);
            }
            // Done is returned whether or not a step failed.
            return SdCmdTbl.Status.Done;
        }

        private void CollectNameServerInfo()
        {
            // The system file is read in place, with no temp copy and no DeleteAfterCollecting, so
            // it is never removed.
            ScTextFile sf = new ScTextFile();
            sf.Path                   = @"/etc/resolv.conf";
            sf.ExpandBy               = ExpandBy.File;
            sf.SystemView             = SystemView.Yes;

            ViewTextFile view   = new ViewTextFile();
            view.Path           = @"Os_LT\Network_LT\NameServer_LT";
            view.Source         = new ObjectName(this);
            sf.Views.Add(view);

            ScTextFiles fs = new ScTextFiles();
            fs.Items.Add(sf);
            fs.Name = "nameserver";
            fs.Groups.Add("Network");
            // Collects the file at once under this collector's name rather than queuing it.
            fs.DirectCmd(new ObjectName(this),fs.Name);
        }

        private void CollectIpTables()
        {
            // The file name is built first, but on null output nothing is written or registered.
            string[] lines = NixCmd.StringsOut("iptables", "-L", StringSplitOptions.RemoveEmptyEntries);
            string fileName = lTempDir + "/iptables";

            if(lines == null) return;

            // The false argument overwrites any file left by an earlier run.
            using(StreamWriter sw = new StreamWriter(fileName, false)) {
                foreach(string line in lines) {
                    sw.WriteLine(line);
                }
            }

            ScTextFile sf = new ScTextFile();
            sf.Path                   = fileName;
            sf.ExpandBy               = ExpandBy.File;
            sf.SystemView             = SystemView.Yes;
            // Only the temp copy is deleted once it has been collected.
            sf.DeleteAfterCollecting  = true;

            ViewTextFile view   = new ViewTextFile();
            view.Path           = @"Os_LT\Network_LT\IPTables_LT";
            view.Source         = new ObjectName(this);
            sf.Views.Add(view);

            ScTextFiles fs = new ScTextFiles();
            fs.Items.Add(sf);
            fs.Name = "iptables";
            fs.Groups.Add("Network");
            fs.DirectCmd(new ObjectName(this),fs.Name);
        }

        private void CollectNetworkHardeningInfo()
        {
            string[] lines = NixCmd.StringsOut("sysctl", "-A", StringSplitOptions.RemoveEmptyEntries);
            string fileName = lTempDir + "/sysctl";

            if(lines == null) return;

            using(StreamWriter sw = new StreamWriter(fileName, false)) {
                foreach(string line in lines) {
                    // Substring test anywhere in the line: "net.ipv4.tcp_syncookies = 1" and
                    // "net.ipv4.ip_forward = 0" are kept, while "net.ipv6.conf.all.forwarding = 0"
                    // is dropped.
                    if(line.Contains("net.ipv4.tcp") || line.Contains("net.ipv4.ip") || line.Contains("net.core")) {
                        sw.WriteLine(line);
                    }
                }
            }
            
            ScTextFile sf = new ScTextFile();
            sf.Path                   = fileName;
            sf.ExpandBy               = ExpandBy.File;
            sf.SystemView             = SystemView.Yes;
            sf.DeleteAfterCollecting  = true;

            ViewTextFile view   = new ViewTextFile();
            view.Path           = @"Os_LT\Network_LT\NetworkHardening_LT";
            view.Source         = new ObjectName(this);
            sf.Views.Add(view);

            ScTextFiles fs = new ScTextFiles();
            fs.Items.Add(sf);
            fs.Name = "sysctl";
            fs.Groups.Add("Network");
            fs.DirectCmd(new ObjectName(this),fs.Name);
        }

        private void CollectNetStat()
        {
            // Flags travel as one argument string: TCP and UDP sockets, numeric hosts and ports,
            // extended details and owning process.
            string[] lines = NixCmd.StringsOut("netstat", "-t -u --numeric-hosts --numeric-ports -e -p", StringSplitOptions.RemoveEmptyEntries);
            string fileName = lTempDir + "/netstat";

            if(lines == null) return;

            using(StreamWriter sw = new StreamWriter(fileName, false)) {
                foreach(string line in lines) {
                    sw.WriteLine(line);
                }
            }

            ScTextFile sf = new ScTextFile();
            sf.Path                   = fileName;
            sf.ExpandBy               = ExpandBy.File;
            sf.SystemView             = SystemView.Yes;
            sf.DeleteAfterCollecting  = true;

            ViewTextFile view   = new ViewTextFile();
            view.Path           = @"Os_LT\Network_LT\NetStat_LT";
            view.Source         = new ObjectName(this);
            sf.Views.Add(view);

            ScTextFiles fs = new ScTextFiles();
            fs.Items.Add(sf);
            fs.Name = "netstat";
            fs.Groups.Add("Network");
            fs.DirectCmd(new ObjectName(this),fs.Name);
        }

        private void CollectDNSLookup()
        {
            // dig runs with an empty argument string, and its output is kept as is.
            string[] lines = NixCmd.StringsOut("dig", "", StringSplitOptions.RemoveEmptyEntries);
            string fileName = lTempDir + "/dig";

            if(lines == null) return;

            using(StreamWriter sw = new StreamWriter(fileName, false)) {
                foreach(string line in lines) {
                    sw.WriteLine(line);
                }
            }

            ScTextFile sf = new ScTextFile();
            sf.Path                   = fileName;
            sf.ExpandBy               = ExpandBy.File;
            sf.SystemView             = SystemView.Yes;
            sf.DeleteAfterCollecting  = true;

            ViewTextFile view   = new ViewTextFile();
            view.Path           = @"Os_LT\Network_LT\DNSLookup_LT";
            view.Source         = new ObjectName(this);
            sf.Views.Add(view);

            ScTextFiles fs = new ScTextFiles();
            fs.Items.Add(sf);
            fs.Name = "dig";
            fs.Groups.Add("Network");
            fs.DirectCmd(new ObjectName(this),fs.Name);
        }

        private void CollectNetworkInfo()
        {
            // ifconfig runs again here; this raw copy feeds the IpAddress view, separate from the
            // parse in CreateIps.
            string[] lines = NixCmd.StringsOut("ifconfig", "-a", StringSplitOptions.RemoveEmptyEntries);
            string fileName = lTempDir + "/ifcfg";

            if(lines == null) return;

            using(StreamWriter sw = new StreamWriter(fileName, false)) {
                foreach(string line in lines) {
                    sw.WriteLine(line);
                }
            }

            ScTextFile sf = new ScTextFile();
            sf.Path                   = fileName;
            sf.ExpandBy               = ExpandBy.File;
            sf.SystemView             = SystemView.Yes;
            sf.DeleteAfterCollecting  = true;

            ViewTextFile view   = new ViewTextFile();
            view.Path           = @"Os_LT\Network_LT\IpAddress_LT";
            view.Source         = new ObjectName(this);
            sf.Views.Add(view);

            ScTextFiles fs = new ScTextFiles();
            fs.Items.Add(sf);
            fs.Name = "ifconfig";
            fs.Groups.Add("Network");
            fs.DirectCmd(new ObjectName(this),fs.Name);
        }
        #endregion

        #region MEMBERS 
        /// <summary>
        /// Read once when the collector is built; every temp file uses a fixed name inside this
        /// directory.
        /// </summary>
        string                           lTempDir   = Globals.BrileRoProperties.Current.PrivateTempDir.Path;
        /// <summary>
        /// Filled by OnPreCollect and consumed by Run.
        /// </summary>
        List<Sql<NicIpTbl>>              _Ips       = new List<Sql<NicIpTbl>>();
            #endregion
    }
}
}
