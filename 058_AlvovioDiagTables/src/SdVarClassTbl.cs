/*
 * Describes the SdVarClassTbl table used by SdVarClass. It has five columns: a row id, the owning
 * Source name, and the object's XML, type name and assembly. Each static Field property builds a
 * column reference for queries.
 */
using System;
using Alvovio.Diag.Framework;
using System.Xml.Serialization;
using System.Runtime.Remoting;

namespace Alvovio.Diag.Tables
{
    #region SqlTable SdVarClassTbl

    public class SdVarClassTbl : Table
    {
        private const string _tableName = "SdVarClassTbl";

        // Returns the name of this table
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Source has a secondary index because SdVarClass looks rows up by source name. XmlType
        /// and XmlAssembly, which Update filters on, have no index.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.RowId)]
            RowId = 0,
            [FieldEnum(FieldType.String, FieldIndex.Secondary)]
            Source,
            [FieldEnum(FieldType.String)]
            XmlObject,
            [FieldEnum(FieldType.String)]
            XmlType,
            [FieldEnum(FieldType.String)]
            XmlAssembly,
        }

        public SdVarClassTbl.Fields Columns { get; private set; }

        #region FieldEnums
        /// <summary>
        /// Each getter makes a new Field naming this table and column on every read.
        /// </summary>
        public static Field RowId
        {
            get { return new Field(_tableName, Fields.RowId); }
        }

        public static Field Source
        {
            get { return new Field(_tableName, Fields.Source); }
        }

        public static Field XmlObject
        {
            get { return new Field(_tableName, Fields.XmlObject); }
        }

        public static Field XmlType
        {
            get { return new Field(_tableName, Fields.XmlType); }
        }

        public static Field XmlAssembly
        {
            get { return new Field(_tableName, Fields.XmlAssembly); }
        }
        #endregion
    }
	
    #endregion
}
