using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// One finding of a proactive-service review: its rating, the report that details it, and
	/// where it is listed (section, category, documents).
	/// </summary>
	public class PsFinding
	{
		public enum StatusType { Critical, Warning, Passed, Healthy }
		public enum Rating { High, Medium, Low }

		public PsFinding()
		{
			Display = Display.All;
		}

		public StatusType Status { get; set; }
		public Rating Severity { get; set; }
		public Rating Effort { get; set; }
		public string Category { get; set; }
		public string SectionTitle { get; set; }
		public string OverviewTitle { get; set; }
		public bool CanMerge { get; set; }
		public Display Display { get; set; }
		public PsReport Report { get; set; }
	}

	public static class PsFindingExtensions
	{
		/// <summary>
		/// The language key of a rating or status, such as "High_LT".
		/// </summary>
		public static string Append(this PsFinding.Rating rating)
		{
			return rating + "_LT";
		}

		public static string Append(this PsFinding.StatusType status)
		{
			return status + "_LT";
		}
	}
}
