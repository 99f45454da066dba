/*
 * Builds the content of the detail dialog for one SmrItem as a WPF FlowDocument of up to three
 * tables. The constructor fills the item's info lists first. CreateFlowDocument then opens one
 * DbLang for header texts and adds a file-info table, a score table when scores exist, and a
 * side-effects table when side effects exist. Properties expose the item's name, its locate flag,
 * the document, and text keys for the window title and buttons.
 */
using System;
using System.Collections.Generic;

using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Alvovio.Diag.Tables;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Table = System.Windows.Documents.Table;
using TableRow = System.Windows.Documents.TableRow;
using Paragraph = System.Windows.Documents.Paragraph;


namespace Alvovio.Diag.Ui.Net3
{
	// WinApi's FileSystem, not the file collector's class of the same name in the global namespace
	using FileSystem = Alvovio.Diag.Framework.WinApi.FileSystem;

	[Localize]
	public class SMRUiScanInfoViewModel: WindowViewModel<SMRUiScanInfo>
	{
		public LtString Title
		{
			get;
			set;
		}
		public string FileName
		{
			get{return this._SmrItem.Name; }
		}
		public bool CanLocate
		{
			get{return this._SmrItem.CanLocate; }
		}
		public FlowDocument Info
		{
			get;
			private set;
		}
		private SmrItem _SmrItem = null;
        public LtString LocateStr { get; set; }
        public LtString CloseStr { get; set; }

