/*
 * Builds a report document of three tables read from the database: SharePoint server targets, site
 * collection targets, and site targets paired with their site collection. CreateDoc calls the
 * three builders in that order and appends their tables to FlowDocument.Blocks. Each builder makes
 * a bold header row with auto-width columns and applies the "SdFontStyle" resource and a one-unit
 * border. It then adds one row per query result, showing each integer flag column as "Unchecked"
 * when it is zero and "Checked" otherwise. GetTextCell wraps each value in its own paragraph and
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	public class EVSPTargets : FlowDoc3
	{
		public override void CreateDoc()
		{
			try
			{
				// The blocks are collected first and added together, so if any of the three
				// builders throws, none of the tables reaches the document.
				List<System.Windows.Documents.Block> _BlockList = new List<System.Windows.Documents.Block>();
				_BlockList.Add(AddSPServerTbl());
				_BlockList.Add(AddSiteCollectionTbl());
				_BlockList.Add(AddSiteTbl());
				FlowDocument.Blocks.AddRange(_BlockList);
			}
			catch (Exception _Error)
			{
				// Only the exception message is logged, and the document keeps whatever blocks it
				// already had.
				new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, _Error.Message).Write(Db);
			}
		}

		private System.Windows.Documents.Table AddSPServerTbl()
		{
			// Server table, with one column each for the server URL, the archive flag and the
			// auto-enable flag.
			System.Windows.Documents.Table _Table = new System.Windows.Documents.Table();
			string[] _StrArray ={ "Target Server", " Archive this SharePoint Target", "Auto-enable Site Collections  " };
			var _TableRow = new System.Windows.Documents.TableRow();

			_TableRow.FontWeight = FontWeights.Bold;
			// Each pass adds one auto-sized column and the matching header cell, so the column
			// count always equals the three header labels.
			for (int i = 0; i < 3; i++)
			{
				TableColumn tableColumnLarge = new TableColumn();
				tableColumnLarge.Width = new GridLength(0, GridUnitType.Auto);
				_Table.Columns.Add(tableColumnLarge);

				_TableRow.Cells.Add(new TableCell(new Paragraph(new RunLt(_StrArray[i]))));
			}
			// Header and data rows share this single row group, which later code reaches through
			// index 0.
			_Table.RowGroups.Add(new TableRowGroup());
			_Table.RowGroups[0].Rows.Add(_TableRow);
			// If the resource is missing or is not a Style, the cast yields null and the table
			// keeps its default style.
			_Table.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
			_Table.BorderThickness = new Thickness(1);
			// adding new row;
			string sqlString = "SELECT ServerURL, ArchiveEnabled, AutoEnableTopLevelSites FROM dbo_SharePointServerEntry";
			DataTable dbTable = Sql.ExecuteRows(Db, sqlString);
			// A null result or an empty result leaves the table with only its header row.
			if (dbTable != null && dbTable.Rows.Count > 0)
			{
				foreach (DataRow row in dbTable.Rows)
				{
					System.Windows.Documents.TableRow childRow = new System.Windows.Documents.TableRow();
					childRow.Cells.Add(GetTextCell(row["ServerURL"].ToString()));
					int result;
					// The column is parsed from its string form, so "1" gives Checked and "0"
					// gives Unchecked. A DBNull value converts to an empty string, and int.Parse
					// then throws FormatException, which propagates to CreateDoc's catch.
					result = int.Parse(row["ArchiveEnabled"].ToString());
					if (result == 0)
					{
						childRow.Cells.Add(GetTextCell("Unchecked"));
					}
					else
					{
						childRow.Cells.Add(GetTextCell("Checked"));
					}
					int k;
					// Same rule for the auto-enable flag: zero means Unchecked, and any other
					// integer, such as 2, means Checked.
					k = int.Parse(row["AutoEnableTopLevelSites"].ToString());
					if (k == 0)
					{
						childRow.Cells.Add(GetTextCell("Unchecked"));
					}
					else
					{
						childRow.Cells.Add(GetTextCell("Checked"));
					}

					_Table.RowGroups[0].Rows.Add(childRow);
				}
			}
			return _Table;
		}

		private System.Windows.Documents.Table AddSiteCollectionTbl()
		{
			// Site collection table, built the same way from dbo_SharePointTLSTarget: path URL,
			// then the top-level and subsite archive flags.
			System.Windows.Documents.Table _Table = new System.Windows.Documents.Table();

			string[] strArray = { "Target Site Collection", " Archive the top level web site ", " Archive Subsites " };
			var _TableRow = new System.Windows.Documents.TableRow();
			_TableRow.FontWeight = FontWeights.Bold;
			for (int i = 0; i < 3; i++)
			{
				TableColumn tableColumnLarge = new TableColumn();
				tableColumnLarge.Width = new GridLength(0, GridUnitType.Auto);
				_Table.Columns.Add(tableColumnLarge);

				_TableRow.Cells.Add(new TableCell(new Paragraph(new RunLt((strArray[i])))));
			}
			_Table.RowGroups.Add(new TableRowGroup());
			_Table.RowGroups[0].Rows.Add(_TableRow);
			_Table.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
			_Table.BorderThickness = new Thickness(1);
			// adding new row;
			string sqlString = "SELECT TLSPathURL, ArchiveThisPath, ArchiveSubPaths FROM dbo_SharePointTLSTarget";
			// The results come back unsorted, so rows appear in whatever order the database
			// returns them.
			DataTable dbTable = Sql.ExecuteRows(Db, sqlString);
			if (dbTable != null && dbTable.Rows.Count > 0)
			{
				foreach (DataRow row in dbTable.Rows)
				{
					System.Windows.Documents.TableRow childRow = new System.Windows.Documents.TableRow();
					childRow.Cells.Add(GetTextCell(row["TLSPathURL"].ToString()));
					int result;
					result = int.Parse(row["ArchiveThisPath"].ToString());
					if (result == 0)
					{
						childRow.Cells.Add(GetTextCell("Unchecked"));
					}
					else
					{
						childRow.Cells.Add(GetTextCell("Checked"));
					}
					int k;
					k = int.Parse(row["ArchiveSubPaths"].ToString());
					if (k == 0)
					{
						childRow.Cells.Add(GetTextCell("Unchecked"));
					}
					else
					{
						childRow.Cells.Add(GetTextCell("Checked"));
					}
					_Table.RowGroups[0].Rows.Add(childRow);
				}

			}

			return _Table;
		}


		//For Site row addition
		private System.Windows.Documents.Table AddSiteTbl()
		{
			// Four columns here: the owning site collection's URL, then the site path and its two
			// flags.
			System.Windows.Documents.Table _Table = new System.Windows.Documents.Table();
			string[] strArray = { "Site Collection", "Target Site", "Archive This Site", " Archive Subsites " };
			System.Windows.Documents.TableRow _TableRow = new System.Windows.Documents.TableRow();
			_TableRow.FontWeight = FontWeights.Bold;
			for (int i = 0; i < 4; i++)
			{
				TableColumn tableColumnLarge = new TableColumn();
				tableColumnLarge.Width = new GridLength(0, GridUnitType.Auto);
				_Table.Columns.Add(tableColumnLarge);

				_TableRow.Cells.Add(new TableCell(new Paragraph(new RunLt((strArray[i])))));
			}
			_Table.RowGroups.Add(new TableRowGroup());
			_Table.RowGroups[0].Rows.Add(_TableRow);
			_Table.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
			_Table.BorderThickness = new Thickness(1);
			
			// This is an inner join, so a site is listed only if its SharePointTLSTargetEntryId
			// matches a site collection row. It appears once for each match.
			string sqlString = "SELECT STTT.TLSPathURL, SPT.PathURL, SPT.ArchiveThisPath, SPT.ArchiveSubPaths " +
				"FROM dbo_SharePointPathTarget SPT join dbo_SharePointTLSTarget STTT on SPT.SharePointTLSTargetEntryId = STTT.SharePointTLSTargetEntryId";
			DataTable dbTable = Sql.ExecuteRows(Db, sqlString);
			if (dbTable != null && dbTable.Rows.Count > 0)
			{
				foreach (DataRow row in dbTable.Rows)
				{
					System.Windows.Documents.TableRow childRow = new System.Windows.Documents.TableRow();
					// The first cell takes the site collection URL from the joined table, which
					// keeps the cells in the same order as the header labels.
					childRow.Cells.Add(GetTextCell(row["TLSPathURL"].ToString()));

					//Adds the below cell
					//Table Rows are collection of  Table cells
					//Table cell is assigned each of the value from DBtable

					childRow.Cells.Add(GetTextCell(row["PathURL"].ToString()));
					int result;
					result = int.Parse(row["ArchiveThisPath"].ToString());
					if (result == 0)
					{
						childRow.Cells.Add(GetTextCell("Unchecked"));
					}
					else
					{
						childRow.Cells.Add(GetTextCell("Checked"));
					}
					int k;
					k = int.Parse(row["ArchiveSubPaths"].ToString());
					if (k == 0)
					{
						childRow.Cells.Add(GetTextCell("Unchecked"));
					}
					else
					{
						childRow.Cells.Add(GetTextCell("Checked"));
					}
					_Table.RowGroups[0].Rows.Add(childRow);
				}
			}
			return _Table;
		}

		//AddSiteTbl ends here//

		private TableCell GetTextCell(string text)
		{
			// Each call creates a new paragraph and a new cell, because a WPF element can belong
			// to only one parent.
			Paragraph paragraph = new Paragraph();
			paragraph.Inlines.Add(new RunLt(text));

			TableCell tableCell = new TableCell();
			tableCell.Blocks.Add(paragraph);
			return tableCell;
		}
	}
}
