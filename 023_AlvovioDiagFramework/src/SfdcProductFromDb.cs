/*
 * Maps a product's short name and file version to SFDC product and version strings by querying the
 * product-version table. Each Find method builds a filter, reads the table and, on a hit, writes
 * Product and Version, so callers read those properties after checking the returned result. The
 * methods differ in how they choose a row: the row with Current status, the highest version with
 * an SFDC entry, a per-row version match, or the closest lower version.
 */
namespace Alvovio.Diag.Framework {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using Alvovio.Diag.Database;
    using Tables;

	internal class SfdcProductFromDb {

		private readonly Db _Db;

		internal IProduct IProduct { get; private set; }
		internal string Product { get; set; }
		internal string Version { get; set; }

		internal SfdcProductFromDb(Db db, IProduct iProduct) {
			_Db = db;
			this.IProduct = iProduct;
		}

		/// <summary>
		/// Matches the product's Current row; as ExecuteSql shows, the result then depends on that
		/// row's HasSfdcEntry flag.
		/// </summary>
		internal SfdcProduct.Result FindUsingProductAndCurrent() {
			var sql = CreateSql();
			sql.Where.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equal, this.IProduct.ShortName);
			sql.Where.And(SdProdVersionTbl.Status, SqlWhere.Operator.Equal, (int)SdProdVersionTbl.VersionStatus.Current);
			return ExecuteSql(sql);
		}

