/*
 * Maps rows of BEDB_BE2012MigTbl. BEDB_BE2012Mig exposes four columns as properties bound by
 * FieldProperty attributes, and BEDB_BE2012MigTbl supplies the table name, the column declarations
 * in Fields and one Field object per column for building queries. Neither class declares any save
 * or lookup logic; together they only describe the row's shape.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class BEDB_BE2012Mig : TableRow<BEDB_BE2012Mig, BEDB_BE2012MigTbl>
    {
        [FieldProperty(typeof(BEDB_BE2012MigTbl), BEDB_BE2012MigTbl.Fields.BE2012Mig_Old_Name)]
        public string Old_Name
        {
            get;
            set;
        }
        [FieldProperty(typeof(BEDB_BE2012MigTbl), BEDB_BE2012MigTbl.Fields.BE2012Mig_New_Name)]
        public string New_Name
        {
            get;
            set;
        }
        /// <summary>
        /// This Int32 column is the only one of the four declared with an index, and that index is
        /// Unique. The three string columns carry no length argument.
        /// </summary>
        [FieldProperty(typeof(BEDB_BE2012MigTbl), BEDB_BE2012MigTbl.Fields.BE2012Mig_Job_TypeInt)]
        public int Job_TypeInt
        {
            get;
            set;
        }
        [FieldProperty(typeof(BEDB_BE2012MigTbl), BEDB_BE2012MigTbl.Fields.BE2012Mig_Job_TypeStr)]
        public string Job_TypeStr
        {
            get;
            set;
        }
    }

    public class BEDB_BE2012MigTbl : Table
    {
        private const string _tableName = "BEDB_BE2012MigTbl";

        /// <summary>
        /// A static member hiding object.ToString, returning the table name for building queries.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Declaration order sets the numeric values 0 to 3, so inserting a member renumbers those
        /// after it.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BE2012Mig_Old_Name,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BE2012Mig_New_Name,
            [FieldEnum(FieldType.Int32, index: FieldIndex.Unique)]
            BE2012Mig_Job_TypeInt,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BE2012Mig_Job_TypeStr
        };

        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a new Field on each read, pairing _tableName with the enum member.
        /// </summary>
        public static Field BE2012Mig_Old_Name
        {
            get
            {
                return new Field(_tableName, Fields.BE2012Mig_Old_Name);
            }
        }

        public static Field BE2012Mig_New_Name
        {
            get
            {
                return new Field(_tableName, Fields.BE2012Mig_New_Name);
            }
        }

        public static Field BE2012Mig_Job_TypeInt
        {
            get
            {
                return new Field(_tableName, Fields.BE2012Mig_Job_TypeInt);
            }
        }

        public static Field BE2012Mig_Job_TypeStr
        {
            get
            {
                return new Field(_tableName, Fields.BE2012Mig_Job_TypeStr);
            }
        }
    }
}
