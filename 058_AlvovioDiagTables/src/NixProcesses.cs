/*
 * Defines the NixProcesses table with thirteen columns. UID_LTH, PID_LTH, PPID_LTH and
 * Priority_LTH are numeric, and the other nine are text capped at the default string length. Each
 * column has a static Field getter for use in queries.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NixProcesses : Table
    {
        const string _tableName = "NixProcesses";

        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
            ProcessFlags_LTH,

            /// <summary>
            /// UID_LTH through Priority_LTH are Num, the same column type that NixParsed and
            /// NixService map to int properties.
            /// </summary>
            [FieldEnum(FieldType.Num)]
            UID_LTH,

            [FieldEnum(FieldType.Num)]
            PID_LTH,

            [FieldEnum(FieldType.Num)]
            PPID_LTH,

            [FieldEnum(FieldType.Num)]
            Priority_LTH,

			/// <summary>
			/// From NiceValue_LTH on, every column is Str, so numeric-looking values such as
			/// VSZ_LTH and RSS_LTH would sort as text; for example, "900" sorts after "1000".
			/// </summary>
			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			NiceValue_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			VSZ_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			RSS_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			WChan_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Status_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Tty_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			CpuTime_LTH,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
			Command_LTH
        }

        /// <summary>
        /// Each getter returns a fresh Field for this table and one Fields member, so callers never
        /// share one Field instance between reads.
        /// </summary>
        public static Field ProcessFlags_LTH { get { return new Field(_tableName, Fields.ProcessFlags_LTH); } }
        public static Field UID_LTH { get { return new Field(_tableName, Fields.UID_LTH); } }
        public static Field PID_LTH { get { return new Field(_tableName, Fields.PID_LTH); } }
        public static Field PPID_LTH { get { return new Field(_tableName, Fields.PPID_LTH); } }
        public static Field Priority_LTH { get { return new Field(_tableName, Fields.Priority_LTH); } }
		public static Field NiceValue_LTH { get { return new Field(_tableName, Fields.NiceValue_LTH); } }
		public static Field VSZ_LTH { get { return new Field(_tableName, Fields.VSZ_LTH); } }
		public static Field RSS_LTH { get { return new Field(_tableName, Fields.RSS_LTH); } }
		public static Field WChan_LTH { get { return new Field(_tableName, Fields.WChan_LTH); } }
		public static Field Status_LTH { get { return new Field(_tableName, Fields.Status_LTH); } }
		public static Field Tty_LTH { get { return new Field(_tableName, Fields.Tty_LTH); } }
		public static Field CpuTime_LTH { get { return new Field(_tableName, Fields.CpuTime_LTH); } }
		public static Field Command_LTH { get { return new Field(_tableName, Fields.Command_LTH); } }
    }
}
