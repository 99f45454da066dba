/*
 * Replaces delimited variables in a string (by default %name%) with values looked up in the
 * database by one of several ExpandBy kinds: db variables, product variables, OS variables, or
 * FsRegMap folder paths. Value returns one string, or an empty one if any variable fails to
 * resolve. ValueMapSet wraps that single result as a PathMap, except for the two Multi kinds,
 * which produce one PathMap for each matching database row. ValueSet keeps only the paths from
 * that list. The overloads that take cmdIdFK and source write a DataNotCollected SdCmdLog entry
 * when nothing comes back, and still return the result.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    
    public class Expand
    {
        /// <summary>
        /// The ExpandBy values under the names the callers give them (Expand.By.None).
        /// </summary>
        public static class By
        {
            /// <summary>
            /// Several aliases share one value: Venv, EnvVariables and Path are all DosProcessVar,
            /// and None and none are both ExpandBy.None.
            /// </summary>
            public const ExpandBy None = ExpandBy.None;
            // SSR: a path with the process's environment variables (%ProgramData%)
            public const ExpandBy Venv = ExpandBy.DosProcessVar;
            // NBU: %programfiles% (the process's environment) and %windir% (the machine's)
            public const ExpandBy EnvVariables = ExpandBy.DosProcessVar;
            public const ExpandBy SystemVariables = ExpandBy.DosSystemVar;
            // BackupExec: a path as it is, and a path with the process's environment variables
            public const ExpandBy none = ExpandBy.None;
            public const ExpandBy Path = ExpandBy.DosProcessVar;
        }

        // Methods
        public static string Value(Db db, ExpandBy expandBy, string strValue, long cmdIdFK, ObjectName source)
        {
            string str = Value(db, expandBy, strValue);
            // An empty result is logged to the command log but still returned to the caller as
            // empty.
            if (string.IsNullOrEmpty(str))
            {
                new SdCmdLog(cmdIdFK, source, SdCmdLogTbl.EntryType.DataNotCollected, "Unable to expand type " + expandBy.ToString() + " value: " + strValue).Write(db);
            }
            return str;
        }

        public static string Value(Db db, ExpandBy expandBy, string strValue)
        {
            return Value(db, expandBy, strValue, "%", "%");
        }

        public static string Value(Db db, ExpandBy expandBy, string strValue, string delimStart, string delimEnd)
        {
            // A null or empty input returns empty before the kind is checked, even for None.
            if (string.IsNullOrEmpty(strValue))
            {
                return string.Empty;
            }
            string str = strValue;
            // With None the input comes back unchanged, and its delimiters are not parsed.
            if (expandBy == ExpandBy.None)
            {
                return str;
            }
            // Each StrVar holds the variable name (Var) and the text that is replaced in the
            // string (VarInStr). If no variables are found, the loops do nothing and the input is
            // returned as given.
            List<SdString.StrVar> list = SdString.StrVarList(strValue, delimStart, delimEnd);
            foreach (SdString.StrVar var in list)
            {
                // Kinds not listed here, such as ProductVarMulti and FsRegMapMulti, do not assign
                // Value in this loop.
                switch (expandBy)
                {
                    case ExpandBy.DbVar:
                        var.Value = DbVar.Get<string>(db, var.Var);
                        break;

                    case ExpandBy.ProductVar:
                        var.Value = SdProdVar.Get<string>(db, var.Var);
                        break;

                    case ExpandBy.WindowsFolderVar:
                        var.Value = GetOsVar(db, OsVarTbl.VarType.WindowFolders, var.Var);
                        break;

                    case ExpandBy.DosProcessVar:
                        var.Value = GetOsVar(db, OsVarTbl.VarType.Dos_Process, var.Var);
                        break;

                    case ExpandBy.DosSystemVar:
                        var.Value = GetOsVar(db, OsVarTbl.VarType.Dos_Machine, var.Var);
                        break;

                    case ExpandBy.DosUserVar:
                        var.Value = GetOsVar(db, OsVarTbl.VarType.Dos_User, var.Var);
                        break;

                    case ExpandBy.FsRegMap:
                        var.Value = GetFolderPath(db, var.Var);
                        break;
                }
            }
            // The result is all or nothing: if "%A%\%B%" resolves A to "C:" but B to empty, the
            // method returns "" rather than "C:\%B%".
            foreach (SdString.StrVar strVar in list)
            {
                if (string.IsNullOrEmpty(strVar.Value))
                {
                    return string.Empty;
                }
                // Replace changes every occurrence, so a variable that appears twice is
                // substituted in both places at once.
                str = str.Replace(strVar.VarInStr, strVar.Value);
            }
            return str;
        }

        public static List<string> ValueSet(Db db, ExpandBy expandBy, string strValue, long cmdIdFK, ObjectName source)
        {
            // A null list passes through as null; otherwise only each PathMap's path is kept and
            // the names are dropped.
            List<PathMap> list = ValueMapSet(db, expandBy, strValue, cmdIdFK, source);
            if (list == null)
            {
                return null;
            }
            return list.ConvertAll<string>(new Converter<PathMap, string>(map => map.Path));
        }

        public static List<string> ValueSet(Db db, ExpandBy expandBy, string strValue, string delimStart = "%", string delimEnd = "%")
        {
            List<PathMap> list = ValueMapSet(db, expandBy, strValue, delimStart, delimEnd);
            if (list == null)
            {
                return null;
            }
            return list.ConvertAll<string>(new Converter<PathMap, string>(map => map.Path));
        }

        public static List<PathMap> ValueMapSet(Db db, ExpandBy expandBy, string strValue, long cmdIdFK, ObjectName source)
        {
            // This logging overload always uses "%" as both delimiters.
            List<PathMap> list = ValueMapSet(db, expandBy, strValue, "%", "%");
            if ((list == null) || (list.Count == 0))
            {
                new SdCmdLog(cmdIdFK, source, SdCmdLogTbl.EntryType.DataNotCollected, "Unable to expand type " + expandBy.ToString() + " value: " + strValue).Write(db);
            }
            return list;
        }

        public static List<PathMap> ValueMapSet(Db db, ExpandBy expandBy, string strValue, string delimStart = "%", string delimEnd = "%")
        {
            // Only null is caught here. An empty string goes on to Value or a Multi helper, and
            // each of those returns an empty result for it.
            if (null == strValue)
            {
                return new List<PathMap>();
            }
            switch (expandBy)
            {
                case ExpandBy.ProductVarMulti:
                    return GetProductVarMultiValueSet(db, strValue, delimStart, delimEnd);

                case ExpandBy.FsRegMapMulti:
                    return GetFsRegMapMultiValueSet(db, strValue, delimStart, delimEnd);
            }
            // Every non-Multi kind produces at most one entry, and that entry's name is null.
            string path = Value(db, expandBy, strValue, delimStart, delimEnd);
            if (string.IsNullOrEmpty(path))
            {
                return new List<PathMap>();
            }
            List<PathMap> list = new List<PathMap>();
            list.Add(new PathMap(path, null));
            return list;
        }

        private static List<PathMap> GetProductVarMultiValueSet(Db db, string strValue, string delimStart, string delimEnd)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return new List<PathMap>();
            }
            // Only the first variable found is expanded; any later ones stay in the text
            // unchanged.
            List<SdString.StrVar> list = SdString.StrVarList(strValue, delimStart, delimEnd);
            if (list.Count == 0)
            {
                List<PathMap> literal = new List<PathMap>();
                literal.Add(new PathMap(strValue, null));
                return literal;
            }
            SdString.StrVar var = list[0];
            // The SQL LIKE pattern "name.%" matches every product variable under that prefix, so
            // "Dirs" finds rows such as "Dirs.Log" and "Dirs.Data".
            ICollection<SdProdVar> collection = SdProdVar.LookupList(db, new SqlWhere().And<string>(SdProdVarTbl.LookupName, SqlWhere.Operator.Like, var.Var + ".%"));
            List<PathMap> maps = new List<PathMap>();
            foreach (SdProdVar prodVar in collection)
            {
                string varName = null;
                // Takes the suffix after the prefix as the entry name, so "Dirs.Log" gives "Log".
                // A returned row that fails this case-insensitive check still yields an entry, but
                // with a null name.
                if ((prodVar.LookupName ?? "").StartsWith(var.Var + ".", StringComparison.InvariantCultureIgnoreCase))
                {
                    varName = prodVar.LookupName.Substring(var.Var.Length + 1);
                }
                string expanded = strValue.Replace(var.VarInStr, prodVar.Value);
                // Rows whose substitution leaves an empty string are skipped.
                if (!string.IsNullOrEmpty(expanded))
                {
                    maps.Add(new PathMap(expanded, varName));
                }
            }
            return maps;
        }

        private static string GetOsVar(Db db, OsVarTbl.VarType type, string lookupName)
        {
            try
            {
                // Matches the name with Like; a DbException is swallowed so the empty return below
                // makes Value give up on the whole string.
                return OsVarTbl.Get<string>(db, type, lookupName, OsVarTbl.MatchType.Like);
            }
            catch (DbException)
            {
            }
            return string.Empty;
        }

        private static string GetFolderPath(Db db, string lookupName)
        {
            try
            {
                // Any exception is treated as an unresolved path and gives an empty string.
                return FsRegMap.GetPath(db, lookupName);
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        private static List<PathMap> GetFsRegMapMultiValueSet(Db db, string strValue, string delimStart, string delimEnd)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return new List<PathMap>();
            }
            List<SdString.StrVar> list = SdString.StrVarList(strValue, delimStart, delimEnd);
            if (list.Count == 0)
            {
                List<PathMap> literal = new List<PathMap>();
                literal.Add(new PathMap(strValue, null));
                return literal;
            }
            SdString.StrVar var = list[0];
            // Follows the same pattern as the product-variable case, but queries FsRegMap rows by
            // name.
            ICollection<FsRegMap> collection = FsRegMap.LookupList(db, new SqlWhere().And<string>(FsRegMapTbl.Name, SqlWhere.Operator.Like, var.Var + ".%"));
            List<PathMap> maps = new List<PathMap>();
            foreach (FsRegMap map in collection)
            {
                string varName = null;
                if ((map.Name ?? "").StartsWith(var.Var + ".", StringComparison.InvariantCultureIgnoreCase))
                {
                    varName = map.Name.Substring(var.Var.Length + 1);
                }
                // Each matching row's full name is resolved to a path, and a row whose path comes
                // back empty is left out of the result.
                string path = FsRegMap.GetPath(db, map.Name);
                if (!string.IsNullOrEmpty(path))
                {
                    maps.Add(new PathMap(strValue.Replace(list[0].VarInStr, path), varName));
                }
            }
            return maps;
        }
    }
}
