/*
 * Row type for OsVarTbl whose two enum properties each map to a pair of columns, as NixService
 * does for ServiceStatus with StatusI and Status_LTHD.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class OsVar : TableRow<OsVar, OsVarTbl>
	{
		/* PROPERTIES */

		[FieldProperty(typeof(OsVarTbl), OsVarTbl.Fields.Name_LTH)]
		public string Name { get; set; }

		[FieldProperty(typeof(OsVarTbl), OsVarTbl.Fields.Value_LTH)]
		public string Value { get; set; }

		[FieldProperty(typeof(OsVarTbl), OsVarTbl.Fields.TypeI, OsVarTbl.Fields.Type_LTHD)]
		public OsVarTbl.VarType VarType { get; set; }

		[FieldProperty(typeof(OsVarTbl), OsVarTbl.Fields.ViewI, OsVarTbl.Fields.ViewStr)]
		public SystemView SystemView { get; set; }
	}
}
