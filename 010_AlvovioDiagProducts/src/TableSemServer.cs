/*
 * Writes one SemSite_SemServer row per server element in the site XML. When a server's Name
 * matches this machine, it also stores the site name. A server counts as this machine if its Name
 * matches the host name, host.domain, "localhost", a non-link-local address of the host, or the
 * configured database host. The site name is then written as a global variable and as a row in
 * SemSite_Name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Net;
using System.Net.NetworkInformation;

namespace Alvovio.Diag.Products
{
    internal class TableSemServer : TableFromXml
    {
        /// <summary>
        /// Insert reads these by index. Columns 0–1 come from the site, and 2–5 are attributes of
        /// the server element. Index 6's name is read twice: from ServerBackupConfig into
        /// BackupFolderPath, and from the server element itself into BackupFolderPath1.
        /// </summary>
        static readonly List<string> _ColumnNames = new List<string> { "PolicyName", "PolicyId", "Id", "Name", "CreationTime", "CompanySize", "BackupFolderPath", "BackupFolderPath1" };

        public TableSemServer(XmlDocument xmlDoc, SemSite semSite)
            : base(xmlDoc, semSite, "SemSite_SemServer", _ColumnNames)
        {
        }

        const string DBServerNameVarName = "DBHost";

        internal override void Insert(Db db)
        {
            var serverNodes = SelectNodes("/SemSite/ServerArray/SemServer");
            if (serverNodes == null)
                return;

            // Built once, before the loop, and reused for every server node.
            var localNames = GetLocalNames(); // used to save $SITENAME$
            var dbName = GetDBServerName(db); // used to save $SITENAME$
            if (!string.IsNullOrEmpty(dbName)) localNames.Add(dbName);

            // foreach server node in the sitefile:
            foreach (XmlNode node in serverNodes)
            {
                var values = new List<string> { SemSite.Name, SemSite.Id };
                // Indices 2 to 5 read Id, Name, CreationTime and CompanySize from the server
                // element.
                for (var i = 2; i < 6; i++)
                    values.Add(GetAttribute(node, _ColumnNames[i], string.Empty));

                // get attribute from ServerBackupConfig
                var backupConfigNode = node["ServerBackupConfig"];
                values.Add(GetAttribute(backupConfigNode, _ColumnNames[6], String.Empty));
                values.Add(GetAttribute(node, _ColumnNames[6], String.Empty));
                InsertRow(values);

                // values[3] is the server Name. A match means some local name contains that Name,
                // or contains the Name after StripDbName. SaveSiteName runs once for each matching
                // server.
                if (localNames.TrueForAny(p => p.Contains(values[3], StringComparison.OrdinalIgnoreCase) || p.Contains(StripDbName(values[3]), StringComparison.OrdinalIgnoreCase)))
                    SaveSiteName(db);
            }

            DataTable.Insert(db);
        }

        string StripDbName(string name)
        {
            return name.TruncateAt('\\');
        }

        /// <summary>
        /// For host "srv1" in domain "corp.local", the list starts "srv1", "srv1.corp.local",
        /// "localhost", followed by the host's resolved non-link-local addresses.
        /// </summary>
        List<string> GetLocalNames()
        {
            var ipProperties = IPGlobalProperties.GetIPGlobalProperties();

            var localNames = new List<string>();
            localNames.Add(ipProperties.HostName);
            localNames.Add(string.Format("{0}.{1}", ipProperties.HostName, ipProperties.DomainName));
            localNames.Add("localhost");
            foreach (var addr in Dns.GetHostEntry(ipProperties.HostName).AddressList)
                if (!addr.IsIPv6LinkLocal)
                    localNames.Add(addr.ToString());

            return localNames;
        }

        /// <summary>
        /// Any error reading the variable yields null, so Insert just doesn't add a database host
        /// name.
        /// </summary>
        private string GetDBServerName( Db db )
        {
            try
            {
                return SdProdVar.Get<string>( db, DBServerNameVarName, "EPConsole" );
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the global variable "EPConsole.Sitename", then a one-row, one-column SemSite_Name
        /// table, both holding the site name.
        /// </summary>
        void SaveSiteName(Db db)
        {
            new SdVar
            {
                Name = string.Format("{0}.Sitename", "EPConsole"),
                Value = SemSite.Name,
                VarType = SdVarTbl.VarType.Global,
                Source = new ObjectName(this).Name

            }.Write(db);

            var dataTable = new DataTable("SemSite_Name");
            dataTable.Columns.Add(new DataColumn("Name", typeof(string)));
            var row = dataTable.NewRow();
            row[0] = SemSite.Name;
            dataTable.Rows.Add(row);
            dataTable.Insert(db);
        }
    }
}
