/*
 * Row type for NixParsedTbl: each property is tied through FieldProperty to one column of that
 * table, and inherited TableRow members such as Write, Update and Lookup work from that mapping.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class NixParsed : TableRow<NixParsed, NixParsedTbl>
	{
		[FieldProperty(typeof(NixParsedTbl), NixParsedTbl.Fields.CmdUID_LTH)]
		public string CmdUID { get; set; }

		[FieldProperty(typeof(NixParsedTbl), NixParsedTbl.Fields.CmdName_LTH)]
		public string CmdName { get; set; }

		[FieldProperty(typeof(NixParsedTbl), NixParsedTbl.Fields.Cmd_LTH)]
		public string Cmd { get; set; }

		[FieldProperty(typeof(NixParsedTbl), NixParsedTbl.Fields.Args_LTH)]
		public string Args { get; set; }

		[FieldProperty(typeof(NixParsedTbl), NixParsedTbl.Fields.DataLine_LTH)]
		public string DataLine { get; set; }

		/// <summary>
		/// RowNumber is an int that matches the Num column RowNumber_LTH.
		/// </summary>
		[FieldProperty(typeof(NixParsedTbl), NixParsedTbl.Fields.RowNumber_LTH)]
		public int RowNumber { get; set; }
	}
}
