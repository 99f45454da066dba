/*
 * Reads rows of a table into new T objects and writes a T as a row, with U naming the table.
 * Properties of T that carry FieldPropertyAttribute are found once by reflection and keyed by
 * their Table.Field dotted name. Lookups add those names as select fields and run the query, and
 * LookupRow copies each column into the matching property by its position in the field list. Each
 * static entry point makes a fresh instance, because the query is kept in the instance's Sql field
 * between steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Lookup() methods are for User Tables only.
    /// </summary>
    public class TableRow<T, U> : TableRow
        where T : new()
        where U : Table
    {
        /// <summary>
        /// A static field in a generic class exists once per T and U pair, so the property map is
        /// built once and shared by every instance of that pair.
        /// </summary>
        static Dictionary<string, FieldInfo> _PiList;


        protected override Dictionary<string, FieldInfo> PiList {
            get {
                if(_PiList == null)
                    _PiList = GetFieldNameList(typeof(T));
                
                return _PiList; 
            }
        }


        /// <summary>
        /// When two attributes give the same dotted name, the later one replaces the earlier; a
        /// property whose attributes can't be read is left out.
        /// </summary>
        Dictionary<string, FieldInfo> GetFieldNameList(Type t) {

            var o = new Dictionary<string, FieldInfo>();

            foreach(PropertyInfo pi in t.GetProperties()) {
                try {
                    foreach(var attr in (pi.GetCustomAttributes(typeof(FieldPropertyAttribute), false) as FieldPropertyAttribute[]))
                        o[attr.DottedName] = new FieldInfo(pi, attr.MinDbVer);
                } catch(Exception) {
                    
                }
            }
            return o;
        }


        /// <summary>
        /// Default constructor used for lookups only
        /// </summary>
        public TableRow() {}

        /// <summary>
        /// Constructor used for writing and updating TableRow only.
        /// </summary>
        /// <param name="fromObject"></param>
        public TableRow(T fromObject, U tableObject) : base(fromObject, tableObject) {}




        /// <param name="db"></param>
        /// <param name="sqlWhere"></param>
        /// <returns></returns>
        ICollection<T> LookupRows(Db db, SqlWhere sqlWhere, params KeyValuePair<Field, SqlInst.OrderBy>[] orderBy) {

            // No table name is given here; AddSqlFields takes it from the first mapped dotted
            // name.
            var sql = new Sql(db);

            if(sqlWhere != null)
                sql.Where = sqlWhere;

            if(orderBy != null) {
                foreach(var f in orderBy) {
                    sql.AddOrderBy(f.Key, f.Value);
                }
            }

            return LookupRows(sql);
        }

        ICollection<T> LookupRows(Db db, SqlWhere sqlWhere) {
            var sql = new Sql(db);

            if(sqlWhere != null)
                sql.Where = sqlWhere;

            return LookupRows(sql);
        }


        /// <param name="sql"></param>
        /// <returns></returns>
        ICollection<T> LookupRows(SqlInst sql) {

            var ret = new List<T>();

            T t;

            // If T can't be constructed, the lookup returns an empty list without querying.
            try {
                t = new T();
            } catch {
                return ret;
            }

            // Kept on the instance because LookupRow matches columns to properties through
            // Sql.FieldList.
            Sql = sql;

            AddSqlFields(Sql.Db);

            try {
                var dt = Sql.ExecuteRows(0);

                foreach(DataRow row in dt.Rows) {

                    // A new T is made for each row, so the list never holds one object twice.
                    t = new T();
                    LookupRow(row, t);

                    ret.Add(t);
                }
            } catch(DbException){
                throw;
            }
            return ret;
        }




        /// <param name="sqlWhere"></param>
        /// <returns></returns>
        T LookupTable(Db db, SqlWhere sqlWhere) {

            // Unlike LookupRows, this lookup takes the table name from U's type name rather than
            // from the field map.
            Sql = new Sql(db);
            Sql.TableName = typeof(U).Name;
            Sql.Where = sqlWhere;

            // This check runs before any fields are added. When no row matches it throws
            // NullReferenceException, which the Lookup overloads that take a fallback turn into
            // that value.
            if(!Sql.IsRowsReturned())
                throw new NullReferenceException("Item not found for SqlWhere: " + sqlWhere.ToString());

            T t;

            try {
                t = new T();
            }
            catch {
                return default(T);
            }

            // Only fields whose minimum version the database passes are selected.
            foreach(var pair in PiList) {
                if(db.CheckVersion(pair.Value.MinDbVer))
                    Sql.AddField(pair.Key.ToString());
            }

            try {

                DataTable dt = Sql.ExecuteRows(0);

                // Only the first row is copied; with no rows, t keeps the values its constructor
                // set.
                if(dt.Rows.Count > 0) {
                    LookupRow(dt.Rows[0], t);
                }
            } catch(DbException) {
                throw;
            }

            return t;
        }

        /// <param name="sql"></param>
        /// <returns></returns>
        T LookupTable(SqlInst sql) {

            // The caller's query is used as given, with no fields added from the property map, so
            // only its selected names that match a mapped dotted name fill properties.
            Sql = sql;

            if(!Sql.IsRowsReturned())
                throw new NullReferenceException("Item not found for Sql: " + sql.ToString());            

            T t;

            try {
                t = new T();
            } catch {
                return default(T);
            }

            try {

                DataTable dt = Sql.ExecuteRows(0);

                if(dt.Rows.Count > 0) {
                    LookupRow(dt.Rows[0], t);
                }
            } catch(DbException) {
                throw;
            }

            return t;
        }


        /// <summary>
        /// A non-Db database skips the version check and selects every mapped field. The table
        /// name, if still empty, is the part before the first dot: SdHitTbl.HitId gives SdHitTbl.
        /// </summary>
        void AddSqlFields(CommonDb cdb) {
            Db db = cdb as Db;

            foreach(var pair in PiList) {
                if(db == null || db.CheckVersion(pair.Value.MinDbVer)) {
                    if(String.IsNullOrEmpty(Sql.TableName)) {
                        var segs = pair.Key.Split('.');
                        if(segs.Length > 0)
                            Sql.TableName = segs[0];
                    }

                    Sql.AddField(pair.Key);                    
                }
            }
        }


        static public ICollection<T> LookupList(Db db) {
            // A null filter selects every row.
            return LookupList(db, null);
        }

        static public ICollection<T> LookupList(Db db, SqlWhere sqlWhere) {
            var t = new TableRow<T, U>();
            return t.LookupRows(db, sqlWhere);
        }

        static public ICollection<T> LookupList(Db db, SqlWhere sqlWhere, params KeyValuePair<Field, SqlInst.OrderBy>[] orderBy) {
            var t = new TableRow<T, U>();
            return t.LookupRows(db, sqlWhere, orderBy);
        }

        static public ICollection<T> LookupList(SqlInst sql) { 
            var t = new TableRow<T, U>();
            return t.LookupRows(sql);
        }


        /// <summary>
        /// Main lookup method
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sqlWhere"></param>
        /// <returns></returns>
        static public T Lookup(Db db, SqlWhere sqlWhere) {
            var t = new TableRow<T, U>();
            return t.LookupTable(db, sqlWhere);
        }

        /// <summary>
        /// Main lookup method
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sqlWhere"></param>
        /// <returns></returns>
        static public T Lookup(Db db, SqlWhere sqlWhere, T returnIfNotFound) {
            // Both a database error and a missing row give returnIfNotFound.
            try {
                return Lookup(db, sqlWhere);
            } catch(DbException) {
                return returnIfNotFound;
            } catch (NullReferenceException) {
                return returnIfNotFound;
            }
        }




        static public T Lookup(SqlInst sql) {
            var t = new TableRow<T, U>();
            return t.LookupTable(sql);
        }

        /// <summary>
        /// Main lookup method
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        static public T Lookup(SqlInst sql, T returnIfNotFound) {
            try {
                return Lookup(sql);
            }
            catch (DbException) {
            }
            catch (NullReferenceException) {
            }
            // As in the Db overload, a missing row returns the fallback value.
            return returnIfNotFound;
        }


        /// <summary>
        /// Wraps the object with its table and returns the id from the base Write, which is 0 when
        /// the insert fails.
        /// </summary>
        static public long Write(Db db, T rowObject, U table) {
            var t = new TableRow<T, U>(rowObject, table);
            return t.Write(db);
        }

    }// TableRow<T, U>
}//namespace
