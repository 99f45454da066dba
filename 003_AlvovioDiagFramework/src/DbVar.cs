using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Methods to get and set the name field in a var table.
    /// </summary>
	public class DbVar
    {
        private Db _Db;

        public DbVar() { }

        public DbVar(Db db)
        {
            _Db = db;
        }

        /// <summary>Names of session variables callers read (an unset one reads empty).</summary>
        public static class DbVarKeys
        {
            public const string ComputerName = "ComputerName";
        }
        /// <summary>
        /// Main methods (so far) for DbVar
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="source"></param>
        public static void Set<T>(Db db, string name, T value, ObjectName source) {
            var x = new DbVar(db);
            x.Set<T>(name, value, source);
        }

        /// <summary>
        /// Set with no named source.
        /// </summary>
        public static void Set<T>(Db db, string name, T value) {
            Set(db, name, value, new ObjectName());
        }

        /// <summary>
        /// like static version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="source"></param>
        public void Set<T>(string name, T value, ObjectName source) {

            if(_Db == null)
                throw new DbException("Null database.");

            var sql = new Sql(_Db, "SdVarTbl");

            sql.AddField("Name", name);
            sql.AddField("Value", value == null ? String.Empty : value.ToString());
            // Every row written here is tagged with type 0 and the name "DbVar".
            sql.AddField("VarTypeI", "0");
            sql.AddField("VarTypeStr", "DbVar");
            sql.AddField("Source", source.Name);

            try {
                // Works as an upsert: update when a row with this name exists, else insert; the
                // check and the write are separate statements, not one atomic step.
                if(SqlBase.IsRowsReturned(_Db, String.Format("Select count(*) from SdVarTbl WHERE name='{0}'", EscapeSql(name)))) {
                    sql.Where.And<String>("Name", SqlWhere.Operator.Equal, name);
                    sql.Update(DbException.Throw.Yes);
                } else {
                    sql.Insert(DbException.Throw.Yes);
                }
            } catch (DbException) {
            }

        }// SetVarOrAdd

        /// <summary>
        /// Main methods (so far) for DbVar
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T Get<T>(Db db, string name) {
            var x = new DbVar(db);
            return x.Get<T>(name);

        }

        static bool TryGet<T>(Db db, string name, out T value) {
            return new DbVar(db).TryGet<T>(name, out value);
        }


        /// <summary>
        /// Ex: GetValueOfType - convert a VARCHAR query result to the specified type, in this case, 'int'.  Calls the overloaded method for Query<T>(...
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        public static T Get<T>(Db db, string name, T defaultValue) {
            try 
            {
                T value;
                if (TryGet<T>(db, name, out value)) 
                {
                    return value;
                }
            }
            catch (Exception) 
            {
            }

            return defaultValue;
        }// GetVarValue

        /// <summary>
        /// method for instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T Get<T>(string name) {

            if(_Db == null)
                throw new DbException("Null database.");

            // A missing name gives whatever SdConvert makes of a null string, rather than an
            // error.
            var value = Sql.ExecuteScalar<string>(_Db, String.Format("select Value from SdVarTbl where name = '{0}'", EscapeSql(name)));

            return SdConvert.ChangeType<T>(value);

        }// Get.Typed


        bool TryGet<T>(string name, out T value) {

            if(_Db == null)
                throw new DbException("Null database.");

            using(var sql = new Sql(_Db, "SdVarTbl")) {

                sql.AddField("Value");
                sql.Where.And<string>("name", SqlWhere.Operator.Equal, name);
                var s = sql.ExecuteScalar<string>();

                // A null result means the name is absent; it is kept apart from an empty stored
                // value.
                if(s == null) {
                    value = default(T);
                    return false;
                }

                value = SdConvert.ChangeType<T>(s);

                return true;

            } // using
        }// private TryGet



        bool TryGetAll<T>(string name, List<T> values) {

            if(_Db == null)
                throw new DbException("Null database.");


            try {
                using(var sql = new Sql(_Db, "SdVarTbl")) {

                    sql.AddField("Value");
                    // The name is a LIKE pattern, so % and _ work as wildcards, e.g.
                    // "%CounterError" matches every name ending that way.
                    sql.Where.And<string>("name", SqlWhere.Operator.Like, name);
                    sql.ExecuteScalar<string>();

                    foreach(System.Data.DataRow row in sql.ExecuteRows(0).Rows) {
                        // Each row's first column is converted; a failed conversion ends the whole
                        // call with false.
                        values.Add(SdConvert.ChangeType<T>(row[0]));
                    }

                    return true;

                } // using
            } catch{
                return false;
            }
        }// private TryGet


        private static bool TryGetAll<T>(Db db, string name, List<T> values) {
            return new DbVar(db).TryGetAll<T>(name, values);
        }



        /// <summary>
        /// Cumulative results for 'LIKE', ex: "%CounterError"
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<T> GetAll<T>(Db db, string name) {

            try {
                var ret = new List<T>();

                if(TryGetAll(db, name, ret))
                    return ret;

            } catch(Exception) {
            }

            // null, not an empty list, means the query failed; an empty list means no names
            // matched.
            return null;


        }


		/// <summary>
		///  Use this method only for getting the value from the VarTbl
		/// </summary>
		/// <param name="db"></param>
		/// <param name="name"></param>
		/// <returns>Sql built for a Get operation on the VarTbl only</returns>
		public static Sql SqlForGet(Db db, string name) {
            var sql = new Sql(db, "SdVarTbl");

            sql.AddField("Value");
            sql.Where.And<string>("name", SqlWhere.Operator.Equal, name);

			return sql;
		}// SqlForGetVar


        public Db Db {
            set { _Db = value; }
        }


        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL string.
        /// </summary>
        private static string EscapeSql(string value) {
            // Needed because the name is put inside a single-quoted literal, e.g. O'Brien becomes
            // O''Brien.
            return value == null ? null : value.Replace("'", "''");
        }

    }




    /// <summary>
    /// So far, can be used for any type.  Can also be used to hold false values.
    /// </summary>
    public class Var
    {
        public enum Status {
            Added = 0,
            Updated = 1,
        }

        /// <summary>
        /// Names are compared case-sensitively by the default dictionary comparer.
        /// </summary>
        public Dictionary<string, object> List { get; private set; }

        private bool _IsDisplayError;

        public Var() 
        {
            List = new Dictionary<string, object>();
        }

        /// <summary>
        /// Each string is stored as both name and value, and a repeated string just updates itself.
        /// </summary>
        public void Add(List<string> strList) {
            foreach(string s in strList) {
                Add(s, s);
            }
        }

        public Status Add(string name, object value)
        {
            // Null and empty names are both rejected, and a display call is made before the throw.
            if (String.IsNullOrEmpty(name))
            {
                // first case: "Error: name is NULL" seems silly to me...if name == null, it would be an Exception higher up than this method, in
                // the static call...
                string error = name == null ? "Error: name is NULL" : "Error: name is BLANK";
                var ex = new ArgumentNullException("ST_VarList.Add<T>.name", error); // adding class ref so I can change assembly names if I needed
                new DisplayExceptionError<ArgumentNullException>(ex, _IsDisplayError);
                throw ex;
            }

            try
            {
                // OK, try and add
                List.Add(name, value);
                return Status.Added;
            }
            catch (ArgumentException)
            {
                // Must already exist, update with the new one
                List[name] = value;
                return Status.Updated;
            }
        }

        public T Get<T>(string name, T defaultValue = default(T), bool throwExceptionIfNotPresent = true)
        {
            object tempVar;

            var found = List.TryGetValue(name, out tempVar);

            if (!found)
            {
                if (throwExceptionIfNotPresent)
                {
                    var e = new ArgumentOutOfRangeException("ST_VarList.Get<T>.name",
                                                            string.Format("Name not found: {0}", name));
                    new DisplayExceptionError<ArgumentOutOfRangeException>(e, _IsDisplayError);
                    throw e;
                }
            }

            // didn't we in the above if() exit
            if (!found)
            {
                // Reached only when the name is missing and throwing was turned off.
                return (T) defaultValue;
            }

            // The stored object is converted to T when read, so the same entry can be read as
            // different types.
            return SdConvert.ChangeType<T>(tempVar);
        }

        public bool IsPresent(string name) {
            object tempVar;

            return List.TryGetValue(name, out tempVar);
        }

        /// <summary>
        /// Get from Dict... T is the type returned (ex: int, string, bool, etc)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public T Get<T>(string name, T defaultValue) {
            // This overload never throws for a missing name; it returns defaultValue instead.
            return Get<T>(name, defaultValue, false);
        }

    }//Var
}
