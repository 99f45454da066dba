/*
 * Declares the schema of the EPClientExceptionTbl table for the diagnostics framework. The Fields
 * enum lists the columns and tags each one with a Framework.FieldType, and the Source enum lists
 * the values the SourceI_LTH/Source_LTH pair describes. Static properties turn each enum member
 * into a Framework.Field bound to the table name, which query code such as SqlWhere takes. Unlike
 * the other table classes here, no column is typed PrimaryLong, so this schema has no RowId
 * column.
 */
using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EPClientExceptionTbl : Framework.Table
    {
        #region Fields

        /// <summary>
        /// Column list; each member's FieldEnum attribute gives its storage type. Members take
        /// implicit values 0, 1, 2 and so on in declaration order, so inserting or reordering
        /// members changes the number behind each column.
        /// </summary>
        public enum   Fields
        {
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ExceptionType_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ExcludeSubdirectories_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ExtensionList_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            FirstAction_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Name_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Owner_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ProtectionTechnology_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ScanCategories_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            SecondAction_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Value_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            ExpandedValue_LTH,
            /// <summary>
            /// SourceI_LTH (Integer) and Source_LTH (text) follow the same paired pattern that
            /// EPClientManager binds to one enum property through a two-field FieldProperty.
            /// </summary>
            [FieldEnum(Framework.FieldType.Integer)]
            SourceI_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Source_LTH,
        }

        /// <summary>
        /// Implicit values are Admin=0, User=1, GlobalExceptions=2, ExceptionDetails=3; reordering
        /// changes these numbers.
        /// </summary>
        public enum Source
        {
            Admin,
            User,
            GlobalExceptions,
            ExceptionDetails,
        };

        #endregion

        #region Data

        /// <summary>
        /// Single source of the table name, shared by ToString and every Field getter below.
        /// </summary>
        private const string _tableName = "EPClientExceptionTbl";

        #endregion

        #region Public Interface

        /// <summary>
        /// Static, so callers get the table name without an instance; 'new' is required because the
        /// name clashes with object.ToString.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Only this class can assign it.
        /// </summary>
        public Fields Columns { get; private set; }

        /// <summary>
        /// Each getter builds a new Field from the table name and the matching Fields member on
        /// every access; the remaining getters follow the same pattern.
        /// </summary>
        public static Framework.Field ExceptionType_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ExceptionType_LTH);
            }
        }

        public static Framework.Field ExcludeSubdirectories_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ExcludeSubdirectories_LTH);
            }
        }

        public static Framework.Field ExtensionList_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ExtensionList_LTH);
            }
        }

        public static Framework.Field FirstAction_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.FirstAction_LTH);
            }
        }

        public static Framework.Field Name_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Name_LTH);
            }
        }

        public static Framework.Field Owner_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Owner_LTH);
            }
        }

        public static Framework.Field ProtectionTechnology_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ProtectionTechnology_LTH);
            }
        }

        public static Framework.Field ScanCategories_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ScanCategories_LTH);
            }
        }

        public static Framework.Field SecondAction_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.SecondAction_LTH);
            }
        }

        public static Framework.Field Value_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Value_LTH);
            }
        }

        public static Framework.Field ExpandedValue_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ExpandedValue_LTH);
            }
        }

        public static Framework.Field SourceI_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.SourceI_LTH);
            }
        }

        public static Framework.Field Source_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Source_LTH);
            }
        }

        #endregion
    }
}