		/// <summary>
		/// isSPE chooses the title key. FillInfoList must run before CreateFlowDocument because the
		/// tables read FileInfoList, FileScoreList and SideEffects.
		/// </summary>
		public SMRUiScanInfoViewModel(SmrItem smrItem, bool isSPE)
		{
            this.Title = isSPE ? "AlvovioPowerEraser_LT" : "LoadPointAnalysis_LT";
            LocateStr = "Locate_LT";
            CloseStr = "Close_LT";
            this._SmrItem = smrItem;
            _SmrItem.FillInfoList();
            CreateFlowDocument();
		}
		internal void Locate()
		{
            // Any exception from opening Explorer is swallowed, so a failed locate leaves the
            // dialog as it is.
            try
            {
                FileSystem.ShowInExplorer(_SmrItem.FilePath, SystemView.Native);
            }
            catch (Exception)
            {
            }
        }
		private void CreateFlowDocument()
		{
			Info = new FlowDocument();
			string iso = App.Current.Iso;
			// The DbLang is disposed when the using block ends, so every table that looks up
			// header text must be built inside it.
			using(DbLang dbLang = App.Current.OpenDbLang())
			{
				Table table = CreateTable();
				Info.Blocks.Add(table);
				AddFileInfoTable(table, dbLang, iso);

				if(_SmrItem.FileScoreList.Count > 0)
				{
					table = CreateTable();
					Info.Blocks.Add(table);
					AddRepInfoTable(table, dbLang, iso);
				}

				// Side effects are copied into a new list, so the sort in AddSideEffectsTable does
				// not reorder the item's own collection.
				List<SmrSideEffect> effects = new List<SmrSideEffect>(this._SmrItem.SideEffects);
				if(effects!=null && effects.Count>0)
				{
					table = CreateTable();
					Info.Blocks.Add(table);
					AddSideEffectsTable(table, dbLang, iso, effects);
				}
			}
		}
		private Table CreateTable()
		{
			Table table = new Table();
			// All three tables share Verdana at size 10.
			table.FontFamily = new FontFamily("Verdana");
			table.FontSize = 10;
			return table;
		}
		private void AddFileInfoTable(Table table, DbLang dbLang, string iso)
		{
			// A fixed 90-unit label column, with the value column taking the rest; each row is a
			// bold field name beside its value.
			table.Columns.Add(new TableColumn() { Width = new GridLength(90) });
            table.Columns.Add(new TableColumn());

			table.RowGroups.Add(new TableRowGroup());

			foreach(SmrItemInfo item in _SmrItem.FileInfoList)
			{
				TableRow tr = new TableRow();
				TableCell cell = new TableCell(new Paragraph(new Run(item.Field.Text)));
				cell.FontWeight = FontWeights.Bold;
				tr.Cells.Add(cell);

				tr.Cells.Add(new TableCell(new Paragraph(new Run(item.Value.Text))));
				table.RowGroups[0].Rows.Add(tr);
			}
		}
		private void AddRepInfoTable(Table table, DbLang dbLang, string iso)
		{
			// Widths of 50, 250 and 150 for score, test and result, with the information column
			// sized automatically.
			table.Columns.Add(new TableColumn() { Width = new GridLength(50) });
			table.Columns.Add(new TableColumn() { Width = new GridLength(250) });
			table.Columns.Add(new TableColumn() { Width = new GridLength(150) });
			table.Columns.Add(new TableColumn() { Width = GridLength.Auto });

			table.RowGroups.Add(new TableRowGroup());
			table.RowGroups[0].Rows.Add(RepHeader(dbLang, iso));
			// Sorts the item's own FileScoreList in place, ascending, so the most negative (red)
			// scores come first, for example -150, -20, 40, 120.
			this._SmrItem.FileScoreList.Sort(delegate(SmrItemScoreInfo s1, SmrItemScoreInfo s2) { return s1.Score.CompareTo(s2.Score); });
			foreach(SmrItemScoreInfo score in _SmrItem.FileScoreList)
			{
				table.RowGroups[0].Rows.Add(RepTest(dbLang, score));
			}
		}
		private void AddSideEffectsTable(Table table, DbLang dbLang, string iso, List<SmrSideEffect> sideEffects)
		{
			table.Columns.Add(new TableColumn() { Width = new GridLength(100) });
			table.Columns.Add(new TableColumn() { Width = new GridLength(350) });
			table.RowGroups.Add(new TableRowGroup());
			table.RowGroups[0].Rows.Add(SideEffectHeader(dbLang, iso));
			// Ordered by Target with string.CompareTo, which compares by the current culture.
			sideEffects.Sort(delegate(SmrSideEffect se1, SmrSideEffect se2) { return se1.Target.CompareTo(se2.Target); });

			foreach(SmrSideEffect effect in sideEffects)
			{
				table.RowGroups[0].Rows.Add(SideEffect(dbLang, effect, iso));
			}

		}
		private TableRow SideEffectHeader(DbLang dbLang, string iso)
		{
			TableRow header = new TableRow();
			header.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("SideEffectItem_LT", iso)))) { FontWeight = FontWeights.Bold });
			header.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("Location_LT", iso)))) { FontWeight = FontWeights.Bold });

			return header;
		}
		private TableRow SideEffect(DbLang dbLang, SmrSideEffect effect, string iso)
		{
			TableRow select = new TableRow();
			select.Cells.Add(new TableCell(new Paragraph(new Run(effect.SideEffect))));
			select.Cells.Add(new TableCell(new Paragraph(new Run(effect.Target))));
			return select;
		}
		private TableRow RepTitle(DbLang dbLang, string iso)
		{
			TableRow title = new TableRow();
			title.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("Tests_LT", iso)))));
			// One cell spanning all four columns of the score table.
			title.Cells[0].ColumnSpan = 4;

			return title;
		}
		private TableRow RepHeader(DbLang dbLang, string iso)
		{
			TableRow header = new TableRow();
			header.FontWeight = FontWeights.Bold;
			header.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("Score_LT", iso)))));
			header.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("Test_LT", iso)))));
			header.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("Result_LT", iso)))));
			header.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text("Information_LT", iso)))));

			return header;
		}
		private TableRow RepTest(DbLang dbLang, SmrItemScoreInfo smrItemFileScore)
		{
			TableRow test = new TableRow();
			test.Cells.Add(new TableCell(GetScore(smrItemFileScore.Score)));
			test.Cells.Add(new TableCell(new Paragraph(new Run(smrItemFileScore.Test))));
			test.Cells.Add(new TableCell(new Paragraph(new Run(smrItemFileScore.Result))));
			// Info is treated as a text key and looked up with the one-argument dbLang.Text, not
			// the iso overload used by the headers.
			test.Cells.Add(new TableCell(new Paragraph(new Run(dbLang.Text(smrItemFileScore.Info)))));

			return test;
		}
		private Paragraph GetScore(int score)
		{
			Paragraph p = new Paragraph(new Run(score.ToString()));
			// Bands are below -100 red, -100 to -1 goldenrod, 0 to 99 black, and 100 and up green;
			// for example, -100 is goldenrod and 100 is green.
			if(score < -100)
			{
				p.Foreground = Brushes.Red;
			}
			else if(score < 0)
			{
				p.Foreground = Brushes.Goldenrod;
			}
			else if(score < 100)
			{
				p.Foreground = Brushes.Black;
			}
			else
			{
				p.Foreground = Brushes.Green;
			}

			return p;
		}
	}
}
