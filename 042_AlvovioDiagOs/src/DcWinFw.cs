/*
 * Collects the Windows Firewall configuration into the diagnostic database and publishes grid
 * views over it. Run opens a transaction and has WindowsFirewall1 and then WindowsFirewall2 store
 * their settings. A COM failure in either is recorded as a database variable. Run then writes
 * three grid views over the WinFw1 tables and commits, and any other failure rolls the whole
 * transaction back. Utilities holds small helpers for joining, splitting and converting arrays and
 * for recording file information. Two test routines exercise IpAddressRange parsing and
 * containment, and a port-open query against stored settings, reporting through message boxes.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi.WindowsFirewall;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    static class Utilities
    {
        /// <summary>
        /// Joins the enum values as their integer codes. Each value is prefixed with the separator
        /// and Substring(1) drops the first one, so codes 1 and 3 with ',' build ",1,3" and return
        /// "1,3". Null or empty input returns an empty string before Substring(1) could run on an
        /// empty result.
        /// </summary>
        static public string BuildString(NetFwRuleCategory[] array, char separator)
        {
            if (array == null || array.Length == 0)
                return "";
            string result = "";
            foreach (NetFwRuleCategory s in array)
                result = result + separator + (int)s;
            return result.Substring(1);
        }

        /// <summary>
        /// Same join for strings. A null element adds only the separator, because string
        /// concatenation treats null as empty, so ["a", null] with ',' gives "a,".
        /// </summary>
        static public string BuildString(string[] array, char separator)
        {
            if (array == null || array.Length == 0)
                return "";
            string result = "";
            foreach (string s in array)
                result += separator + s;
            return result.Substring(1);
        }

        /// <summary>
        /// Passes the file to FileInfoCollector under the software view and returns its result.
        /// Null, empty, or the name "system" in any letter case is skipped and returns 0. Any
        /// exception from the collector is swallowed and also returns 0.
        /// </summary>
        static public long CollectFile(Db db, string filename)
        {
            try
            {
                if (!String.IsNullOrEmpty(filename) && filename.ToLowerInvariant() != "system")
                    return FileInfoCollector.CollectFileInfo(db, filename, SystemView.Software);
            }
            catch
            {}
            return 0;
        }

        /// <summary>
        /// Converts a boxed object[] into a typed array by casting each element. Null gives an
        /// empty array. A non-array argument, or an element that is not a T, throws
        /// InvalidCastException, which is not caught here.
        /// </summary>
        static public T[] BuildArray<T>(object o)
        {
            if (o == null)
                return new T[0];
            object[] arr = (object[])o;
            T[] result = new T[arr.Length];
            for (int i = 0; i < arr.Length; ++i)
                result[i] = (T)arr[i];
            return result;
        }

        /// <summary>
        /// RemoveEmptyEntries drops the pieces between adjacent or trailing separators, so "a,,b,"
        /// split on ',' gives ["a", "b"]. Null or empty input gives an empty array.
        /// </summary>
        static public string[] Split(string s, char c)
        {
            if (String.IsNullOrEmpty(s))
                return new string[0];
            return s.Split(new char[] { c }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class DcWinFw : Collector
    {
        #region TestCode  //===============================================================================
        /// <summary>
        /// Builds one range of each supported expression form, including the unparsable "blarg",
        /// and shows their rendered strings and the all-ones 128-bit value. Then, for every ordered
        /// pair, it shows whether the first contains, overlaps or is distinct from the second.
        /// </summary>
        private void TestIPRanges()
        {
            IpAddressRange[] arr = new IpAddressRange[]
            {
                new IpAddressRange("*"),
                new IpAddressRange("LocalSubnet"),
                new IpAddressRange("DefaultGateway"),
                new IpAddressRange("DHCP"),
                new IpAddressRange("DNS"),
                new IpAddressRange("WINS"),
                new IpAddressRange("1.2.3.4"),
                new IpAddressRange("3.4.5.6"),
                new IpAddressRange("1.2.0.0/16"),
                new IpAddressRange("1.2.4.0-1.3.5.0"),
                new IpAddressRange("2001:0db8:85a3:0000:0000:8a2e:0370:7336"),
                new IpAddressRange("2001:0db8:85a3:0000:0000:8a2e:0370:7338"),
                new IpAddressRange("2001:0db8:85a3:0000:0000:8a2e:0370:7334/126"),
                new IpAddressRange("blarg")
            };

            string s = "";
            foreach (IpAddressRange r in arr)
                s += r.ToString() + "\n";
            SdMessageBox.Show(s + new UInt128(ulong.MaxValue, ulong.MaxValue).ToString());

            MyTestNetEnv  dummy = new MyTestNetEnv();
            foreach (IpAddressRange r in arr)
            {
                s = "";
                foreach (IpAddressRange r2 in arr)
                {
                    MatchStatus m = r.Contains(r2);
                    s += r.ToString();
                    if (m.contained)
                        s += " fully contains ";
                    else if (m.overlapped)
                        s += " overlaps ";
                    else
                        s += " is distinct from ";
                    s += r2.ToString() + "\n";
                }
                SdMessageBox.Show(s);
            }
        }

        /// <summary>
        /// Reads back firewall settings already stored in db, so Run must have stored them first.
        /// It asks the current profile whether TCP port 2456 is open from each remote expression,
        /// showing each answer and then a combined summary.
        /// </summary>
        private void TestPortQuery(Db db)
        {
            WindowsFirewall1 fw1 = WindowsFirewall1.Lookup(db);
            if (fw1 == null)
            {
                SdMessageBox.Show("No firewall settings!!");
                return;
            }

            Fw1Profile profile = fw1.GetCurrentProfile();
            if (profile == null)
            {
                SdMessageBox.Show("No current profile!!");
                return;
            }
            SdMessageBox.Show("DcWinFw.TestPortQuery: Current profile type is " + profile.Type);

            string[] remotes = new string[] { "*", "LocalSubnet", "DefaultGateway", "DHCP", "DNS", "WINS", "1.2.3.0/24", "::ffff:1.2.3.0/120", "blarg" };
            string s = "";
            foreach (string r in remotes)
            {
                PortStatus p = profile.IsTcpPortOpen(2456, r, IpVersion.Any, null);
                string s2 = "SGMI is " + p.ToString().ToLowerInvariant() + " from " + r + ".";
                SdMessageBox.Show(s2);
                s += s2 + "\n";
            }
            SdMessageBox.Show(s);
        }

        #endregion TestCode //==============================================================================

        /// <summary>
        /// Both firewall interfaces are stored inside one transaction so the views written
        /// afterwards see their rows. The two Store calls sit in separate try blocks, so a COM or
        /// not-implemented failure in the first does not skip the second.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            try
            {
                try
                {
                    WindowsFirewall1 fw1 = new WindowsFirewall1();
                    fw1.Store(Db);
                }
                catch (NotImplementedException)
                {}
                catch (System.Runtime.InteropServices.COMException)
                {
                    // A COM failure for the first interface is recorded by setting
                    // CurrentProfileType.WinFw to -1. NotImplementedException leaves no marker.
                    DbVar.Set(Db, "CurrentProfileType.WinFw", -1);
                }
                try
                {
                    WindowsFirewall2 fw2 = new WindowsFirewall2();
                    fw2.Store(Db);
                }
                catch (NotImplementedException)
                {}
                catch (System.Runtime.InteropServices.COMException)
                {
                    // The second interface's COM failure sets a different variable,
                    // CurrentProfileTypes.WinFw, to 0.
                    DbVar.Set(Db, "CurrentProfileTypes.WinFw", 0);
                }


                // Views are written before TransactionEnd so they commit together with the data.
                // An exception here, or any Store exception other than the two handled above,
                // rolls back everything and is shown with its stack trace.
                WriteViews(Db);
                Alvovio.Diag.Framework.Sql.TransactionEnd(Db);
            }
            catch (Exception e)
            {
                Alvovio.Diag.Framework.Sql.TransactionRollBack(Db);
                SdMessageBox.Show(e.Message + "\n" + e.StackTrace);
            }

            // CantRun is returned on the success path and on the failure path alike.
            return Tables.SdCmdTbl.Status.CantRun;
        }
 
        /// <summary>
        /// Publishes three grid views under Network_LT\MSFW_LT, each sorted by name: authorized
        /// applications, services joined with their open ports, and all open ports.
        /// </summary>
        private void WriteViews(Db db)
        {
            Sql sql = new Sql(db, Tables.WinFw1AuthorizedApps.ToString());
            sql.AddFields(new Field[] 
                { Tables.WinFw1AuthorizedApps.Enabled_LTHD, Tables.WinFw1AuthorizedApps.Name_LTH, Tables.WinFw1AuthorizedApps.Path_LTH, Tables.WinFw1AuthorizedApps.Scope_LTH });
            sql.AddOrderBy(Tables.WinFw1AuthorizedApps.Name_LTH, SqlInst.OrderBy.Ascending);
            new ScGridView(sql, Source, "Network_LT\\MSFW_LT\\AuthApps_LT").Write(db);

            // The port columns take new names so that, in the joined services view, they stand
            // apart from the service's own enabled, name, type and scope columns.
            Field flPortStatus = Tables.WinFw1OpenPortsTbl.Enabled;
            flPortStatus.NewName = "PortStatus_LTH";
            Field flPortName = Tables.WinFw1OpenPortsTbl.Name_LTH;
            flPortName.NewName = "PortName_LTH";
            Field flPortScope = Tables.WinFw1OpenPortsTbl.Scope_LTHD;
            flPortScope.NewName = "PortScope_LTHD";
            Field flPortProtocol = Tables.WinFw1OpenPortsTbl.Protocol_LTHD;
            flPortProtocol.NewName = "PortProtocol_LTH";

            string tablelist = Tables.WinFw1Services.ToString() + "," + Tables.WinFw1OpenPortsTbl.ToString();
            sql = new Sql(db, tablelist);
            sql.AddFields(new Field[] 
                { Tables.WinFw1Services.Enabled_LTHD, Tables.WinFw1Services.Name_LTH, Tables.WinFw1Services.Type_LTHD, Tables.WinFw1Services.Scope_LTH,
                  flPortStatus, flPortName, flPortScope, flPortProtocol, Tables.WinFw1OpenPortsTbl.Port });
            // The join keeps only services that have an open-port row whose ServiceId matches the
            // service UID, giving one grid row per service and port pair.
            sql.Where = new SqlWhere("WinFw1OpenPortsTbl.ServiceId=WinFw1Services.UID_LTH");
            sql.AddOrderBy(Tables.WinFw1Services.Name_LTH, SqlInst.OrderBy.Ascending);
            new ScGridView(sql, Source, "Network_LT\\MSFW_LT\\AuthServices_LT").Write(db);

            sql = new Sql(db, Tables.WinFw1OpenPortsTbl.ToString());
            sql.AddFields(new Field[] 
                { Tables.WinFw1OpenPortsTbl.Enabled, Tables.WinFw1OpenPortsTbl.Name_LTH, Tables.WinFw1OpenPortsTbl.Scope_LTHD, Tables.WinFw1OpenPortsTbl.Protocol_LTHD, Tables.WinFw1OpenPortsTbl.Port });
            sql.AddOrderBy(Tables.WinFw1OpenPortsTbl.Name_LTH, SqlInst.OrderBy.Ascending);
            new ScGridView(sql, Source, "Network_LT\\MSFW_LT\\OpenPorts_LT").Write(db);

        }
    } // DcWinFw
}
