using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Microsoft SQL Server as the product reports see it: its versions in release order (reports
    /// compare them with &lt; and &gt;=), the installed servers recorded under the short name
    /// MsftSQL, and whether an instance is an Express edition.
    /// </summary>
    public static class MsftSQL
    {
        public enum Versions
        {
            SQL_Unknown = 0,
            SQL_7, SQL_7_SP1, SQL_7_SP2, SQL_7_SP3, SQL_7_SP4,
            SQL_2000, SQL_2000_SP1, SQL_2000_SP2, SQL_2000_SP3, SQL_2000_SP4,
            SQL_2005, SQL_2005_SP1, SQL_2005_SP2, SQL_2005_SP3, SQL_2005_SP4,
            SQL_2008, SQL_2008_SP1, SQL_2008_SP2, SQL_2008_SP3, SQL_2008_SP4,
            SQL_2008_R2, SQL_2008_R2_SP1, SQL_2008_R2_SP2, SQL_2008_R2_SP3,
            SQL_2012, SQL_2012_SP1, SQL_2012_SP2, SQL_2012_SP3,
            SQL_2014, SQL_2014_SP1, SQL_2014_SP2,
            SQL_2016,
            // names callers use
            SqlServer2012 = SQL_2012,
            // the EV SQL report's names for the releases
            SQLv7 = SQL_7, SQLServer2000 = SQL_2000, SQLServer2005 = SQL_2005, SQLServer2008 = SQL_2008, SQLServer2008R2 = SQL_2008_R2, SQLServer2014 = SQL_2014,
        }

        /// <summary>The product rows of short name MsftSQL whose status is Installed.</summary>
        public static ICollection<SdProd> GetInstalledSqlServers(Db db)
        {
            var where = new SqlWhere();
            where.And(SdProdTbl.ShortName, SqlWhere.Operator.Equal, SdProd.ProductShortName.MsftSQL.ToString());
            var installed = new List<SdProd>();
            foreach (SdProd prod in SdProd.LookupList(db, where))
                if (prod.Status == ProductStatus.Installed)
                    installed.Add(prod);
            return installed;
        }

        /// <summary>
        /// A Native Client version string has the server's MAJOR.INDEX.BUILD form, so it maps to
        /// the server release it shipped with; the name is the Native Client of that major version.
        /// </summary>
        public static Versions GetClientVersion(string version, out string name)
        {
            Versions found = SqlServerVersion.Find(version, out name);
            if (found != Versions.SQL_Unknown)
                name = string.Format("{0} Native Client {1}.0", SqlServerVersion.NormalizedShortName, version.Split('.')[0]);
            return found;
        }

        /// <summary>
        /// The instance's id comes from "Instance Names\SQL" and its edition from the instance's
        /// Setup key, in the native view and then the 32-bit one; Express when the edition says so.
        /// </summary>
        public static bool IsDBExpress(Db db, string instanceName)
        {
            var regCollector = new RegistryCollector(db);
            foreach (string key in new[] { MsftSQLVar.Key.Base, MsftSQLVar.Key.BaseWow })
            {
                StRegValue id = StRegValue.Lookup(db, regCollector.CollectValue(key + @"\Instance Names\SQL", instanceName, SystemView.Default));
                if (!id.IsPresent()) continue;
                StRegValue edition = StRegValue.Lookup(db, regCollector.CollectValue(key + @"\" + id.Value + @"\Setup", "Edition", SystemView.Default));
                return edition.IsPresent() && edition.Value.IndexOf("Express", System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }
    }

    /// <summary>What an installed SQL Server product row keeps of its instance.</summary>
    public class MsftSQLVC : DbVarClass<MsftSQLVC>
    {
        public string InstanceName { get; set; }
    }

    /// <summary>What the SQL Native Client product keeps: its row and the version read.</summary>
    public class MsftSQLNCVC : DbVarClass<MsftSQLNCVC>
    {
        public long RowId { get; set; }
        public string VersionString { get; set; }
    }
}
