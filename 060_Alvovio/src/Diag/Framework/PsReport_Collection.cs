/*
 * A container report with no elements of its own. Its sections are the sections of its subreports,
 * in order, and it adds no subsections.
 */
using System.Collections.Generic;
using static Alvovio.Diag.POScore;
using Alvovio.Diag.Framework.PsDoc;


namespace Alvovio.Diag.Framework
{
	public sealed class PsReport_Collection : PsReport
	{
        public override IEnumerable<Element> Elements { get { return new Element[] { }; } }

		public override IEnumerable<Section> Sections
        {
			get
			{
				foreach (var report in this.SubReports)
				{
					foreach (var section in report.Sections)
					{
						yield return section;
					}
				}
			}
		}

		protected internal override void AddSubsections(Section section)
		{
			// Not applicable
		} 
	}
}
