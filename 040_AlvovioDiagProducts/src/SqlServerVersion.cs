/*
 * Turns a SQL Server version string from the registry, such as "10.50.4000.0", into a
 * MsftSQL.Versions release level and a display name. Find first calls TrySplitVersion to get a
 * major number and a build number. It then calls GetSqlServer to find the matching entry in the
 * static _SqlServers table and walks that entry's service packs to choose the level. Every
 * failure, including parse errors, comes back as SQL_Unknown with an "unknown" name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Converts the key in the Registry path Version, which is represented in MSFTSQL as
    /// --.INDEX.BUILD.REVISION format, to Microsoft SQL Server internal version format,
    /// which contains major version, minor version and release. If not a valid version,
    /// SQL_Unknown will be returned.
    /// </summary>
    public class SqlServerVersion
    {
        /// <summary>The product name the reports print before a release or " Native Client".</summary>
        public const string NormalizedShortName = "Microsoft SQL Server";

        /// <summary>The release levels the reports compare a found version against.</summary>
        public static class Versions
        {
            public const MsftSQL.Versions SQL2008SP1 = MsftSQL.Versions.SQL_2008_SP1;
        }

        /// <summary>
        /// Convert the key Version read from Registry to Microsoft SQL Server Version recognized by this scan.
        /// </summary>
        /// <param name="version">The key Version of the Registry.</param>
        /// <param name="name">Microsoft SQL Server product name.</param>
        /// <returns>SQL_UNKNOWN(0) if fail.</returns>
        public static MsftSQL.Versions Find(string version, out string name)
        {
            // The name is set before the try block so that every early return and the catch hand
            // back the unknown-product text built from the UnknownSQLserv_LT key.
            name = LtString.Format("UnknownSQLserv_LT", new object[] { string.Empty });
            try
            {
                int major, minor;
                if (!TrySplitVersion(version, out major, out minor))
                    return MsftSQL.Versions.SQL_Unknown;

                // This is null when no table entry has the major number, for example 6 or 15, and
                // Find then returns SQL_Unknown.
                SqlServerVersionInfo sqlServer = GetSqlServer(major);
                if (sqlServer == null)
                    return MsftSQL.Versions.SQL_Unknown;

                StringBuilder ssName = new StringBuilder(sqlServer.Name);
                // spIndex starts at the number of service packs and drops by one for each pack
                // whose build is higher than the found build. When the first pack that matches is
                // reached, spIndex is that pack's SP number.
                int spIndex = sqlServer.ServicePacks.Count;
                foreach (SqlVersionInfo sp in sqlServer.ServicePacks)
                {
                    // The packs are listed from the highest build down, so the first pack whose
                    // Minor is at or below the found build is the newest one installed. For
                    // example, 2008 R2 build 4000 skips 6000 (spIndex goes from 3 to 2), then
                    // matches 4000 and returns SQL_2008_R2_SP2 with the name "... R2 SP2".
                    if (minor < sp.Minor)
                    {
                        spIndex--;
                        continue;
                    }

                    ssName.AppendFormat(" SP{0}", spIndex);
                    name = ssName.ToString();

                    return sp.Version;
                }

                // When the build is below every service pack, or the entry has none (for example
                // 2016 build 1601), the base name and release are returned without an SP suffix.
                name = ssName.ToString();

                return sqlServer.Version;
            }
            catch
            {
                return MsftSQL.Versions.SQL_Unknown;
            }
        }

        private static bool TrySplitVersion(string version, out int major, out int minor)
        {
            // A null version throws here. Non-numeric parts, or a string with only two parts
            // (where nums[2] is out of range), also throw, and Find's catch turns these into
            // SQL_Unknown.
            string[] nums = version.Split('.');
            if (nums.Length < 2)
            {
                major = 0;
                minor = 0;
                return false;
            }

            major = int.Parse(nums[0]);
            int index = int.Parse(nums[1]);
            // The "minor" returned is the third part, the build number, which is what the table's
            // Minor values are compared against.
            minor = int.Parse(nums[2]);

            // 2008 R2 keeps major 10 and uses 50 in the second part, so "10.50.x" is remapped to
            // 1050 to reach the 2008 R2 entry instead of the 2008 one.
            if (major == 10 && index == 50)
                major = 1050;
                
            return true;
        }

        private static SqlServerVersionInfo GetSqlServer(int major)
        {
            SqlServerVersionInfo sqlServer = _SqlServers.Find(p => p.Major == major);

            // Entries built without a ServicePacks list get an empty one so that Find can read
            // Count and loop. This changes the shared static entry, so it happens only on the
            // first lookup.
            if (sqlServer != null && sqlServer.ServicePacks == null)
                sqlServer.ServicePacks = new List<SqlVersionInfo>();

            return sqlServer;
        }

        /// <summary>
        /// Each ServicePacks list must stay sorted from the highest build down and end with SP1,
        /// because Find returns the first match and numbers packs by their position.
        /// </summary>
        private static List<SqlServerVersionInfo> _SqlServers = new List<SqlServerVersionInfo>()
        {
            new SqlServerVersionInfo("Microsoft SQL Server 2016", 13, 1601, MsftSQL.Versions.SQL_2016),
            new SqlServerVersionInfo("Microsoft SQL Server 2014", 12, 2000, MsftSQL.Versions.SQL_2014)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(5000, MsftSQL.Versions.SQL_2014_SP2),
                    new SqlVersionInfo(4100, MsftSQL.Versions.SQL_2014_SP1)
                }
            },
            new SqlServerVersionInfo("Microsoft SQL Server 2012", 11, 2100, MsftSQL.Versions.SQL_2012)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(6020, MsftSQL.Versions.SQL_2012_SP3),
                    new SqlVersionInfo(5058, MsftSQL.Versions.SQL_2012_SP2),
                    new SqlVersionInfo(3000, MsftSQL.Versions.SQL_2012_SP1),
                }
            },

            new SqlServerVersionInfo("Microsoft SQL Server 2008 R2", 1050, 1600, MsftSQL.Versions.SQL_2008_R2)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(6000, MsftSQL.Versions.SQL_2008_R2_SP3),
                    new SqlVersionInfo(4000, MsftSQL.Versions.SQL_2008_R2_SP2),
                    new SqlVersionInfo(2500, MsftSQL.Versions.SQL_2008_R2_SP1),
                }
            },

            new SqlServerVersionInfo("Microsoft SQL Server 2008", 10, 1600, MsftSQL.Versions.SQL_2008)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(6000, MsftSQL.Versions.SQL_2008_SP4),
                    new SqlVersionInfo(5500, MsftSQL.Versions.SQL_2008_SP3),
                    new SqlVersionInfo(4000, MsftSQL.Versions.SQL_2008_SP2),
                    new SqlVersionInfo(2531, MsftSQL.Versions.SQL_2008_SP1),
                }
            },
            new SqlServerVersionInfo("Microsoft SQL Server 2005", 9, 1399, MsftSQL.Versions.SQL_2005)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(5000, MsftSQL.Versions.SQL_2005_SP4),
                    new SqlVersionInfo(4035, MsftSQL.Versions.SQL_2005_SP3),
                    new SqlVersionInfo(3042, MsftSQL.Versions.SQL_2005_SP2),
                    new SqlVersionInfo(2047, MsftSQL.Versions.SQL_2005_SP1),
                }
            },
            new SqlServerVersionInfo("Microsoft SQL Server 2000", 8, 194, MsftSQL.Versions.SQL_2000)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(2039, MsftSQL.Versions.SQL_2000_SP4),
                    new SqlVersionInfo(760, MsftSQL.Versions.SQL_2000_SP3),
                    new SqlVersionInfo(532, MsftSQL.Versions.SQL_2000_SP2),
                    new SqlVersionInfo(384, MsftSQL.Versions.SQL_2000_SP1),
                }
            },
            new SqlServerVersionInfo("Microsoft SQL Server 7.0", 7, 623, MsftSQL.Versions.SQL_7)
            {
                ServicePacks = new List<SqlVersionInfo>()
                {
                    new SqlVersionInfo(1063, MsftSQL.Versions.SQL_7_SP4),
                    new SqlVersionInfo(961, MsftSQL.Versions.SQL_7_SP3),
                    new SqlVersionInfo(842, MsftSQL.Versions.SQL_7_SP2),
                    new SqlVersionInfo(699, MsftSQL.Versions.SQL_7_SP1),
                }
            },
        };

        /// <summary>
        /// The inherited Minor and Version describe the release before any service pack, and Find
        /// returns this Version when no pack matches. Major is the key that GetSqlServer searches
        /// on.
        /// </summary>
        private class SqlServerVersionInfo : SqlVersionInfo
        {
            public string Name { get; set; }
            public int Major { get; set; }
            public List<SqlVersionInfo> ServicePacks {  get; set; }
            public SqlServerVersionInfo(string name, int major, int minor, MsftSQL.Versions version) : base(minor, version)
            {
                Name = name;
                Major = major;
            }
        }

        private class SqlVersionInfo
        {
            public int Minor { get; set; }
            public MsftSQL.Versions Version { get; set; }

            public SqlVersionInfo(int minor, MsftSQL.Versions version)
            {
                Minor = minor;
                Version = version;
            }
        }
    }
}
