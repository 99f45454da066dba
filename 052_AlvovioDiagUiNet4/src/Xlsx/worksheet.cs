/*
 * Builds a SpreadsheetML worksheet element from an optional DataTable: row 1 holds the column
 * names, and each data row follows from row 2. The element tree exists from construction, but its
 * rows are produced only when Xml is first read, through a deferred row-producing delegate.
 * Numeric cells carry their value inline, and other values are registered in the workbook's shared
 * string table and referenced by index.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net4.Xlsx
{
	public class Worksheet
	{
		private Workbook		_Book;
		private SharedStrings	_Strings;
		private DataTable		_DataTable;
		private string			_Name;

		public string Name { get { return _Name; } set { _Name = Sanitize(value); } }
		/// <summary>
		/// Truncates to 31 characters first, then replaces each of : / ? \ [ ] * with a space.
		/// </summary>
		private string Sanitize(string str)
		{
			if (str.Length > 31) { str = str.Substring(0, 31); }
			return str.Replace(':', ' ').Replace('/', ' ').Replace('?', ' ').Replace('\\', ' ').Replace('[', ' ').Replace(']', ' ').Replace('*', ' ');
		}

		/// <summary>
		/// Filling happens on the first read only, so later reads return the same rows without
		/// adding duplicates.
		/// </summary>
		public XElement Xml { get { _Worksheet.Fill(); return _Worksheet; } }

		public Worksheet(Workbook book, string name = "Sheet", DataTable dt = null)
		{
			_Book		= book;
			_Strings	= book.Strings;
			_DataTable	= dt;
			Name		= name;
			_Worksheet	= new WorksheetNode(GetTableRows);
		}

		private IEnumerable<Row> GetTableRows()
		{
			// Without a DataTable the sheet gets an empty sheetData element.
			if (_DataTable != null) {
				yield return GetHeaderRow();
				int n = 2;
				foreach (DataRow row in _DataTable.Rows) {
					var xmlrow = new Row(n, row, _Strings);
					yield return xmlrow;
					++n;
				}
			}
		}
		private Row GetHeaderRow()
		{
			return new Row(1, _DataTable.Columns, _Strings);
		}

		private const string	SpreadsheetML	= "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
		private WorksheetNode	_Worksheet;

		private class WorksheetNode : XElement
		{
			private SheetData _SheetData;
			public WorksheetNode(Fn<IEnumerable<Row>> rowfn) : base(XName.Get("worksheet", SpreadsheetML)) { _SheetData = new SheetData(rowfn); Add(_SheetData); }
			public void Fill() { _SheetData.Fill(); }
		}
		private class SheetData : XElement
		{
			private bool				_Filled;
			private Fn<IEnumerable<Row>> _RowFn;

			public SheetData(Fn<IEnumerable<Row>> rowfn) : base(XName.Get("sheetData", SpreadsheetML)) { _RowFn = rowfn; }

			public void Fill()
			{
				if (!_Filled) {
					_Filled = true;
					foreach (var row in _RowFn()) { Add(row); }
				}
			}
		}
		private class Row : XElement
		{
			public Row(int n) : base(XName.Get("row", SpreadsheetML)) { SetAttributeValue("r", n.ToString()); }
			public Row(int n, DataRow datarow, SharedStrings strings) : this(n)
			{
				int m = 0;
				foreach (var item in datarow.ItemArray) {
					// The column index still advances for a null item, so later cells keep their
					// column letters.
					if (item != null) { Add(new Cell(n, m, item, strings)); }
					++m;
				}
			}
			public Row(int n, DataColumnCollection columns, SharedStrings strings) : this(n)
			{
				int m = 0;
				foreach (DataColumn col in columns) {
					Add(new Cell(n, m, col.ColumnName, strings));
					++m;
				}
			}
		}
		private class Cell : XElement
		{
			public Cell(int row, int col, object value, SharedStrings ss) : base(XName.Get("c", SpreadsheetML))
			{
				SetAttributeValue("r", FormatCoord(row, col));
				// Numbers use the invariant culture, so 1.5 is written as "1.5" in every locale.
				if (value is int || value is uint || value is long || value is ulong || value is float || value is double) {
					Add(new Value(Convert.ToString(value, CultureInfo.InvariantCulture)));
				} else {
					var valstr = value.ToString();
					// The cell's value is the index returned by Register, and t="s" marks it as a
					// shared-string reference.
					var n = ss.Register(valstr);
					SetAttributeValue("t", "s");
					Add(new Value(n.ToString()));
				}
			}
			/// <summary>
			/// The column index is zero-based. For example, col 27 with row 3 gives 'A' from 64 +
			/// 27 / 26, then 'B' from 27 % 26 = 1, producing "AB3".
			/// </summary>
			private static string FormatCoord(int row, int col)
			{
				var s = "";
				if (col > 25) {
					s = ((char)(64 + col / 26)).ToString();
					col = col % 26;
				}
				return s + (char)(65 + col) + row;
			}
		}
		private class Value : XElement
		{
			public Value(string value) : base(XName.Get("v", SpreadsheetML), value) { }
		}
	}
}
