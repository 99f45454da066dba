/*
 * Maps one task record to the AgentTaskTbl table. AgentTask holds the column values as properties,
 * each tied to a column by a FieldProperty attribute. AgentTaskTbl supplies the table name,
 * declares each column's type, index and length in its Fields enum, and hands out Field objects
 * for building queries. Save uses those Field objects to look up the row by TaskId, then calls
 * Write or, when a row matches, stamps ModifiedOn and calls Update with a fixed column list.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class AgentTask : TableRow<AgentTask, AgentTaskTbl>
    {
        /// <summary>
        /// Save looks up the row by this value, and the update column list leaves it out, so a row
        /// keeps the TaskId it was first saved under.
        /// </summary>
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.TaskId)]
        public Int64 TaskId
        {
            get;
            set;
        }
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.TaskName)]
        public LtString Name
        {
            get;
            set;
        }
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.TaskOutput)]
        public LtString Output
        {
            get;
            set;
        }
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.TaskStatus)]
        public TaskStatus Status
        {
            get;
            set;
        }
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.IsUploaded)]
        public bool IsUploaded
        {
            get;
            set;
        }
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.CreatedOn)]
        public DateTime CreatedOn
        {
            get;
            set;
        }
        [FieldProperty(typeof(AgentTaskTbl), AgentTaskTbl.Fields.ModifiedOn)]
        public DateTime ModifiedOn
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when the lookup and the chosen Write or Update finish, and false on
        /// DbException. Other exceptions reach the caller, as do any thrown while the query is
        /// built before the try.
        /// </summary>
        public bool Save(Db db)
        {
            Sql sql = new Sql(db, AgentTaskTbl.ToString());
            sql.AddField(AgentTaskTbl.TaskId);
            sql.Where.And(AgentTaskTbl.TaskId, SqlWhere.Operator.Equals, this.TaskId);
            try
            {
                // Zero rows for this TaskId leads to Write, and one or more leads to Update. Two
                // saves with the same TaskId therefore take the Write path only the first time,
                // provided the first one stored the row.
                if (sql.ExecuteRows().Rows.Count == 0)
                {
                    this.Write(db);
                }
                else
                {
                    // Save sets ModifiedOn, in UTC, only on this path. On the Write path,
                    // CreatedOn and ModifiedOn keep whatever values the caller gave.
                    this.ModifiedOn = DateTime.UtcNow;
                    // The list leaves out TaskId and CreatedOn. It reuses sql.Where, so the update
                    // is filtered by the same TaskId equality as the lookup.
                    this.Update(db, new List<Field>() { AgentTaskTbl.TaskName, AgentTaskTbl.TaskOutput, AgentTaskTbl.TaskStatus, AgentTaskTbl.IsUploaded, AgentTaskTbl.ModifiedOn }, sql.Where);
                }
                return true;
            }
            catch (DbException)
            {
                return false;
            }
        }
    }

    public class AgentTaskTbl : Table
    {
        private const string _tableName = "AgentTaskTbl";

        /// <summary>
        /// A static member that hides object.ToString. AgentTaskTbl.ToString() gives the table
        /// name, as Save uses it, but ToString called on an instance through an object reference
        /// does not reach this method.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Members take numeric values 0 to 6 in declaration order, so inserting or reordering
        /// members shifts the values of those after them.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Int64)]
            TaskId,
            /// <summary>
            /// Declared unique with length 50, but Save's existence check uses only TaskId, so a
            /// new TaskId carrying a name already in the table still goes to Write.
            /// </summary>
            [FieldEnum(FieldType.String, index: FieldIndex.Unique, length: 50)]
            TaskName,
            [FieldEnum(FieldType.String, index: FieldIndex.None, length: 3000)]
            TaskOutput,
            [FieldEnum(FieldType.Int32)]
            TaskStatus,
            [FieldEnum(FieldType.Boolean)]
            IsUploaded,
            [FieldEnum(FieldType.DateTime)]
            CreatedOn,
            [FieldEnum(FieldType.DateTime)]
            ModifiedOn
        };

        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// Each read builds a new Field from the table name and one enum member, for use in query
        /// fields, filters and the update list.
        /// </summary>
        public static Field TaskId
        {
            get
            {
                return new Field(_tableName, Fields.TaskId);
            }
        }

        public static Field TaskName
        {
            get
            {
                return new Field(_tableName, Fields.TaskName);
            }
        }

        public static Field TaskOutput
        {
            get
            {
                return new Field(_tableName, Fields.TaskOutput);
            }
        }

        public static Field TaskStatus
        {
            get
            {
                return new Field(_tableName, Fields.TaskStatus);
            }
        }

        public static Field IsUploaded
        {
            get
            {
                return new Field(_tableName, Fields.IsUploaded);
            }
        }

        public static Field CreatedOn
        {
            get
            {
                return new Field(_tableName, Fields.CreatedOn);
            }
        }

        public static Field ModifiedOn
        {
            get
            {
                return new Field(_tableName, Fields.ModifiedOn);
            }
        }
    }
}
