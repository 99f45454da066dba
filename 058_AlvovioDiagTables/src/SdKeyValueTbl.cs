/*
 * Describes the key/value table to the Framework database layer. The Fields enum lists its columns
 * with their storage types. Status gives the numeric codes kept in StatusI, and the static
 * accessors turn each column into a Field bound to the table name for building queries.
 */
namespace Alvovio.Diag.Tables
{
    using Framework;

    public class SdKeyValueTbl : Table
    {
        private const string _tableName = "SdKeyValueTbl";

        /// <summary>
        /// Hides the inherited ToString with a static one, so the table name can be read from the
        /// type itself without an instance.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        #region Enum Field Definitions

        public enum Fields
        {
            [FieldEnum(FieldType.Character)] Product,
            [FieldEnum(FieldType.Character)] LookupName,
            [FieldEnum(FieldType.Character)] Key,
            [FieldEnum(FieldType.Character)] Value,
            /// <summary>
            /// StatusI holds the integer value of a Status member; its index allows duplicates, so
            /// many rows can share one status.
            /// </summary>
            [FieldEnum(FieldType.Integer, FieldIndex.AllowDups)] StatusI,
            [FieldEnum(FieldType.Character)] Status_LTH
        }

        #endregion

        #region Enum Value Definitions

        /// <summary>
        /// Implicit values are Error 0, Warning 1, Ok 2, Information 3 and Unknown 4; every alias
        /// below reuses one of these five numbers.
        /// </summary>
        public enum Status
        {
            Error,
            Warning,
            Ok,
            Information,
            Unknown,
            // the names the EV collectors give a gathered value, an alert, a note (RHC_EVAlerts reports None as an error)
            Gather = Information, Info = Information, Informational = Information, Log = Information, None = Error, Off = Information, ErrorWarn = Warning, Warn = Warning, Alert = Warning, OkWithOptions = Ok, Success = Ok, Good = Ok,
            /// <summary>
            /// The lowercase aliases let lowercase status names resolve to the same codes, e.g.
            /// success gives 2 like Ok.
            /// </summary>
            failure = Error,
            warning = Warning,
            success = Ok,
        };

        #endregion

        #region Table Accessors
        /// <summary>
        /// Each accessor builds a new Field for this table's column on every call.
        /// </summary>
        public static Field Product
        {
            get { return new Field(_tableName, Fields.Product); }
        }

        public static Field LookupName
        {
            get { return new Field(_tableName, Fields.LookupName); }
        }

        public static Field Key
        {
            get { return new Field(_tableName, Fields.Key); }
        }

        public static Field Value
        {
            get { return new Field(_tableName, Fields.Value); }
        }

        public static Field StatusI
        {
            get { return new Field(_tableName, Fields.StatusI); }
        }

        public static Field Status_LTH
        {
            get { return new Field(_tableName, Fields.Status_LTH); }
        }

        #endregion
    }
}
