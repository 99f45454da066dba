/*
 * Maps rows of the product table to objects and answers per-product questions by short name.
 * GetStatus and IsInstalled read the status column, treating a missing value or a failed query as
 * Uninstalled. GetVersion and GetName share one private query that picks its column through a
 * selector. Lookup and LookupDisplayedProducts build where clauses for the inherited row lookups,
 * and the ProductShortName enum holds the known short names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
    public class SdProd : TableRow<SdProd, SdProdTbl>
    {
        /// <summary>
        /// Selector for GetProductStr: Name reads Name_LTHD, and any other value reads Version_LTH.
        /// </summary>
        private enum GetField { Version, Name };
        /// <summary>
        /// A product whose row is missing or whose query fails reports false, since GetStatus maps
        /// both cases to Uninstalled.
        /// </summary>
        public static bool IsInstalled(Db db, string shortName)
        {
            if (GetStatus(db, shortName) != ProductStatus.Installed)
                return false;

            return true;
        }

        public static ProductStatus GetStatus(Db db, string shortName)
        {
            Sql<SdProdTbl> sql = new Sql<SdProdTbl>(db);
            sql.Where.And(SdProdTbl.ShortName, SqlWhere.Operator.Equal, shortName);
            sql.AddField(SdProdTbl.StatusI);

            try
            {
                // A result without a value falls through to Uninstalled, as does any exception
                // from the query or the conversion.
                int? status = sql.ExecuteScalar<int?>();
                if (status.HasValue)
                    return SdConvert.ChangeType<ProductStatus>(status.Value);
            }
            catch (Exception)
            { }

            return ProductStatus.Uninstalled;
        }

        public static string GetVersion(Db db, string shortName)
        {
            return GetProductStr(db, shortName, GetField.Version);
        }

        public static string GetName(Db db, string shortName)
        {
            return GetProductStr(db, shortName, GetField.Name);
        }

        /// <summary>
        /// Only DbException is caught and turned into an empty string; any other exception reaches
        /// the caller. For example, GetVersion passes Version and gets the Version_LTH text of the
        /// row with that short name.
        /// </summary>
        private static string GetProductStr(Db db, string shortName, GetField type)
        {
            Sql<SdProdTbl> sql = new Sql<SdProdTbl>(db);
            sql.Where.And(SdProdTbl.ShortName, SqlWhere.Operator.Equal, shortName);
            Field field = (type == GetField.Name) ? SdProdTbl.Name_LTHD : SdProdTbl.Version_LTH;
            sql.AddField(field);

            try
            {
                return sql.ExecuteScalar<string>();
            }
            catch (DbException)
            { }

            return string.Empty;
        }

        /// <summary>
        /// Values up to SEPMREM are numbered implicitly from 0, so SEPMREM is 41 and the explicit
        /// NWP = 42 follows with no gap. Inserting a member above NWP shifts every implicit value
        /// after it and gives two names the value 42.
        /// </summary>
        public enum ProductShortName
        {
            Os,
            EPClient,
            EPConsole,
            MsftExchange,
            MsftIIS,
            MsftPowerShell,
            PELVEZO,
            MsftSQL,
            BESR,
            SSR,
            BE_MS,
            BE_RA,
            Enforce,
            Detection,
            EDPA,
            NBU,
            VipAccessDesktop,
            EMM,
            NBUCLIENT,
            NIS,
            TestProduct,
            EV,
            CA,
            DA,
            N360,
            NS,
            NSBU,
            DCSServer,
            SCS,
            EPMP, // the short name the EPMP summary documents are filed under
            ATP,
            SeeClient,
            SeeServer,
            SeeConsole,
            AlvovioForEndpointCs,
            // short names of the load-point products SmrScanLP looks for
            SmallSmallWindowsBusinessLP,
            BusinessLetterPerfect,
            WindowsSmallBusinessStarterLP,
            WindowsSmallBusinessEPProLP,
            WindowsSmallBusinessBLP,
            // the short display name the EPClient summary document is filed under
            Client_LT,
            // the remote console RHC_IEESC looks for
            SEPMREM,
            // the products whose load-point scan offers the product scan (LPAButScan)
            NWP = 42,
            NW = 43,
            // short names the licence page picks a training link by: endpoint (AVE, NAV), DCS,
            // DLP (IES, IGA, IMG), VIP; each a value of its own, so the names above stay their
            // values' names
            AVE = 44,
            NAV = 45,
            IES = 46,
            IGA = 47,
            IMG = 48,
            DCS = 49,
            VIP = 50,
            // the earlier consumer product the threat analysis scan options page also looks for
            NIS2011 = 51,
        }


        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.IsDisplayed)]
        public bool IsDisplayed { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.Name_LTHD)]
        public string Name { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.ShortName)]
        public string ShortName { get; set; }

        /// <summary>
        /// Mapped to both the integer and the text status columns.
        /// </summary>
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.StatusI, SdProdTbl.Fields.Status_LTHD)]
        public ProductStatus Status { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.TypeI, SdProdTbl.Fields.Type_LTH)]
        public ProductType ProductType { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.Version_LTH)]
        public string Version { get; set; }

        /// <summary>
        /// The mapping carries a MinDbVersion of 2.1.22, and the property is nullable, as is RId
        /// below.
        /// </summary>
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RVersion, MinDbVersion = "2.1.22")]
        public int? RVersion { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RId, MinDbVersion = "2.1.22")]
        public int? RId { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.VarClassUID)]
        public long VarClassUID { get; set; }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.Source)]
        public ObjectName Source { get; set; }

        /// <summary>
        /// Filters on ShortName alone and returns whatever the inherited Lookup gives for that
        /// clause.
        /// </summary>
        public static SdProd Lookup(Db db, string shortName)
        {
            SqlWhere where = new SqlWhere();
            where.And(SdProdTbl.ShortName, SqlWhere.Operator.Equal, shortName);
            return Lookup(db, where);
        }

        /// <summary>
        /// Both conditions must hold: type code 0 and IsDisplayed true.
        /// </summary>
        public static List<SdProd> LookupDisplayedProducts(Db db)
        {
            SqlWhere where = new SqlWhere();
            where.And(SdProdTbl.TypeI, SqlWhere.Operator.Equal, 0);
            where.And(SdProdTbl.IsDisplayed, SqlWhere.Operator.Equal, true);

            // The as cast gives null rather than throwing if LookupList returns some other
            // collection type.
            return LookupList(db, where) as List<SdProd>; 
        }
        
    }
}
