/*
 * Declares the LicenseTbl layout: the Fields enum lists nineteen columns, each tagged with the
 * storage type the framework is to use, and the static properties wrap each column in a Field
 * bound to the table name for use in queries.
 */
using System;

namespace Alvovio.Diag.Tables {
    /// <summary>
    /// License information.
    /// </summary>
    public class LicenseTbl : Framework.Table
    {
        /// <summary>
        /// Table name returned by ToString and stored in every Field built below; changing it
        /// changes the table that those Fields refer to.
        /// </summary>
        private const string _tableName = "LicenseTbl";
        public static new string ToString() { return _tableName; }

        /// <summary>
        /// Each attribute fixes a column's storage type, so stored values must match it:
        /// ValidDays_LTH, WarnPeriod_LTH, GracePeriod_LTH and StatusI are Int, SignDate_LTH is
        /// DateTime and Trial_LTH is Bool, while StartDate_LTH, EndDate_LTH, Count_LTH, Expiry_LTH
        /// and DaysLeft_LTH are declared String.
        /// </summary>
        public enum Fields
        {
            [Framework.FieldEnum(Framework.FieldType.String)]
            Product,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Name_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Version_LTH,

            [Framework.FieldEnum(Framework.FieldType.Int)]
            ValidDays_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            StartDate_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            EndDate_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Count_LTH,

            [Framework.FieldEnum(Framework.FieldType.Int)]
            WarnPeriod_LTH,

            [Framework.FieldEnum(Framework.FieldType.Int)]
            GracePeriod_LTH,

            /// <summary>
            /// StatusI is an integer column kept beside the string column Status_LTHD; they are
            /// separate columns, and nothing in this type keeps them in step.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Int)]
            StatusI,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Status_LTHD,

            [Framework.FieldEnum( Framework.FieldType.String)]
            Expiry_LTH,

            [Framework.FieldEnum( Framework.FieldType.String)]
            DaysLeft_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            LicenseName_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            SerialNumber_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            FulfillmentID_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            SerialID_LTH,

            [Framework.FieldEnum(Framework.FieldType.DateTime)]
            SignDate_LTH,

            [Framework.FieldEnum(Framework.FieldType.Bool)]
            Trial_LTH,
        }
        public  Fields Columns { get; private set; }

        /// <summary>
        /// The first nine accessors drop the _LTH suffix (Name reads Name_LTH, Version reads
        /// Version_LTH, and so on), while the accessors from StatusI onward repeat the enum names
        /// exactly, so callers must use the accessor names as declared.
        /// </summary>
        public static Framework.Field Product { get { return new Alvovio.Diag.Framework.Field(_tableName, Fields.Product); } }
        public static Framework.Field Name { get { return new Alvovio.Diag.Framework.Field(_tableName, Fields.Name_LTH); } }
        public static Framework.Field Version { get { return new Framework.Field(_tableName, Fields.Version_LTH); } }
        public static Framework.Field ValidDays { get { return new Framework.Field(_tableName, Fields.ValidDays_LTH); } }
        public static Framework.Field StartDate { get { return new Framework.Field(_tableName, Fields.StartDate_LTH); } }
        public static Framework.Field EndDate { get { return new Framework.Field(_tableName, Fields.EndDate_LTH); } }
        public static Framework.Field Count { get { return new Framework.Field(_tableName, Fields.Count_LTH); } }
        public static Framework.Field WarnPeriod { get { return new Framework.Field(_tableName, Fields.WarnPeriod_LTH); } }
        public static Framework.Field GracePeriod { get { return new Framework.Field(_tableName, Fields.GracePeriod_LTH); } }
        public static Framework.Field StatusI { get { return new Framework.Field(_tableName, Fields.StatusI); } }
        public static Framework.Field Status_LTHD { get { return new Framework.Field(_tableName, Fields.Status_LTHD); } }
        public static Framework.Field Expiry_LTH { get { return new Framework.Field( _tableName, Fields.Expiry_LTH); } }
        public static Framework.Field DaysLeft_LTH { get { return new Framework.Field( _tableName, Fields.DaysLeft_LTH); } }
        public static Framework.Field LicenseName_LTH { get { return new Framework.Field(_tableName, Fields.LicenseName_LTH); } }
        public static Framework.Field SerialNumber_LTH { get { return new Framework.Field(_tableName, Fields.SerialNumber_LTH); } }
        public static Framework.Field FulfillmentID_LTH { get { return new Framework.Field(_tableName, Fields.FulfillmentID_LTH); } }
        public static Framework.Field SerialID_LTH { get { return new Framework.Field(_tableName, Fields.SerialID_LTH); } }
        public static Framework.Field SignDate_LTH { get { return new Framework.Field(_tableName, Fields.SignDate_LTH); } }
        public static Framework.Field Trial_LTH { get { return new Framework.Field(_tableName, Fields.Trial_LTH); } }
    }
}
