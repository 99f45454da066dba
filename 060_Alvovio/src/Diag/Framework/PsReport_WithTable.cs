/*
 * Lays out a report as paragraphs before, an optional table and paragraphs after, with two virtual
 * hooks around the table for subclasses. PsReport_WithTable uses the base as it is. MergeData
 * binds each report's database data source to that report's DbFile and then merges the other
 * report's table data into this one.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Framework
{
	public sealed class PsReport_WithTable : PsReport_WithTable_Base
	{
		/* All in base */
	}


	public class PsReport_WithTable_Base : PsReport
	{
		private List<TextElement> _ParagraphsBefore = new List<TextElement>();
		private List<Paragraph> _ParagraphsAfter = new List<Paragraph>();

		/// <summary>
		/// The internal constructor keeps subclasses inside this assembly.
		/// </summary>
		internal PsReport_WithTable_Base()
		{

		}

		public void AddParagraphBefore(string s, Translate translate = Translate.Yes)
		{
			// Each paragraph placed before the table keeps with the next one, tying the intro text
			// to the table.
			this._ParagraphsBefore.Add(new Paragraph(s, translate) { KeepWithNext = true });
		}

		public void AddParagraphAfter(string s, Translate translate = Translate.Yes)
		{
			// Earlier paragraphs placed after the table keep with the next, so only the last one
			// may end a page.
			this._ParagraphsAfter.ForEach(p => p.KeepWithNext = true);
			this._ParagraphsAfter.Add(new Paragraph(s, translate));
		}

		public List<TextElement> ParagraphsBefore { get { return this._ParagraphsBefore; } }
		public List<Paragraph> ParagraphsAfter { get { return this._ParagraphsAfter; } }
		public PsDoc.Table Table { get; set; }

		public override IEnumerable<Element> Elements
		{
			get
			{
				foreach (var paragraph in this._ParagraphsBefore)
				{
					yield return paragraph;
				}

				foreach (var element in this.ElementsBeforeTable)
				{
					yield return element;
				}

				// The table is left out when it has no data source.
				if (this.Table != null && this.Table.DataSource != null)
				{
					yield return this.Table;
				}

				foreach (var element in this.ElementsAfterTable)
				{
					yield return element;
				}

				foreach (var paragraph in this._ParagraphsAfter)
				{
					yield return paragraph;
				}
			}
		}

		protected virtual IEnumerable<Element> ElementsBeforeTable { get { return new Element[] { }; } }
		protected virtual IEnumerable<Element> ElementsAfterTable { get { return new Element[] { }; } }

		protected override void MergeData(PsReport psReport)
		{
			var otherReportWithTable = psReport as PsReport_WithTable_Base;
			if (otherReportWithTable == null)
				return;
			
			// Both sides are bound to their own report's DbFile before the merge, so each data
			// source uses its report's database file.
			this.SetSqlDataSource(this);
			this.SetSqlDataSource(otherReportWithTable);
			
			this.Table.DataSource.MergeData(otherReportWithTable.Table.DataSource);
		}

		private void SetSqlDataSource(PsReport_WithTable_Base psReport)
		{
			// Only a DbDataSource gets a file; other source types are left unchanged.
			var sdataSource = psReport.Table.DataSource as DbDataSource;
			if (sdataSource == null)
			{
				return;
			}
			
			sdataSource.DbFile = psReport.DbFile;
		}
	}
}
