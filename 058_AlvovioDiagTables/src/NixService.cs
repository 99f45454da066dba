using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	/// <summary>
	/// Row type for one service. The status maps to two columns, a number and its description.
	/// </summary>
	public class NixService : TableRow<NixService, NixServiceTbl>
	{
		[FieldProperty(typeof(NixServiceTbl), NixServiceTbl.Fields.RowId)]
		public long	RowId { get; set; }

		[FieldProperty(typeof(NixServiceTbl), NixServiceTbl.Fields.ServiceName_LTH)]
		public string ServiceName { get; set; }

		[FieldProperty(typeof(NixServiceTbl), NixServiceTbl.Fields.StatusI, NixServiceTbl.Fields.Status_LTHD)]
		public NixServiceTbl.ServiceStatus ServiceStatus { get; set; }

		[FieldProperty(typeof(NixServiceTbl), NixServiceTbl.Fields.ProcessId_LTH)]
		public int ProcessId { get; set; }

		/* METHODS */

		/// <summary>
		/// Lookup a Service by  given name.
		/// </summary>
		/// <param name="db">the Db to query</param>
		/// <param name="serviceName">the name of the service to lookup</param>
		/// <returns>the object from the database, or null if no match is found</returns>
		public static NixService Lookup(Db db, string serviceName)
		{
			// Uses Like, so a serviceName holding wildcard characters can match several services;
			// Lookup(db, where) decides which match is returned.
			SqlWhere where = new SqlWhere();
			where.And(NixServiceTbl.ServiceName_LTH, SqlWhere.Operator.Like, serviceName);

			return Lookup(db, where);
		}
	}
}
