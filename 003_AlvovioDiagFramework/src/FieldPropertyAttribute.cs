using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Applied to properties of row classes; TableRow reads it through reflection to decide which
    /// properties are written, updated or read back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldPropertyAttribute : System.Attribute
    {
        public string DottedName {
            get { return TableName + "." + FieldName; }
        }

        /// <summary>
        /// If a class represents a database, like 'SdDb' or 'StDb' etc, the TableName is the name of a class, without
        /// any namespaces.  Ex, 'SdHitTbl'.
        /// </summary>
        public string TableName { get; private set; }
        public string FieldName { get; private set; }
        public string FieldEnumName { get; private set; }


        public string MinDbVersion {
            get { return MinDbVer == null ? null : MinDbVer.ToString(); }
            // An empty or null string clears the minimum version, and any string the version
            // parser rejects also leaves it null rather than throwing.
            set { try { MinDbVer = String.IsNullOrEmpty(value) ? null : new SdVersion(SdVersion.Type.STRING, value); } catch { MinDbVer = null; } }
        }


        /// <summary>
        /// Table.Field EqualVersion must be >= this minimum database version.  If the enclosing class is for a database
        /// like StDb, with database version= 'X', and the current value in X < MinDbVersion, then the Table.Field
        /// referenced by this attribute will be created in the database.
        /// This value should equal the 'LAST_VERSION_CHANGE' in the sql create table string.
        /// </summary>
        public SdVersion MinDbVer { get; private set; }

        /// <summary>
        /// Select-only fields are skipped by Write and Update but still read back by lookups.
        /// </summary>
        public bool IsSelectOnly { get; private set; }

        /// <summary>
        /// Represents a mapping for a database field to a dotted name defined in Framework.
        /// </summary>
        /// <param name="tableName">ex: SdDB.HitTbl</param>
        /// <param name="fieldName"></param>
        public FieldPropertyAttribute(Type tableName, Object fieldName) {
            IsSelectOnly = false;
            TableName = tableName.Name;
            // fieldName must be an enum value; anything else makes the cast yield null and
            // ToString throw.
            FieldName = (fieldName as Enum).ToString();
        }

        public FieldPropertyAttribute(Type tableName, Object fieldName, bool isSelectOnly) : this(tableName, fieldName) {
            IsSelectOnly = isSelectOnly;
        }

        public FieldPropertyAttribute(Type table, Object fieldName, Object fieldEnumName) : this(table, fieldName) {
            // Second column that receives the enum's name or text alongside its integer value when
            // the row is written.
            FieldEnumName = (fieldEnumName as Enum).ToString();
        }

    } // FieldPropertyAttribute


} // Namespace
