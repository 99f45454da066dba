/*
 * Turns Database elements from a site XML document into rows of the SemSite_Database table and
 * inserts them into Db, computing a DatabaseType label for each row. AddDbTypes recomputes the
 * same label for rows already in SEPM_Database from their stored product name and version. Both
 * paths share GetDatabaseType, which returns Embedded for product names containing Anywhere.
 * Otherwise it matches the version by prefix against an ordered list of SQL Server release
 * versions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Simple pair of a SQL Server version string and its release name, used only as entries of the
    /// lookup list.
    /// </summary>
    internal class MsSqlServerVersion
    {
        internal string Version { get; set; }
        internal string Name { get; set; }
        internal MsSqlServerVersion(string version, string name)
        {
            Version = version;
            Name = name;
        }
    }
    internal class TableSemDatabase : TableFromXml
    {
        /// <summary>
        /// Order matters: entries 0 and 1 come from the SemSite, 2 to 9 are read as XML attributes
        /// of the same names, and the last is computed, not read.
        /// </summary>
        private static readonly List<string> _ColumnNames = new List<string>
        {
            "PolicyName", "PolicyID", "Id", "Name", "ServerAddress",
            "DatabaseProductName", "DatabaseProductVersion", "DatabaseInstanceId",
            "DBOperatorUserName", "DBAuthenticationType", "DatabaseType"
        };

        public TableSemDatabase(XmlDocument xmlDoc, SemSite semSite)
            : base(xmlDoc, semSite, "SemSite_Database", _ColumnNames)
        {
        }

        internal override void Insert(Db db)
        {
            // A null node list means nothing is inserted, not even an empty table.
            XmlNodeList nodes = SelectNodes("/SemSite/DatabaseArray/Database");
            if (nodes == null)
                return;

            foreach (XmlNode node in nodes)
            {
                List<String> row = new List<string>();
                row.Add(SemSite.Name);
                row.Add(SemSite.Id);

                // Reads attributes at indexes 2 to 9, so row[5] is DatabaseProductName and row[6]
                // is DatabaseProductVersion; missing attributes become empty strings.
                for (int i = 2; i < 10; i++)
                {
                    row.Add(GetAttribute(node, _ColumnNames[i], String.Empty));
                }

                // calculate the databasetype
                row.Add(GetDatabaseType(row[5], row[6]));

                // Rows are collected one per Database element and written to Db in a single
                // DataTable.Insert after the loop.
                InsertRow(row);
            }
            DataTable.Insert(db);
        }

        // For each record in the db's table, the ProductName and ProductVersion
        // are examined to determine what the DatabaseType is, and
        // this is updated.
        public static void AddDbTypes(Db db)
        {
            // Reads every row's rowid, product name and product version, then issues one update
            // per row keyed on rowid.
            using (Sql sql = new Sql(db, "SEPM_Database"))
            {
                sql.AddField("rowid");
                sql.AddField("ProductName");
                sql.AddField("ProductVersion");

                foreach (DataRow row in sql.ExecuteRows().Rows)
                {
                    using (Sql upd = new Sql(db, "SEPM_Database"))
                    {
                        String rowid = row[0].ToString();
                        // A DBNull cell turns into an empty string through ToString, so an empty
                        // version yields the label without a release name, for example Microsoft
                        // SQL Server ().
                        String productName = (row[1] ?? "").ToString();
                        String productVersion = (row[2] ?? "").ToString();

                        upd.AddField("DatabaseType", GetDatabaseType(productName, productVersion));
                        upd.Where.And("rowid", SqlWhere.Operator.EQUALS, rowid);
                        upd.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Find returns the first entry whose version starts with the given text, so list order
        /// decides ties; for example 9.0 matches 9.0.5000 (2005 Service Pack 4) first.
        /// </summary>
        private static readonly List<MsSqlServerVersion> _SqlServerMap = new List<MsSqlServerVersion>
        {
            new MsSqlServerVersion("13.0.1601.5", "2016 RTM"),
            new MsSqlServerVersion("12.0.4100.1", "2014 Service Pack 1"),
            new MsSqlServerVersion("12.0.2000.8", "2014 RTM"),
            new MsSqlServerVersion("11.0.6020.0", "2012 Service Pack 3"),
            new MsSqlServerVersion("11.0.5058.0", "2012 Service Pack 2"),
            new MsSqlServerVersion("11.0.3000.0", "2012 Service Pack 1"),
            new MsSqlServerVersion("11.0.2100.60", "2012 RTM"),
            new MsSqlServerVersion("10.50.6000.34", "2008 R2 Service Pack 3"),
            new MsSqlServerVersion("10.50.4000.0", "2008 R2 Service Pack 2"),
            new MsSqlServerVersion("10.50.2500.0", "2008 R2 Service Pack 1"),
            new MsSqlServerVersion("10.50.1600.1", "2008 R2 RTM"),
            new MsSqlServerVersion("10.0.6000.29", "2008 Service Pack 4"),
            new MsSqlServerVersion("10.0.5500.0", "2008 Service Pack 3"),
            new MsSqlServerVersion("10.0.4000.0", "2008 Service Pack 2"),
            new MsSqlServerVersion("10.0.2531.0", "2008 Service Pack 1"),
            new MsSqlServerVersion("10.0.1600.22", "2008 RTM"),
            new MsSqlServerVersion("9.0.5000", "2005 Service Pack 4"),
            new MsSqlServerVersion("9.0.4035", "2005 Service Pack 3"),
            new MsSqlServerVersion("9.0.3042", "2005 Service Pack 2"),
            new MsSqlServerVersion("9.0.2047", "2005 Service Pack 1"),
            new MsSqlServerVersion("9.0.1399.06", "2005 RTM"),
            new MsSqlServerVersion("8.0.2039", "2000 Service Pack 4"),
            new MsSqlServerVersion("8.0.760", "2000 Service Pack 3"),
            new MsSqlServerVersion("8.0.532", "2000 Service Pack 2"),
            new MsSqlServerVersion("8.0.384", "2000 Service Pack 1"),
            new MsSqlServerVersion("8.0.194", "2000 RTM")
        };

        /// <summary>
        /// The Anywhere test is case-insensitive and checked before any version handling, so such
        /// products get Embedded whatever their version.
        /// </summary>
        private static string GetDatabaseType(string databaseProductName, string databaseProductVersion)
        {

            if (databaseProductName.Contains("Anywhere", StringComparison.OrdinalIgnoreCase))
                return "Embedded";

            MsSqlServerVersion result;

            // During upgrade, partial version info (such as 9.0.4) is sometimes stored
            // Here, a doubled "0" in the version is reduced to a single one
            // 10.00.4 is replaced with 10.0.4
            databaseProductVersion = databaseProductVersion.Replace(".00.", ".0.");

            // Prefix match, so a short version like "10.0.4" matches "10.0.4000.0" (2008 Service
            // Pack 2). An empty version matches no entry.
            result = databaseProductVersion.Length == 0 ? null : _SqlServerMap.Find(p => p.Version.StartsWith(databaseProductVersion));

            // With a match the result names the release and keeps the cleaned version, for example
            // 10.00.4 becomes Microsoft SQL Server 2008 Service Pack 2 (10.0.4); without one only
            // the version is shown.
            if (result != null)
            {
                return String.Format("{0} {1} ({2})", "Microsoft SQL Server", result.Name, databaseProductVersion);
            }

            return String.Format("{0} ({1})", "Microsoft SQL Server", databaseProductVersion);
        }
    }
}
