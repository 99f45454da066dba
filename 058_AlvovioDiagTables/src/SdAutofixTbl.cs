/*
 * Describes the SdAutofixTbl table for the framework: its name, its six columns, and how each
 * column is typed and indexed. Each static property builds a Field that pairs the table name with
 * one Fields member, so callers can name a column in a query without writing the string
 * themselves.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdAutofixTbl : Table
    {
        private const string _tableName = "SdAutofixTbl";
        /// <summary>
        /// Returns the same constant that every Field getter below passes, so the table name is
        /// defined in one place.
        /// </summary>
        new public static string ToString ()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field AutofixId
        {
            get
            {
               // A new Field is built on each read, and nothing is cached.
               return new Field ( _tableName, Fields.AutofixId );
            }
        }

        public static Field AutofixResultI
        {
            get
            {
               return new Field ( _tableName, Fields.AutofixResultI );
            }
        }
        
        public static Field DataType
        {
            get
            {
               return new Field ( _tableName, Fields.DataType );
            }
        }
        
        public static Field DataDll
        {
            get
            {
               return new Field ( _tableName, Fields.DataDll );
            }
        }
        public static Field AutofixType
        {
            get
            {
               return new Field ( _tableName, Fields.AutofixType );
            }
        }
        
        public static Field AutofixDll
        {
            get
            {
               return new Field ( _tableName, Fields.AutofixDll );
            }
        }

        /// <summary>
        /// Members take implicit values 0 to 5 in declaration order, so inserting or reordering a
        /// member shifts the value of every member after it.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnumAttribute(FieldType.String, FieldIndex.PrimaryKey)]
            AutofixId,
            [FieldEnumAttribute(FieldType.Int, FieldIndex.Indexed)]
            AutofixResultI,
            [FieldEnumAttribute(FieldType.String)]
            DataType,
            [FieldEnumAttribute(FieldType.String)]
            DataDll,
            [FieldEnumAttribute(FieldType.String)]
            AutofixType,
            [FieldEnumAttribute(FieldType.String)]
            AutofixDll
        }
    }
}
