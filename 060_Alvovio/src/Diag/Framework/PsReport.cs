using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// One proactive-service report: its elements make one section of the document, and its
	/// subreports' sections become that section's subsections. Stored as XML in the session
	/// database (PsRptInfo), so every subclass is named here.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(PsReport_Collection))]
	[XmlInclude(typeof(PsReport_Empty))]
	[XmlInclude(typeof(PsReport_Findings))]
	[XmlInclude(typeof(PsReport_MultiReport))]
	[XmlInclude(typeof(PsReport_TextOnly))]
	[XmlInclude(typeof(PsReport_WithGraph))]
	[XmlInclude(typeof(PsReport_WithTable))]
	public abstract class PsReport
	{
		private List<PsReport> _SubReports = new List<PsReport>();

		protected PsReport()
		{
			Display = Display.DEFAULT;
		}

		/// <summary>
		/// Takes over the other report's settings and subreports (not its elements).
		/// </summary>
		protected PsReport(PsReport psReport) : this()
		{
			Id = psReport.Id;
			Title = psReport.Title;
			IsPreface = psReport.IsPreface;
			IsAppendix = psReport.IsAppendix;
			Display = psReport.Display;
			Score = psReport.Score;
			CanMerge = psReport.CanMerge;
			DbFile = psReport.DbFile;
			_SubReports.AddRange(psReport.SubReports);
		}

		/// <summary>
		/// Reports of the same Id (or, without one, the same Title) are merged.
		/// </summary>
		public string Id { get; set; }
		public string Title { get; set; }
		public bool IsPreface { get; set; }
		public bool IsAppendix { get; set; }
		public Display Display { get; set; }
		public PsReportScore Score { get; set; }
		public bool CanMerge { get; set; }
		public List<PsReport> SubReports { get { return _SubReports; } }

		/// <summary>
		/// The session database the report's data sources read when merging.
		/// </summary>
		[XmlIgnore]
		public DbFile DbFile { get; set; }

		public bool HasMergeableContent
		{
			get { return CanMerge || _SubReports.Exists(r => r.HasMergeableContent); }
		}

		[XmlIgnore]
		public abstract IEnumerable<Element> Elements { get; }

		/// <summary>
		/// One section titled with the report's title, holding its elements and its subsections.
		/// </summary>
		[XmlIgnore]
		public virtual IEnumerable<Section> Sections
		{
			get
			{
				var section = new Section { Title = Title, Display = Display };
				section.Elements.AddRange(Elements);
				AddSubsections(section);
				return new[] { section };
			}
		}

		protected internal virtual void AddSubsections(Section section)
		{
			foreach (var report in _SubReports)
				section.Subsections.AddRange(report.Sections);
		}

		/// <summary>
		/// Merges the other report's data into this one where it can be merged, then each of its
		/// subreports into the subreport here of the same Id or Title.
		/// </summary>
		public void Merge(PsReport psReport)
		{
			if (CanMerge && psReport.CanMerge)
				MergeData(psReport);

			foreach (var other in psReport.SubReports)
			{
				if (!other.HasMergeableContent)
					continue;
				var same = !String.IsNullOrEmpty(other.Id)
					? _SubReports.Find(r => r.Id == other.Id)
					: String.IsNullOrEmpty(other.Title) ? null : _SubReports.Find(r => r.Title == other.Title);
				if (same != null)
					same.Merge(other);
			}
		}

		protected virtual void MergeData(PsReport psReport)
		{
		}
	}
}
