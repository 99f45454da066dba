using System.Collections.Generic;
using Alvovio.Diag.Framework.PsDoc;
using static Alvovio.Diag.POScore;

namespace Alvovio.Diag.Framework
{
	/// A dummy PsReport with no data of its own, but holds
	/// a bunch of other PsReport objects so that they are
	/// collected for the whole application.
	public sealed class PsReport_MultiReport : PsReport
    {
        /// <summary>
        /// The subreports' elements are given in subreport order, with nothing added in between.
        /// </summary>
        public override IEnumerable<Element> Elements
		{
			get
			{
				foreach (var report in this.SubReports)
				{
					foreach (var element in report.Elements)
					{
						yield return element;
					}
				}
			}
		}
		
		/// <summary>
		/// Passes the section on to each subreport so they all add their subsections to it.
		/// </summary>
		protected internal override void AddSubsections(Section section)
		{
			foreach (var subReport in this.SubReports)
			{
				subReport.AddSubsections(section);
			}
		}		
	}
}
