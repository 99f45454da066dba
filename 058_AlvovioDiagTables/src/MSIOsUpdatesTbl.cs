/*
 * Describes the table that holds operating system update records: its name, its four string
 * columns and a Field getter for each column. Queries such as MSIOsUpdates.LookupByPatchId use
 * these getters to address a column.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class MSIOsUpdatesTbl : Table
    {
        private const string _tableName = "MSIOsUpdatesTbl";

        public static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// Members number from zero in declaration order, so PatchID_LTH is 0, InstalledOn_LTH
            /// is 2 and ReleaseType_LTH is 3. Inserting a member here shifts the value of every
            /// later one.
            /// </summary>
            [FieldEnum(FieldType.String)] PatchID_LTH = 0,
            [FieldEnum(FieldType.String)] PatchName_LTH,
            [FieldEnum(FieldType.String)] InstalledOn_LTH,
            [FieldEnum(FieldType.String)] ReleaseType_LTH,
        }

        public static Field PatchID_LTH { get { return new Field(_tableName, Fields.PatchID_LTH); } }
        
        public static Field PatchName_LTH { get { return new Field(_tableName, Fields.PatchName_LTH); } }        

        public static Field InstalledOn_LTH { get { return new Field(_tableName, Fields.InstalledOn_LTH); } }

        public static Field ReleaseType_LTH { get { return new Field(_tableName, Fields.ReleaseType_LTH); } }
    }
}
