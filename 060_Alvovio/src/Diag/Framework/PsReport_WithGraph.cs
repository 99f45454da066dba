/*
 * Adds a graph and some in-between paragraphs to the table report. GraphPosition decides which of
 * the two table hooks yields them: before the table it yields the graph and then the paragraphs,
 * and after the table the paragraphs and then the graph.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Framework
{
	public sealed class PsReport_WithGraph : PsReport_WithTable_Base
	{
		public enum Position { BeforeTable, AfterTable }

		public Graph Graph { get; set; }
		public Position GraphPosition { get; set; }

        protected override IEnumerable<Element> ElementsBeforeTable
		{
			get
			{
				// Only one hook yields content for a given position; the other yields nothing.
				if (this.GraphPosition == Position.BeforeTable)
				{
					if (this.Graph != null)
					{
						yield return this.Graph;
					}

					foreach (var paragraph in this._ParagraphsBetween)
					{
						yield return paragraph;
					}
				}
			}
		}

		protected override IEnumerable<Element> ElementsAfterTable
		{
			get
			{
				if (this.GraphPosition == Position.AfterTable)
				{
					foreach (var paragraph in this._ParagraphsBetween)
					{
						yield return paragraph;
					}

					if (this.Graph != null)
					{
						yield return this.Graph;
					}
				}
			}
		}

		private List<Paragraph> _ParagraphsBetween = new List<Paragraph>();

		public List<Paragraph> ParagraphsBetween { get { return this._ParagraphsBetween; } }

		public void AddParagraphBetween(string s, Translate translate = Translate.Yes)
		{
			// Every paragraph added earlier keeps with the next one, so the block stays together
			// and only the last paragraph may break.
			this._ParagraphsBetween.ForEach(p => p.KeepWithNext = true);
			this._ParagraphsBetween.Add(new Paragraph(s, translate));
		}

		protected override void MergeData(PsReport psReport)
		{
			base.MergeData(psReport);
		}
	}
}
