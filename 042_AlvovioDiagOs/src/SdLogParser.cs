using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;

namespace Alvovio.Diag.Framework
{
    /// <summary>One column of a parsed log: its name and the type its text is read as.</summary>
    public class SdLogField
    {
        public SdLogField(Type type, string name)
        {
            Type = type;
            Name = name;
        }

        public Type Type { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>A test run on the rows a log parser read; its code casts to the report status.</summary>
    public abstract class SdLogCondition
    {
        /// <summary>The values of the report statuses Error, NoData and Ok.</summary>
        public enum Code
        {
            Red = 0x0001,
            Unrecognized = 0x0004,
            Green = 0x0008
        }

        public string TestID { get; set; }
        public Code ResultCode { get; set; }
        public string ResultText { get; set; }

        public SdLogCondition()
        {
            ResultCode = Code.Unrecognized;
            ResultText = "";
        }

        public abstract void Execute(DataTable dt);
    }

    /// <summary>
    /// Reads a log file line by line into rows of the fields added, skipping empty lines and those that
    /// start with CommentStartSeq. ParseLine turns a line into the row's texts (null skips the line);
    /// a multi-line parser instead builds its rows with StartNewRow, SetData and EndRow. A text that
    /// does not read as its field's type is left empty. Then, with AddToSDBZ, the rows are written
    /// through CreateSDBZTable and InsertSDBZRow, and the test conditions are run on them.
    /// </summary>
    public abstract class SdLogParser
    {
        private readonly DataTable _Rows = new DataTable();
        private readonly List<SdLogCondition> _Tests = new List<SdLogCondition>();
        private object[] _Current;

        public string LogFileName { get; set; }
        public string CommentStartSeq { get; set; }
        public bool IsMultiLineParse { get; set; }
        public bool AddToSDBZ { get; set; }
        public string TableName { get; set; }

        public void AddField(SdLogField field)
        {
            _Rows.Columns.Add(field.Name, field.Type);
        }

        public void AddTestCondition(SdLogCondition condition)
        {
            _Tests.Add(condition);
        }

        public List<SdLogCondition> GetTests()
        {
            return _Tests;
        }

        public abstract string[] ParseLine(string line);

        public virtual bool CreateSDBZTable()
        {
            return false;
        }

        public virtual bool InsertSDBZRow(object[] RowData)
        {
            return false;
        }

        public void Execute()
        {
            foreach (string line in File.ReadAllLines(LogFileName))
            {
                if (line.Trim().Length == 0 || (!string.IsNullOrEmpty(CommentStartSeq) && line.TrimStart().StartsWith(CommentStartSeq)))
                    continue;
                string[] texts = ParseLine(line);
                if (IsMultiLineParse || texts == null)
                    continue;
                StartNewRow(false);
                for (int i = 0; i < texts.Length && i < _Rows.Columns.Count; i++)
                    SetData(i, texts[i]);
                EndRow();
            }
            if (AddToSDBZ && CreateSDBZTable())
            {
                foreach (DataRow row in _Rows.Rows)
                    InsertSDBZRow(row.ItemArray);
            }
            foreach (SdLogCondition test in _Tests)
                test.Execute(_Rows);
        }

        /// <summary>Begin a new row; the open one is kept only when keepOpenRow is set.</summary>
        protected void StartNewRow(bool keepOpenRow)
        {
            if (keepOpenRow && _Current != null)
                EndRow();
            _Current = new object[_Rows.Columns.Count];
        }

        /// <summary>Set a column of the open row (opening one if none is), read as the column's type.</summary>
        protected void SetData(int column, object value)
        {
            if (_Current == null)
                StartNewRow(false);
            Type type = _Rows.Columns[column].DataType;
            try
            {
                _Current[column] = value is string && type != typeof(string)
                    ? TypeDescriptor.GetConverter(type).ConvertFromInvariantString((string)value)
                    : value;
            }
            catch (Exception)
            {
                _Current[column] = DBNull.Value;
            }
        }

        /// <summary>Add the open row to the rows read.</summary>
        protected void EndRow()
        {
            if (_Current == null)
                return;
            for (int i = 0; i < _Current.Length; i++)
                if (_Current[i] == null)
                    _Current[i] = DBNull.Value;
            _Rows.Rows.Add(_Current);
            _Current = null;
        }
    }
}
