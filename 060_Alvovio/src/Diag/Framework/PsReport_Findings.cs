/*
 * Builds a findings report as a list of paragraphs, each headed by a bold, translatable label,
 * with an optional detail table at the end. Elements sets the order: finding, potential impacts,
 * recommendation, notes, then the table and a closing empty paragraph. MergeData adds another
 * findings report's table data into this report's table.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework.PsDoc;


namespace Alvovio.Diag.Framework
{
	/// Display how the problem was found
	/// and recommendations.
	/// Use when it is of interest to know
	/// that the contents of the report was
	/// derived by summarizing other reports. Otherwise <see cref="PsReport_TextOnly"/>
	/// is preferable.
	public sealed class PsReport_Findings : PsReport
	{
		public const string DetailedFindingsStr = "DetailedFindings_LT";

		public Paragraph Finding { get; set; }
		public Paragraph PotentialImpacts { get; set; }
		public Paragraph Recommendation { get; set; }		
		public List<Paragraph> Note { get { return this._Note; } }
		public PsDoc.Table DetailedFindings { get; set; }
		

		private List<Paragraph> _Note = new List<Paragraph>();

		public override IEnumerable<Element> Elements
		{
			get
			{
				if (this.Finding != null)
				{
					// A new paragraph is returned, so the stored Finding keeps its spans without
					// the heading.
					yield return this.PrependHeadingSpan(this.Finding, LtString.Format("{1}: ", new object[] { "Finding_LT" }));
				}
				if (this.PotentialImpacts != null)
				{
					yield return this.PrependHeadingSpan(this.PotentialImpacts, LtString.Format("{1}: ", new object[] { "PotentialImpacts_LT" }));
				}
				if (this.Recommendation != null)
				{
					yield return this.PrependHeadingSpan(this.Recommendation, LtString.Format("{1}: ", new object[] { "Recommendation_LT" }));
				}				
				// Only the first note gets the heading; later notes keep with the next element so
				// the notes stay together on a page.
				var first_note = true;
				foreach (var note in this.Note)
				{
					if (first_note)
					{
						yield return this.PrependHeadingSpan(note, LtString.Format("{1}: ", new object[] { "Note_LT" }));
						first_note = false;
					}
					else
					{
						note.KeepWithNext = true;
						yield return note;
					}
				}

				if (this.DetailedFindings != null)
				{
					yield return this.DetailedFindings;
				}

				// An empty paragraph always closes the report, even when every part is null.
				yield return new Paragraph();				
			}
		}

		private Paragraph PrependHeadingSpan(Paragraph p, string span_text)
		{
			// Keeps the style of the source paragraph and sets KeepWithNext, so the heading line
			// stays with what follows.
			var prepended = new Paragraph { Style = p.Style, KeepWithNext = true };
			prepended.Spans.Add(new Span(span_text, Translate.Yes) { Style = new FontStyle { Bold = true } });
			prepended.Spans.AddRange(p.Spans);
			return prepended;
		}

		protected override void MergeData(PsReport psReport)
		{
			var otherFinding = psReport as PsReport_Findings;
			if (otherFinding == null)
				return;
			
			// Nothing is merged when the other report has no table data.
			if (otherFinding.DetailedFindings == null || otherFinding.DetailedFindings.DataSource == null)
				return;
			
			// When this report has no table or no data source, it takes the other report's; only
			// when both have data are the sources merged.
			if (this.DetailedFindings == null)
			{
				this.DetailedFindings = otherFinding.DetailedFindings;
				return;
			}
			
			if (this.DetailedFindings.DataSource == null)
			{
				this.DetailedFindings.DataSource = otherFinding.DetailedFindings.DataSource;
				return;
			}
			
			this.DetailedFindings.DataSource.MergeData(otherFinding.DetailedFindings.DataSource);
		}
	}
}
