/*
 * Holds a plain list of text paragraphs as its only elements. When OmitIfNoSubReports is set, the
 * report produces no sections unless at least one of its subreports produces a section.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework.PsDoc;


namespace Alvovio.Diag.Framework
{
	public sealed class PsReport_TextOnly : PsReport
	{
		public void AddParagraph(string s, Translate translate = Translate.Yes)
		{
			this._Paragraphs.Add(new Paragraph(s, translate));
		}

		public List<TextElement> Paragraphs { get { return this._Paragraphs; } }

		/// <summary>
		/// When set, the report shows nothing unless one of its subreports shows something.
		/// </summary>
		public bool OmitIfNoSubReports { get; set; }

		public override IEnumerable<Section> Sections
		{
			get
			{
				// MoveNext tests whether a subreport yields at least one section without
				// enumerating all of them.
				if (OmitIfNoSubReports && !SubReports.Exists(r => r.Sections.GetEnumerator().MoveNext()))
					return new Section[0];
				return base.Sections;
			}
		}

		private List<TextElement> _Paragraphs = new List<TextElement>();

		public override IEnumerable<Element> Elements
        {
			get
			{
				foreach (var paragraph in this._Paragraphs)
				{
					yield return paragraph;
				}
			}
		}
	}
}
