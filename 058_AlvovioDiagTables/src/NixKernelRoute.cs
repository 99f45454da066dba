/*
 * Describes the NixKernelRoute table as eight text columns, all capped at the default string
 * length, and exposes each as a static Field that pairs the table name with its Fields member.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class NixKernelRoute : Table
	{
		const string _tableName = "NixKernelRoute";

		/// <summary>
		/// Hides the inherited ToString with a static version returning the table name, which is
		/// how code names this table when it builds a Sql.
		/// </summary>
		new public static string ToString()
		{
			return _tableName;
		}

		public Fields Columns { get; private set; }

		public enum Fields
		{
			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Destination_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Gateway_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Genmask_LTH,

            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Flags_LTH,

			/// <summary>
			/// Metric_LTH, Ref_LTH and Use_LTH are declared Str like the rest, so any numeric
			/// ordering of them needs a conversion first; as text, "10" sorts before "9".
			/// </summary>
			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Metric_LTH,

            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Ref_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Use_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Interface_LTH
		}

		/// <summary>
		/// Members keep enum values 0 to 7 in declaration order, but the accessors below refer to
		/// each member by name, not by number.
		/// </summary>
		public static Field Destination_LTH { get { return new Field(_tableName, Fields.Destination_LTH); } }
		public static Field Gateway_LTH { get { return new Field(_tableName, Fields.Gateway_LTH); } }
		public static Field Genmask_LTH { get { return new Field(_tableName, Fields.Genmask_LTH); } }
		public static Field Flags_LTH { get { return new Field(_tableName, Fields.Flags_LTH); } }
		public static Field Metric_LTH { get { return new Field(_tableName, Fields.Metric_LTH); } }
		public static Field Ref_LTH { get { return new Field(_tableName, Fields.Ref_LTH); } }
		public static Field Use_LTH { get { return new Field(_tableName, Fields.Use_LTH); } }
		public static Field Interface_LTH { get { return new Field(_tableName, Fields.Interface_LTH); } }
	}
}
