using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A language database (SdLang.SdDb, or a session database) opened read-only. Text turns a
    /// key, a composite "| key|arg1|..." or an option "|?key|fallback" into text from LangStrTbl
    /// (Name, Iso, Text); a key without a row stays as it is.
    /// </summary>
    public class DbLang : Db
    {
        public enum TableIsoType
        {
            OneColumOnly
        }

        /// <summary>
        /// The language Text uses when none is given.
        /// </summary>
        public const string DefaultIso = "en";

        private readonly bool _UseCache;
        private readonly CacheTable<string, string> _Cache;

        public DbLang(string fileName, ObjectName source, bool useCache, CacheTable<string, string> cache)
            : base(fileName, source, true)
        {
            _UseCache = useCache && cache != null;
            _Cache = cache;
        }

        private DbLang(DbLang owner) : base(owner.Source)
        {
            _UseCache = owner._UseCache;
            _Cache = owner._Cache;
            CopyFrom(owner);
        }

        /// <summary>
        /// Another DbLang on this connection; disposing it leaves the connection open for this one.
        /// </summary>
        public DbLang NewReference()
        {
            return new DbLang(this);
        }

        public string AppendLT(string text)
        {
            return Diag.Language.AppendLT(text);
        }

        public string Text(string text)
        {
            return Text(text, DefaultIso);
        }

        public string Text(string text, string iso)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            if (text.StartsWith(LtString.OptionPrefix))
            {
                string[] option = text.Substring(LtString.OptionPrefix.Length).Split(new[] { '|' }, 2);
                return Lookup(option[0], iso) ?? (option.Length > 1 ? option[1] : option[0]);
            }
            if (!text.StartsWith(LtString.CompositePrefix))
                return Lookup(text, iso) ?? text;

            string[] parts = text.Substring(LtString.CompositePrefix.Length).Split('|');
            string result = Lookup(parts[0], iso) ?? parts[0];
            for (int i = 1; i < parts.Length; i++)
                result = result.Replace("{" + i + "}", Text(parts[i], iso));
            return result;
        }

        /// <summary>
        /// Translates the text cells of the first column in place.
        /// </summary>
        public void SetLangText(DataTable table, TableIsoType type)
        {
            foreach (DataRow row in table.Rows)
            {
                string text = row[0] as string;
                if (text != null)
                    row[0] = Text(text);
            }
        }

        /// <summary>
        /// The text of one key in one language, or null when LangStrTbl has no row for it.
        /// </summary>
        private string Lookup(string name, string iso)
        {
            string cacheKey = iso + "|" + name;
            string text;
            if (_UseCache && _Cache.TryLookup(cacheKey, out text))
                return text;
            object found = ExecuteScalar("SELECT Text FROM LangStrTbl WHERE Name = @name AND Iso = @iso",
                Parameter("@name", name), Parameter("@iso", iso));
            text = found as string;
            if (_UseCache)
                _Cache[cacheKey] = text;
            return text;
        }

        private static DbParameter Parameter(string name, string value)
        {
            DbParameter parameter = DbFactory.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = (object)value ?? DBNull.Value;
            return parameter;
        }
    }
}
