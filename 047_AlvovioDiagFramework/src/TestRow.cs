/*
 * One row of a multi-column report table: a status and any number of translatable values. Values
 * come in through AddValues as strings or objects; object values are stored as their ToString
 * text, with null stored as an empty string. Translate sets the same language on every value.
 */
using System;
using System.Collections.Generic;

using Rdts = Alvovio.Diag.Tables.SdRptTbl;
using Db = Alvovio.Diag.Framework;
using Lang = Alvovio.Diag.Language;
using Alvovio.Help;


namespace Alvovio.Diag.Framework
{
    public class TestRow
    {
        public Rdts.StatusType Status { get; set; }        

        // customers can append more columns, so List<String> is better than Col1 + Col2
        public List<LtString> Values { get; set; }

        #region ctor
        public TestRow()
        {
            // Status None and an empty list give the value constructors a list to append to.
            Status = Rdts.StatusType.None;
            Values = new List<LtString>();
        }
        public TestRow(Rdts.StatusType status)
            : this()
        {
            Status = status;
        }
        public TestRow(Rdts.StatusType status, params string[] values)
            : this(status)
        {
            AddValues(values);
        }
        /// <summary>
        /// Calls whose extra arguments are all strings pick the string overload; mixed or
        /// non-string arguments land here.
        /// </summary>
        public TestRow(Rdts.StatusType status, params object[] values)
            : this(status)
        {
            AddValues(values);
        }
        #endregion

        public void AddValues(params object[] values)
        {
            foreach (object value in values)
                Values.Add(new LtString(value == null ? string.Empty : value.ToString()));
        }

        public void AddValues(params string[] values)
        {
            // A null string goes to LtString as it is, unlike the object overload, which turns
            // null into an empty string.
            foreach (string value in values)
                Values.Add(new LtString(value));
        }

        public void Translate(DbLang dbLang, string isoLang)
        {
            foreach (LtString v in Values)
                v.SetTranslation(isoLang, dbLang);
        }
    }
}
