/*
 * Reads the product's version from SdProdTbl by ProductShortName, then uses that version and the
 * short name to look up the SfdcVersion column in SdProdVersionTbl. The second value is saved as a
 * database variable, and the command's status depends only on whether the second query succeeds.
 */
using System.Linq;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Get the alpha numeric version from the version table
	/// </summary>
	public class GetAlphaNumericVersion : DataFormatter
	{
		#region Properties
		public string ProductShortName { get; set; }

		protected override bool AddNameToSource { get { return true; } }

		#endregion

		#region Command Execution

		public override SdCmdTbl.Status Run()
		{
			SdCmdTbl.Status status = SdCmdTbl.Status.Completed;

			string alphaNumericValue = string.Empty;
			Sql sql = new Sql(Db, "SdProdTbl");
			sql.AddField(SdProdTbl.Version_LTH);

			SqlWhere where = new SqlWhere();
			where.And(SdProdTbl.ShortName, SqlWhere.Operator.Equals, ProductShortName);
			sql.Where = where;

			try
			{
				alphaNumericValue = sql.ExecuteScalar<string>();
			}
			catch (DbException)
			{
				// On failure, "Unknown" becomes the version value that the second query must
				// match.
				alphaNumericValue = "Unknown";
			}

			// try to get the sfcd version from the version table
			string version = string.Empty;
			Sql selectSFDCVersion = new Sql(Db, "SdProdVersionTbl");
			selectSFDCVersion.AddField(SdProdVersionTbl.SfdcVersion);

			SqlWhere versionWhere = new SqlWhere();
			versionWhere.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equals, ProductShortName);
			versionWhere.And(SdProdVersionTbl.Version, SqlWhere.Operator.Equals, alphaNumericValue);
			selectSFDCVersion.Where = versionWhere;
			try
			{
				version = selectSFDCVersion.ExecuteScalar<string>();
				status = SdCmdTbl.Status.Completed;
			}
			catch (DbException)
			{
				version = "Unknown";
				// Only a failure of the second query lowers the status. If the first query fails
				// but the second succeeds, the result is still Completed.
				status = SdCmdTbl.Status.LowerStatus;
			}

			// For a short name "ABC" the variable is "ABC.AlphaNumericVersion". It is written even
			// when the value is "Unknown".
			DbVar.Set(Db, ProductShortName + ".AlphaNumericVersion", version);
			return status;
		}

		#endregion
	}
}
