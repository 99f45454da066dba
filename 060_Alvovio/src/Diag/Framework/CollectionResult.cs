namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Outcome of collecting one file into the report.
	/// </summary>
	public enum CollectionResult
	{
		Success,
		Fail,
		FailCollect = Fail,
		Skipped,
		DoNothing = Skipped,
		Unchanged
	}
}
