/*
 * Lays out NixParsedTbl: three indexed, length-capped text columns, two unindexed text columns
 * declared without MaxLength, and an unindexed numeric row number, each reachable as a static
 * Field.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NixParsedTbl : Table
    {
		const string _tableName = "NixParsedTbl";

		new public static string ToString()
		{
			return _tableName;
		}
		
		public Fields Columns { get; private set;}

		public enum Fields
		{
			[FieldEnum(FieldType.Str, FieldIndex.Indexed, MaxLength=FieldProperties.DefaultStrLength)]
			CmdUID_LTH,  // Unique id, since two same commands will run

			/// <summary>
			/// CmdName_LTH is the only column capped by DefaultFileNameLength instead of
			/// DefaultStrLength.
			/// </summary>
			[FieldEnum(FieldType.Str, FieldIndex.Indexed, MaxLength=FieldProperties.DefaultFileNameLength)]
			CmdName_LTH,

			[FieldEnum(FieldType.Str, FieldIndex.Indexed, MaxLength=FieldProperties.DefaultStrLength)]
			Cmd_LTH,  // The command being executed

			[FieldEnum(FieldType.Str, FieldIndex.None)]
		    Args_LTH, // Arguments to the command

			/// <summary>
			/// Args_LTH and DataLine_LTH take no MaxLength and no index, unlike the three columns
			/// above them.
			/// </summary>
			[FieldEnum(FieldType.Str, FieldIndex.None)]
			DataLine_LTH,

		    [FieldEnum(FieldType.Num, FieldIndex.None)]
			RowNumber_LTH
		}

		static public Field CmdUID_LTH { get { return new Field(_tableName, Fields.CmdUID_LTH); } }
		static public Field CmdName_LTH { get { return new Field(_tableName, Fields.CmdName_LTH); } }
		static public Field Cmd_LTH { get { return new Field(_tableName, Fields.Cmd_LTH); } }
		static public Field Args_LTH { get { return new Field(_tableName, Fields.Args_LTH); } }
		static public Field DataLine_LTH { get { return new Field(_tableName, Fields.DataLine_LTH); } }
        /// <summary>
        /// RowNumber_LTH is Num, which pairs with the int RowNumber property on NixParsed.
        /// </summary>
        static public Field RowNumber_LTH { get { return new Field(_tableName, Fields.RowNumber_LTH); } }
	}
}
