/*
 * Reads and writes product variables keyed by lookup name, product short name and value type.
 * Get<T> returns the Value column of a row matched by name and, when a short name is given, by
 * short name too. Set updates the value of a row that matches name, short name and type, or writes
 * a new row when none matches.
 */
using System;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
    public class SdProdVar : TableRow<SdProdVar, SdProdVarTbl>
    {
        [FieldProperty(typeof(SdProdVarTbl), SdProdVarTbl.Fields.ShortNameFK)]
        public string ShortNameFK { get; set; }

        [FieldProperty(typeof(SdProdVarTbl), SdProdVarTbl.Fields.LookupName)]
        public string LookupName { get; set; }

        [FieldProperty(typeof(SdProdVarTbl), SdProdVarTbl.Fields.Value)]
        public string Value { get; set; }

        [FieldProperty(typeof(SdProdVarTbl), SdProdVarTbl.Fields.ValueTypeI, SdProdVarTbl.Fields.ValueTypeStr)]
        public SdProdVarTbl.ValueType ValueType { get; set; }


        public SdProdVar()
        { }

        public SdProdVar(string shortNameFK, string lookupName, SdProdVarTbl.ValueType valueType, string value)
        {
            this.ShortNameFK = shortNameFK;
            this.LookupName = lookupName;
            this.ValueType = valueType;
            this.Value = value;
        }

        /// <summary>
        /// An empty short name drops the product filter, so this overload matches on lookup name
        /// alone.
        /// </summary>
        public static T Get<T>(Db db, string lookupName)
        {
            return Get<T>(db, lookupName, string.Empty);
        }

        public static T Get<T>(Db db, string lookupName, string productShortName)
        {
            Sql<SdProdVarTbl> sql = new Sql<SdProdVarTbl>(db);
            sql.AddField(SdProdVarTbl.Value);
            sql.Where.And(SdProdVarTbl.LookupName, SqlWhere.Operator.Equal, lookupName);
            if (!string.IsNullOrEmpty(productShortName)) { sql.Where.And(SdProdVarTbl.ShortNameFK, SqlWhere.Operator.Equal, productShortName); }
            // The conversion to T is left to ExecuteScalar.
            return sql.ExecuteScalar<T>();
        }

        public void Set(Db db)
        {
            // Null names are compared as empty strings, so a variable with no short name matches a
            // stored empty one.
            SqlWhere where = new SqlWhere();
            where.And(SdProdVarTbl.LookupName, SqlWhere.Operator.Equal, this.LookupName ?? "");
            where.And(SdProdVarTbl.ShortNameFK, SqlWhere.Operator.Equal, this.ShortNameFK ?? "");
            where.And(SdProdVarTbl.ValueTypeI, SqlWhere.Operator.Equal, (int)this.ValueType);
            // Type is part of the match, so a variable of a new type beside an existing one of the
            // same name gets a second row, and Get, which ignores type, may match both.
            if (Lookup(db, where) == null)
            {
                this.Write(db);
            }
            else
            {
                // Only the Value column is updated, on every row that matches the same clause.
                this.Update(db, new System.Collections.Generic.List<Field>{SdProdVarTbl.Value}, where);
            }
        }
    }
}
