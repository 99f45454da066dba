using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Zero means no low disk space condition.
	/// </summary>
	public enum DiskSpace
	{
		None = 0,
		SpaceLessThan100MB,
		SpaceLessThan200MB,
		// the scan page's names: warn below 200 MB, stop below 100 MB
		MinSpaceWarning = SpaceLessThan200MB,
		MinSpaceError = SpaceLessThan100MB,
		// the older scan windows' names (059 scanning, scanning2)
		NotEnough_200MB = SpaceLessThan200MB,
		NotEnough_100MB = SpaceLessThan100MB,
	}
}
