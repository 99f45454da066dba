using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdVar : TableRow<SdVar, SdVarTbl>
    {
        [FieldProperty(typeof(SdVarTbl), SdVarTbl.Fields.Name)]
        public string Name { get; set; }

        [FieldProperty(typeof(SdVarTbl), SdVarTbl.Fields.Value)]
        public string Value { get; set; }

        [FieldProperty(typeof(SdVarTbl), SdVarTbl.Fields.VarTypeI, SdVarTbl.Fields.VarTypeStr)]
        public SdVarTbl.VarType VarType { get; set; }

        [FieldProperty(typeof(SdVarTbl), SdVarTbl.Fields.Source)]
        public string Source { get; set; }

        /// <summary>
        /// Reads the Value column of the row matching both name and type and converts it to T. When
        /// Lookup yields no row, var is null and reading var.Value throws, which callers use as a
        /// "not found" signal.
        /// </summary>
        public static T Get<T>(Db db, string name, SdVarTbl.VarType varType)
        {
            Sql sql = new Sql(db, SdVarTbl.ToString());
            sql.AddField(SdVarTbl.Value);
            sql.Where.And<string>(SdVarTbl.Name, SqlWhere.Operator.Equal, name);
            sql.Where.And<int>(SdVarTbl.VarTypeI, SqlWhere.Operator.Equal, (int)varType);

            SdVar var = Lookup(sql);
            return SdConvert.ChangeType<T>(var.Value);
        }

        /// <summary>
        /// Any failure, whether a missing row or a value that cannot be converted to T, returns
        /// defaultValue instead of throwing.
        /// </summary>
        public static T Get<T>(Db db, string name, SdVarTbl.VarType varType, T defaultValue)
        {
            try
            {
                return Get<T>(db, name, varType);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Insert-or-update keyed on Name and VarType. Any exception during the lookup or the
        /// update falls through to Write, so a failed update also attempts a fresh insert.
        /// </summary>
        public void Save(Db db)
        {
            try
            {
                // If this name does not exist, we'll get an exception
                SdVar.Get<string>(db, Name, VarType);

                // Now do the Update
                Update(
                    db,
                    new List<Field>() { SdVarTbl.Value, SdVarTbl.Source, SdVarTbl.VarTypeI, SdVarTbl.VarTypeStr },
                    new SqlWhere().And<string>(SdVarTbl.Name, SqlWhere.Operator.Equal, Name)
                );
            }
            catch
            {
                // Write the row anew
                Write(db);
            }
        }
    }

    /// <summary>
    /// Name and VarTypeI each carry a unique index, so two rows can never share a name, even with
    /// different types.
    /// </summary>
    public class SdVarTbl : Table
    {
        private const string _tableName = "SdVarTbl";
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        /// <summary>
        /// Each accessor builds a new Field on every call and is bound to this table's name.
        /// </summary>
        public static Field Name { get { return new Field(_tableName, Fields.Name); } }
        public static Field Value { get { return new Field(_tableName, Fields.Value); } }
        public static Field VarTypeI { get { return new Field(_tableName, Fields.VarTypeI); } }
        public static Field VarTypeStr { get { return new Field(_tableName, Fields.VarTypeStr); } }
        public static Field Source { get { return new Field(_tableName, Fields.Source); } }

        public enum VarType
        {
            DbVar,
            SystemInformation, //general, server version, ...
            CurrentCulture, //separators, dates etc
            Text, // a plain text value (GetSmrVersion: the SMR dll's version)
            Opinion = SystemInformation, // the SystemInformation properties ScSystemInformation records
            StringVarHistoryData = SystemInformation, // ScServerType's SV_TYPE
            Runtime = DbVar, Local = DbVar, File = DbVar, // EPClient reads what DbVar.Set stored under these names
            System = SystemInformation, // the computer name as the DLP reports read it
            Env = SystemInformation, Global = DbVar, // EPConsole: the computer name; the site name its reports' SQL reads by name
            Standard = DbVar,
            Hid = SystemInformation, // the computer name the DLP detector reports read
        }

        public enum Fields
        {
            [FieldEnum(FieldType.String, FieldIndex.Unique)] Name,
            [FieldEnum(FieldType.String)] Value,
            [FieldEnum(FieldType.Int32, FieldIndex.Unique)] VarTypeI,
            [FieldEnum(FieldType.String)] VarTypeStr,
            [FieldEnum(FieldType.String)] Source,
        }
    }

}