		internal SfdcProduct.Result FindUsingProductAndSfdc() {
			var sql = CreateSql();
			sql.Where.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equal, this.IProduct.ShortName);
			sql.Where.And(SdProdVersionTbl.HasSfdcEntry, SqlWhere.Operator.Equal, true);
			// The descending order makes ExecuteSql pick the highest version that has an SFDC
			// entry.
			sql.AddOrderBy(SdProdVersionTbl.Version, SqlInst.OrderBy.Descending);
			return ExecuteSql(sql);
		}

		internal SfdcProduct.Result FindUsingProductAndVersion() {
			var sql = CreateSql();
			sql.Where.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equal, this.IProduct.ShortName);
			var lookupList = TableRow<SdProdVersion, SdProdVersionTbl>.LookupList(_Db, sql.Where);
			if (lookupList.Count == 0) {
				return ReturnNotMatched(true, true);
			}
			// The first row whose version string equals GetFileVersion's answer wins, and later
			// matches are ignored.
			foreach (var sdProdVersion in lookupList) {
				if (sdProdVersion.VersionString != GetFileVersion(sdProdVersion)) continue;
				Product = sdProdVersion.SfdcProduct;
				Version = sdProdVersion.SfdcVersion;
				return SfdcProduct.Result.Ok;
			}
			return ReturnNotMatched(true, true);
		}

		private String GetFileVersion(SdProdVersion version) {
			if (version.SfdcVersionMatch == SdProdVersionTbl.SfdcVersionMatchType.Full) {
				return this.IProduct.Version;
			}
			var fileVersion = new SdVersion(SdVersion.Type.BinaryProduct, this.IProduct.Version);
			// With a Full match type the product version is returned, so the row matches only on
			// exact string equality. Otherwise, if the computed match length equals the match
			// type's integer value, the row's own string is returned so the caller's equality
			// check succeeds; if not, the product version comes back and only an exact equality
			// can match.
			int matchLength = fileVersion.GetMatchLength(version.VersionString);
			if (matchLength != (int)version.SfdcVersionMatch) {
				return this.IProduct.Version;
			}
			return version.VersionString;
		}

		/// <summary>
		/// Tries the Current row of each listed product and copies the first one found; if none is
		/// found, a fixed product and version are set. NoTableEntry is returned in both cases.
		/// </summary>
		internal SfdcProduct.Result FindAnySfdcProductVersion() {
			var products = new List<string>() {
				SdProd.ProductShortName.AlvovioForEndpointCs.ToString(),
			};
			foreach (var product in products) {
				var productTmp = new Product() { ShortName = product, Status = ProductStatus.Installed };
				var sfdcProduct = new SfdcProductFromDb(_Db, productTmp);
				if (sfdcProduct.FindUsingProductAndCurrent() != SfdcProduct.Result.Ok) continue;
				this.Product = sfdcProduct.Product;
				this.Version = sfdcProduct.Version;
				return SfdcProduct.Result.NoTableEntry;
			}
			this.Product = "Endpoint Protection";
			this.Version = "12.1 RU4";
			return SfdcProduct.Result.NoTableEntry;
		}

		/// <summary>
		/// The field order fixes the column indexes that ExecuteSql reads: 0 is product, 1 is
		/// version, 2 is HasSfdcEntry.
		/// </summary>
		private Sql<SdProdVersionTbl> CreateSql() {
			var sql = new Sql<SdProdVersionTbl>(_Db);
			sql.AddField(SdProdVersionTbl.SfdcProduct);
			sql.AddField(SdProdVersionTbl.SfdcVersion);
			sql.AddField(SdProdVersionTbl.HasSfdcEntry);
			return sql;
		}

		private SfdcProduct.Result ExecuteSql(Sql<SdProdVersionTbl> sql) {
			try {
			    var dataRowCollection = sql.ExecuteRows().Rows;
			    // With no rows, NotMatched is returned and Product and Version keep their previous
			    // values.
			    if (dataRowCollection.Count == 0) {
					return SfdcProduct.Result.NotMatched;
				}
	            // Only the first row is used, and null columns become empty strings.
	            Product = (dataRowCollection[0].ItemArray[0] ?? "").ToString();
	            Version = (dataRowCollection[0].ItemArray[1] ?? "").ToString();
                // Ok only when HasSfdcEntry is a true boolean; false or a non-boolean value gives
                // NoTableEntry.
                return ((dataRowCollection[0].ItemArray[2] as bool?) ?? false) ? SfdcProduct.Result.Ok : SfdcProduct.Result.NoTableEntry;
			} catch (DbException) {
			}
			// Reached only after a DbException, and clears both properties.
			return ReturnNotMatched(true, true);
		}

		private SfdcProduct.Result ReturnNotMatched(bool isProductEmpty, bool isVersionEmpty) {
			if (isProductEmpty) {
				Product = String.Empty;
			}
			if (isVersionEmpty) {
				Version = String.Empty;
			}
			return SfdcProduct.Result.NotMatched;
		}

		/// <summary>
		/// Picks the row with the highest version at or below the file version. For example, file
		/// 12.1.5 with rows 12.1.2, 12.1.4 and 12.2.0 picks 12.1.4. It copies that row's SFDC
		/// values and returns NotMatched. With no rows it returns NoTableEntry and leaves the
		/// properties unchanged.
		/// </summary>
		public SfdcProduct.Result FindUsingProductAndClosestVersion() {
			SdVersion fileVersion = new SdVersion(SdVersion.Type.BinaryProduct, this.IProduct.Version);
			SdVersion bestVersionMatch = null;

			SdProdVersion bestDbMacth = null;
			List<SdProdVersion> versionList = GetProdVersions(fileVersion);
			if (versionList.Count == 0) {
				return SfdcProduct.Result.NoTableEntry;
			}

			foreach (SdProdVersion prodVer in versionList) {
				SdVersion dbVersion = new SdVersion(SdVersion.Type.BinaryProduct, prodVer.VersionString);
				if (fileVersion.CompareTo(dbVersion) >= 0){
					if (ReferenceEquals(bestVersionMatch, null)) {
						bestVersionMatch = dbVersion;
						bestDbMacth = prodVer;
					} if (bestVersionMatch.CompareTo(dbVersion) == SdVersion.Result.Less) {
						bestVersionMatch = dbVersion;
						bestDbMacth = prodVer;
					}
				} 
			}
			
			// No row was at or below the file version, so the lowest row version is used instead.
			if (ReferenceEquals(bestVersionMatch, null)) {
				bestVersionMatch = new SdVersion(SdVersion.Type.BinaryProduct, versionList[0].VersionString);
				bestDbMacth = versionList[0];

				foreach (var item in versionList) {
					SdVersion tmp = new SdVersion(SdVersion.Type.BinaryProduct, item.VersionString);
					if (bestVersionMatch.CompareTo(tmp) == SdVersion.Result.Greater) {
						bestVersionMatch = tmp;
						bestDbMacth = item;
					}
				}
			}
								
			Product = bestDbMacth.SfdcProduct;
			Version = bestDbMacth.SfdcVersion;
			
			return SfdcProduct.Result.NotMatched;
		}
		
		/// <summary>
		/// Filters to rows whose version begins with the file version's first number and a dot; for
		/// example, 12.1.5 gives the pattern "12.%". If that finds nothing, the query is retried
		/// with the short name alone.
		/// </summary>
		private List<SdProdVersion> GetProdVersions(SdVersion fileVers) {
			SqlWhere where = new SqlWhere();
            where.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equal, this.IProduct.ShortName);
			List<int> dottedDecimalList = fileVers.SplitDottedDecimal();
			if (dottedDecimalList.Count > 0) {
                where.And(SdProdVersionTbl.Version, SqlWhere.Operator.Like, dottedDecimalList[0].ToString() + ".%");
			}
			List<SdProdVersion> versionList = new List<SdProdVersion>(TableRow<SdProdVersion, SdProdVersionTbl>.LookupList(_Db, where));
			if (versionList.Count > 0) {
				return versionList;
			}
			where = new SqlWhere();
            where.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equal, this.IProduct.ShortName);
			return new List<SdProdVersion>(TableRow<SdProdVersion, SdProdVersionTbl>.LookupList(_Db, where));
		}
	}
}
