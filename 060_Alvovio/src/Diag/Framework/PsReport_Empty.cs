/*
 * A report with no elements or sections, used to carry only a score. Its constructors build a
 * PsReportScore from a plain score, optionally with a weight or an aggregation kind.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework.PsDoc;
using static Alvovio.Diag.POScore;

namespace Alvovio.Diag.Framework
{
	public sealed class PsReport_Empty : PsReport
	{
        public override IEnumerable<Element> Elements { get { return new Element[] { }; } }

        public override IEnumerable<Section> Sections { get { return new Section[] { }; } }

		public PsReport_Empty()
		{
		}

		public PsReport_Empty(PsReport psReport)
			: base(psReport)
		{
		}

		/// <summary>
		/// Weight falls back to 10 when none is given.
		/// </summary>
		public PsReport_Empty(double score, int? weight = null, StatusType status = StatusType.Valid)
		{
			this.Score = new PsReportScore {
				Score = score,
				Weight = weight ?? 10,
				Status = status
			};

			if (weight != null)
			{
				this.Score.Weight = weight.Value;
			}
		}

		/// <summary>
		/// Weight and Context keep the PsReportScore defaults, 10 and All.
		/// </summary>
		public PsReport_Empty(double score, PsReportScore.AggregationType aggregation, StatusType status = StatusType.Valid)
		{
			this.Score = new PsReportScore {
				Score = score,
				Aggregation = aggregation,
				Status = status
			};
		} 
	}
}
