using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Lookup() methods are for User Tables only.
    /// </summary>
    [TESTED]
    public abstract class TableRow
    {
        /// <summary>
        /// Must be set in derived class.  Using reflection, we find which properties can be part of the Sql, and set those.  
        /// </summary>
        protected abstract Dictionary<string, FieldInfo> PiList { get; }

        /// <summary>
        /// This update currently requires the fieldlist passed in because the Attribute prop can't be set in this class
        /// To add minDb version support.  The current FormModified constructor (a typed instance of this class, I think
        /// requires that the list be passed before this method is called.
        /// </summary>
        public void Update(Db db, List<Field> fieldList, SqlWhere sqlWhere) {

            // With no source object, the row object itself supplies the property values.
            if(_FromObject == null)
                _FromObject = this;

            var sql = new Sql(db);

            if(sqlWhere != null)
                sql.Where = sqlWhere;

            foreach(var pi in _FromObject.GetType().GetProperties()) {
                try {

                    // Attributes are read from the runtime type of the source object, so
                    // properties of derived classes are included too.
                    var fieldAttributes = (Attribute.GetCustomAttributes(pi, typeof(FieldPropertyAttribute), true) as Alvovio.Diag.Framework.FieldPropertyAttribute[]);

                    for(var i = 0; i < fieldAttributes.Length; i++) {

                        var fieldAttribute = fieldAttributes[i];

                        if(fieldAttribute.IsSelectOnly)
                            continue;

                        // Columns newer than the open database's schema version are left out, so
                        // older databases are not sent unknown columns.
                        if(!db.CheckVersion(fieldAttribute.MinDbVer))
                            continue;

                        // Only columns named in fieldList are updated; any other mapped property
                        // keeps its stored value.
                        if(fieldList.Find(p => p.DottedName.Equals(fieldAttribute.DottedName)) == null)
                            continue;

                        AddWriteField(sql, pi, fieldAttribute, true);
                    }
                } catch(Exception) {
                }
            }

            // Unlike Write, a failed update is passed to the caller as an exception.
            sql.Update(DbException.Throw.Yes);
        }// Update


        private object _FromObject;
        private Table _TableObject;

        /// <summary>
        /// Default constructor used for lookups only
        /// 
        /// </summary>
        public TableRow() {}

        /// <param name="sql"></param>
        internal TableRow(SqlInst sql) {
            Sql = sql;
        }// constructor


        /// <summary>
        /// Constructor used for writes only.
        /// </summary>
        /// <param name="fromObject"></param>
        public TableRow(object fromObject) {
            _FromObject = fromObject;
        }


        public TableRow(object fromObject, Table tableObject) : this(fromObject) {
            _TableObject = tableObject;
        }


        internal SqlInst Sql;



        /// <summary>
        /// Writes a Typed Object (_FromObject) to the the database.
        /// scenario:  I have a fully typed object with 10 properties
        /// </summary>
        /// <param name="db"></param>
        [TESTED]
        public long Write(Db db) {
            PropertyInfo piId = null;

            if(_FromObject == null)
                _FromObject = this;

            var sql = new Sql(db);

            foreach(var pi in _FromObject.GetType().GetProperties()) {
                try {

                    var fieldAttributes = (Attribute.GetCustomAttributes(pi, typeof(FieldPropertyAttribute), true) as Alvovio.Diag.Framework.FieldPropertyAttribute[]);

                    foreach(var fieldAttribute in fieldAttributes) {

                        if(fieldAttribute.IsSelectOnly)
                            continue;

                        if(!db.CheckVersion(fieldAttribute.MinDbVer))
                            continue;

                        // support for auto-increment 
                        var temp = AddWriteField(sql, pi, fieldAttribute, false);

                        // Remembers the rowid property so the new row id can be written back to it
                        // after the insert.
                        if(temp != null)
                            piId = temp;

                    }//foreach
                } catch(Exception) {
                    
                }

            }

            long id = 0;

            try {
                // A failed insert is swallowed and the id stays 0, and that 0 is still written to
                // the rowid property.
                id = sql.Insert(DbException.Throw.Yes);
            } catch(DbException){
            }

            if(piId != null) {
                piId.SetValue(_FromObject, id, null);
            }

            return id;
        }// Write

        /// <summary>
        /// This method is used by Write and Update.  For 'update' cases, we need the full row updated, so if a value is empty, we need to pass 'null' to put it as a DB NULL.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="pi"></param>
        /// <param name="fieldAttribute"></param>
        private PropertyInfo AddWriteField(Sql sql, System.Reflection.PropertyInfo pi, Alvovio.Diag.Framework.FieldPropertyAttribute fieldAttribute, bool is_update = false) {

            // The first written field sets the table name, so all mapped properties are expected
            // to name the same table.
            if(String.IsNullOrEmpty(sql.TableName))
                sql.TableName = fieldAttribute.TableName;

            // rowid is never sent as a value; the database assigns it, and only the property is
            // returned.
            if(fieldAttribute.FieldName.Equals("rowid", StringComparison.OrdinalIgnoreCase))
                return pi;

            object o = pi.GetValue(_FromObject, null);
            if(o != null) {
                if(o.GetType().IsEnum) {
                    sql.AddField(fieldAttribute.FieldName, new FieldValue((int) o));

                    if(!String.IsNullOrEmpty(fieldAttribute.FieldEnumName)) {

                        // The name column gets either the enum's plain name or its Language text,
                        // depending on whether Language treats that column as a text type.
                        sql.AddField(fieldAttribute.FieldEnumName, !Diag.Language.IsTextType(fieldAttribute.FieldEnumName, Diag.Language.Type.SDDB) ? o.ToString() : Diag.Language.Append(o as Enum));
                    }

                } else {
                    sql.AddField(fieldAttribute.FieldName, FieldValue.ValueOf(o));
                }

                // We are only handling one AutoIncrement yet...when we do more, remember to change!
            } else {
                // On update a null property clears the column to DB NULL; on insert it is left out
                // so the column keeps its default.
                if(is_update) {
                    string s = null;
                    sql.AddField(fieldAttribute.FieldName, s);
                }
            }

            return null;
        }


        /// <summary>
        /// Sets the properties of setValueForObject from the row's values.
        /// </summary>
        /// <param name="setValueForObject"></param>
        [TESTED]
        internal void LookupRow(DataRow row, object setValueForObject) {

            FieldInfo fi;

            var i = 0;

            // Row items are matched to the select list by position, so i must advance for every
            // field, including skipped ones.
            foreach(var fieldName in Sql.FieldList) {
                try {
                    if(!PiList.TryGetValue(fieldName, out fi)) {
                        i++;
                        continue;
                    }

                    try {

                        object o = row.ItemArray[i];

                        // DBNull is turned into null so reference and nullable properties read as
                        // null.
                        if(o != null && o.GetType().Equals(typeof(DBNull) /* success*/))
                            o = null;

                        fi.PropertyInfo.SetValue(setValueForObject, o, null);
                    } catch(Exception) {
                        // ex: System.Collections.Generic.List`1[Alvovio.Client.MainWindow.CsvLine]
                        // problem: ComSysVer in CsvLine is bool, but we're passing in int value of '0' or '1'...
                        // in this case, do a change type.
                        try {
                            // Used when the stored type does not match the property, e.g. an int 0
                            // or 1 read into a bool; if the conversion also fails, the property
                            // keeps its value.
                            fi.PropertyInfo.SetValue(setValueForObject,
                                                     SdConvert.ChangeType(fi.PropertyInfo.PropertyType, row.ItemArray[i]),
                                                     null);
                        }
                        catch (Exception) {
                        }
                    }

                }
                catch (ArgumentNullException) {  
                    // ex: field name = SdDb.HitId  --> this argument null exception would also occur if you read into HitId.
                    // problem: HitId is the autoincrement field
                }

                i++;

            }
        } // LookupRow

        /// <summary>
        /// Links a property to the minimum schema version its column needs.
        /// </summary>
        protected struct FieldInfo
        {
            public PropertyInfo PropertyInfo;
            public SdVersion MinDbVer;
            
            public FieldInfo(PropertyInfo pi, SdVersion minver) {
                PropertyInfo = pi;
                MinDbVer = minver;
            }
        }
    } // TableRow

}// Namespace
